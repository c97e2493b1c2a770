using System;

internal partial class Module1
{
    internal static void bux() => throw new NotImplementedException("Entity uplift on request (003_Marvel CDataUplift)");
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
