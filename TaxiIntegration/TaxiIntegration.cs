/*
 * Implements the framework's user-context and configuration providers for the tax application. Its
 * static helpers turn framework collections into arrays, show the framework's entity selection and
 * map a linked entity back to a host client ID. The configuration provider stores the connection
 * string passed to SetConnectionString and hands back the same SystemConfiguration for its whole
 * lifetime.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Garrirel.Integration.Client;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Core;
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
            this.ProductName = product;
            // The user context is settable, so the user can be replaced later without building a
            // new provider.
            this.CurrentUserContext = new UserContext(user);
        }

        public string ProductName { get; }

        public UserContext CurrentUserContext { get; set; }
    }

    internal class TaxablityProConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Created once with the provider; every GetSystemConfiguration call returns this same
        /// object, so changes to it persist.
        /// </summary>
        private readonly SystemConfiguration _configuration = new SystemConfiguration();

        public string ConnectionString { get; private set; }

        /// <summary>
        /// ConnectionString stays null until this is called.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public SystemConfiguration GetSystemConfiguration()
        {
            return this._configuration;
        }
    }

    internal static class TaxabilityProIntegrationHelper
    {
        public static ITrade[] GetTradeArray(ISoleTrade soleTrade)
        {
            // A null sole trade gives an empty array, never null.
            return soleTrade != null ? new List<ITrade>(soleTrade.Trades).ToArray() : new ITrade[0];
        }

        public static IActivityContact[] GetActivityContactArray(IContactableEntity entity)
        {
            IActivity activity = entity as IActivity;
            // An entity that is not an IActivity gives an empty array.
            return activity != null ? new List<IActivityContact>(activity.ActivityContacts).ToArray() : new IActivityContact[0];
        }

        // The framework's entity selection: null when the user cancels it.
        public static IEntitySynchronizationData ShowEntitySelectDlg(int entityKind)
        {
            IEntitySynchronizationData selection;
            // Any result other than OK, including Cancel, gives null, whatever the out value
            // holds.
            if (Integration.Instance.EntityServiceManager.ShowEntitySelection(entityKind, out selection) != DialogResult.OK)
            {
                return null;
            }
            return selection;
        }
    }

    internal static class TaxabilityProSynchronisationHelper
    {
        // The host client linked to the entity; 0 when none is.
        public static int GetEntityClientID(DomainEntityType entityType, string entityId)
        {
            // With no linked record the result is 0.
            ClientRecord record = ClientDatabase.FindLinked(entityType, entityId);
            return record != null ? record.ID : 0;
        }
    }
}
