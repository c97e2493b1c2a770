/*
 * Tests the uplift of client records into the practice domain through Integration.Instance's
 * entity service, using the in-memory ClientDatabase. xUnit builds a new instance for each test,
 * so the constructor starts the integration for user "anne" and seeds client 1 every time. Dispose
 * ends the integration and clears the records. The tests check the mapped entities, the lock each
 * successful request leaves on the client record, and the result codes returned when a request is
 * refused.
 */
using System;
using System.Linq;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Common.Xps.DomainModel.Implementation;
using Garrirel.Integration.Common.Xps.DomainModel.People;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base.Messages;
using Xunit;

namespace Marvel.Tests
{
    public unsafe class UpliftTests : IDisposable
    {
        public UpliftTests()
        {
            // The CMainFrame argument is only a 4-byte block; the connection text and user name
            // are passed as native strings built by Text.
            Module1.InitialiseTaxiIntegration((CMainFrame*)Module1.@new(4), Text("Server=tax"), Text("anne"));
            ClientDatabase.Records[1] = new ClientRecord
            {
                ID = 1, Type = MarvelClientType.Person, Title = "Mr", FirstNames = "John", Surname = "Smith", RefCode = "SMI01", MaritalStatus = "Civil partnership",
                Addresses = { new ClientAddress { Type = "Home", Address = " 1 High St\r\nLeeds ", Postcode = "LS1 1AA", TaxSpecific = true } },
                Trades = { new ClientTrade { Name = "Joinery", Address = "2 Mill Lane", Postcode = "LS2 2BB" } },
            };
        }

        public void Dispose()
        {
            Module1.DisposeIntegration();
            ClientDatabase.Records.Clear();
        }

        /// <summary>
        /// Allocates one byte more than the text and copies each character truncated to its low 8
        /// bits.
        /// </summary>
        private static sbyte* Text(string text)
        {
            sbyte* result = (sbyte*)Module1.@new((uint)text.Length + 1);
            for (int i = 0; i < text.Length; i++)
            {
                result[i] = (sbyte)text[i];
            }
            return result;
        }

        private static EntityTransferData Request(EntityType entityType, string entityId)
        {
            return Integration.Instance.EntityServiceManager.RequestEntityData(entityType, entityId).EntityTransferData;
        }

        /// <summary>
        /// Bundles result, result data and details so that a whole refusal can be compared in one
        /// assertion.
        /// </summary>
        private static (MessageResult, string, string) Outcome(EntityTransferData data) => (data.Result, data.ResultData, data.ResultDetails);

        /// <summary>
        /// Traces one person: "Civil partnership" maps to Married, the name is built from title,
        /// first names, surname and ref code, and the address is trimmed and split at its line
        /// break into "1 High St" and "Leeds".
        /// </summary>
        [Fact]
        public void APersonIsUpliftedAndLockedForTheUser()
        {
            EntityTransferData data = Request(EntityType.Client_Person, "1");
            Assert.Equal(MessageResult.OK, data.Result);
            IPerson person = ((PracticeDomain)data.PracticeDomain).Entities.OfType<IPerson>().Single();
            Assert.Equal(("1", "Mr John Smith (SMI01)", MaritalStatusType.Married), (person.EntityID, person.Name, person.MaritalStatus));
            IPersonContact contact = person.PersonContacts.Single();
            var address = (IPostalContact)contact.Contact;
            // The tax-specific home address has usage 1; the activity test's business address has
            // no tax flag and gives 0.
            Assert.Equal((ContactType.eHome, 1, "1 High St|Leeds", "LS1 1AA"), (contact.ContactType, contact.Usage, string.Join("|", address.AddressLines), address.PostCode));
            ITrade trade = person.SoleTrades.Single().Trades.Single();
            Assert.Equal(("Joinery", "2 Mill Lane", "LS2 2BB"), (person.SoleTrades[0].Name, trade.TradeAddress.AddressLines.Single(), trade.TradeAddress.PostCode));
            // A successful uplift leaves the record locked by the integration's user.
            Assert.Equal("anne", ClientDatabase.Records[1].LockedBy);
        }

