using System;
using Garrirel.Integration.Client.ImportLog;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;

// The integration's own native functions that the other files call.
internal partial class Module1
{
    private const string NativeDataIssue = "Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers";
    private const string ManagerIssue = "Marvel integration manager, its windows and storing to the host database (003_Marvel)";
    private const string LifecycleIssue = "Marvel integration lifecycle and synchronisation (003_Marvel managed code)";
    private const string UpliftIssue = "Entity uplift on request (003_Marvel CDataUplift)";

    // Set when the integration is switched off for this module.
    internal static int xd;

    private static int productName;

    internal unsafe static sbyte* GetProductName()
    {
        if (productName == 0)
        {
            const string name = "Taxability Pro";
            sbyte* text = (sbyte*)@new((uint)name.Length + 1);
            for (int i = 0; i < name.Length; i++)
            {
                text[i] = (sbyte)name[i];
            }
            productName = (int)(nint)text;
        }
        return (sbyte*)(nint)productName;
    }

    internal unsafe static void ani(MarvelPersonEntity* p) => throw new NotImplementedException(NativeDataIssue);

    internal unsafe static void anj(MarvelTrustEntity* p) => throw new NotImplementedException(NativeDataIssue);

    internal unsafe static void ank(MarvelEstateEntity* p) => throw new NotImplementedException(NativeDataIssue);

    internal unsafe static void anl(MarvelPartnershipEntity* p) => throw new NotImplementedException(NativeDataIssue);

    internal unsafe static void atj(MarvelPracticeEntity* p) => throw new NotImplementedException(NativeDataIssue);

    internal unsafe static AFX_MSGMAP* asg() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static AFX_MSGMAP* asl() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static AFX_MSGMAP* aza() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static AFX_MSGMAP* amb() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static AFX_MSGMAP* aqy() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static AFX_MSGMAP* bii() => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void asr(CIntegrationBalloonButton* p) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void ast(CIntegrationBalloonButton* p, int bActive) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void ast(uint p, int bActive) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static int ats(CIntegrationManager* p, MarvelClientType clientType, int clientId, HWND__* hWndParent, sbyte* pcszInitialControl) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void auw(CIntegrationManager* p) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void CreateDefaultPracticeCorrespondants(TPro.CPracticeAddress* pa) => throw new NotImplementedException(ManagerIssue);

    internal unsafe static void bhf(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, bool p4, bool p5, int maxLines, int maxLength) => throw new NotImplementedException(LifecycleIssue);

    internal unsafe static void bhg(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, int maxLength) => throw new NotImplementedException(LifecycleIssue);

    internal static void bux() => throw new NotImplementedException(UpliftIssue);
}

internal partial class SynchronisationResponseHandler
{
    public void OnMessageAdded(Garrirel.Integration.Framework.Interfaces.IEntityData message) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

    public void OnReImport(string entityId, Garrirel.Integration.Framework.EntityType entityType) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

    public void OnEditExceptionClient(string entityId, Garrirel.Integration.Framework.EntityType entityType) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
}

internal unsafe partial class CDataUplift
{
    private const string UpliftIssue = "Entity uplift on request (003_Marvel CDataUplift)";

    private void UnlockAll() => throw new NotImplementedException(UpliftIssue);

    private int UpliftPerson(int clientId, ref Garrirel.Integration.Common.Xps.DomainModel.People.IPerson person, int lockFlag) => throw new NotImplementedException(UpliftIssue);

    private int UpliftTrust(int clientId, ref Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust.ITrust trust, int lockFlag) => throw new NotImplementedException(UpliftIssue);

    private int UpliftEstate(int clientId, ref Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate.IEstate estate, int lockFlag) => throw new NotImplementedException(UpliftIssue);

    private int UpliftPartnership(int clientId, ref Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership.IPartnership partnership, int lockFlag) => throw new NotImplementedException(UpliftIssue);
}
