using System;
using Garrirel.Integration.Client;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Interfaces;

// The tax application's side of the integration framework: its user context, its configuration,
// and the helpers the bridge calls.
namespace TaxiIntegration
{
    internal class TaxablityProUserContextProvider : IUserContextProvider
    {
        public TaxablityProUserContextProvider(string product, string user)
        {
            throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
        }

        public UserContext CurrentUserContext { get; set; }
    }

    internal class TaxablityProConfigurationProvider : IConfigurationProvider
    {
        public void SetConnectionString(string connectionString) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

        public SystemConfiguration GetSystemConfiguration() => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
    }

    internal static class TaxabilityProIntegrationHelper
    {
        public static ITrade[] GetTradeArray(ISoleTrade soleTrade) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

        public static IActivityContact[] GetActivityContactArray(IContactableEntity entity) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");

        public static IEntitySynchronizationData ShowEntitySelectDlg(int entityKind) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
    }

    internal static class TaxabilityProSynchronisationHelper
    {
        public static int GetEntityClientID(DomainEntityType entityType, string entityId) => throw new NotImplementedException("Marvel integration lifecycle and synchronisation (003_Marvel managed code)");
    }
}
