using System;
using Garrirel.Integration.Client.ImportLog;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;

// Copying an imported address or postcode into a native CString, logging what does not fit.
internal partial class Module1
{
    internal unsafe static void bhf(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, bool p4, bool p5, int maxLines, int maxLength) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

    internal unsafe static void bhg(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, int maxLength) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
}

internal partial class SynchronisationResponseHandler
{
    public void OnMessageAdded(Garrirel.Integration.Framework.Interfaces.IEntityData message) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

    public void OnReImport(string entityId, Garrirel.Integration.Framework.EntityType entityType) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

    public void OnEditExceptionClient(string entityId, Garrirel.Integration.Framework.EntityType entityType) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
}