        /// <summary>
        /// Each activity client type maps to its own domain entity type; the name is the client's
        /// name followed by its ref code.
        /// </summary>
        [Theory]
        [InlineData(EntityType.Client_Trust, (int)MarvelClientType.Trust, DomainEntityType.Trust)]
        [InlineData(EntityType.Client_Estate, (int)MarvelClientType.Estate, DomainEntityType.Estate)]
        [InlineData(EntityType.Client_Partnership, (int)MarvelClientType.Partnership, DomainEntityType.Partnership)]
        public void AnActivityIsUpliftedWithItsAddresses(EntityType entityType, int clientType, DomainEntityType domainType)
        {
            ClientDatabase.Records[5] = new ClientRecord
            {
                ID = 5, Type = (MarvelClientType)clientType, Name = "Smith", RefCode = "S5",
                Addresses = { new ClientAddress { Type = "Business", Address = "3 Dock St", Postcode = "HU1 1AA" } },
            };
            EntityTransferData data = Request(entityType, "5");
            Assert.Equal(MessageResult.OK, data.Result);
            var activity = (IActivity)((PracticeDomain)data.PracticeDomain).Entities.Single(entity => entity.DomainEntityType == domainType);
            Assert.Equal(("5", "Smith (S5)"), (activity.EntityID, activity.Name));
            IActivityContact contact = activity.ActivityContacts.Single();
            Assert.Equal((ContactType.eBusiness, 0, "HU1 1AA"), (contact.ContactType, contact.Usage, ((IPostalContact)contact.Contact).PostCode));
            Assert.Equal("anne", ClientDatabase.Records[5].LockedBy);
        }

        [Fact]
        public void AnUnhandledEntityTypeIsRefused()
        {
            // An entity type the integration does not handle is reported under the locked result
            // code, with the type named in the details.
            Assert.Equal((MessageResult.Error_EntityIsLocked, "Locked", "Unhandled EntityType Agent"), Outcome(Request(EntityType.Agent, "1")));
        }

        /// <summary>
        /// A lock held by another user refuses the request without taking over the lock or
        /// returning any entities.
        /// </summary>
        [Fact]
        public void ARecordLockedByAnotherUserIsRefusedWithItsReason()
        {
            ClientDatabase.Records[1].LockedBy = "bob";
            EntityTransferData data = Request(EntityType.Client_Person, "1");
            Assert.Equal((MessageResult.Error_EntityIsLocked, "Locked", "Client 1 is locked by bob"), Outcome(data));
            Assert.Empty(((PracticeDomain)data.PracticeDomain).Entities);
            Assert.Equal("bob", ClientDatabase.Records[1].LockedBy);
        }

        /// <summary>
        /// Client 9 does not exist, and client 1 is a Person rather than an Estate; both cases are
        /// rejected as not found.
        /// </summary>
        [Theory]
        [InlineData(EntityType.Client_Person, "9", "Client 9 is not a Person in the client database")]
        [InlineData(EntityType.Client_Estate, "1", "Client 1 is not an Estate in the client database")]
        public void AMissingClientIsRefusedWithItsReason(EntityType entityType, string entityId, string details)
        {
            Assert.Equal((MessageResult.IdentityRejected, "Not found", details), Outcome(Request(entityType, entityId)));
            // A refused request leaves no lock on client 1.
            Assert.Null(ClientDatabase.Records[1].LockedBy);
        }

        /// <summary>
        /// Requesting client 2 releases the lock left on client 1, and DisposeIntegration releases
        /// the lock on client 2.
        /// </summary>
        [Fact]
        public void LocksAreReleasedByTheNextRequestAndByDispose()
        {
            ClientDatabase.Records[2] = new ClientRecord { ID = 2, Type = MarvelClientType.Person, Surname = "Jones" };
            Request(EntityType.Client_Person, "1");
            Request(EntityType.Client_Person, "2");
            Assert.Equal(((string)null, "anne"), (ClientDatabase.Records[1].LockedBy, ClientDatabase.Records[2].LockedBy));
            Module1.DisposeIntegration();
            Assert.Null(ClientDatabase.Records[2].LockedBy);
        }
    }
}
