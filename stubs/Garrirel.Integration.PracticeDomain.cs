// Stand-in for the maker's Garrirel.Integration.Common practice domain: the entity classes behind the
// domain model's interfaces, the factories an uplift request's practice domain offers, and the
// framework's uplift request (EntityServiceManager.EntityDataRequired).
using System;
using System.Collections.Generic;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Common.Xps.DomainModel.Implementation;
using Garrirel.Integration.Common.Xps.DomainModel.People;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base.Messages;

namespace Garrirel.Integration.Common.Xps.DomainModel.Implementation
{
    public abstract class DomainEntity : IDomainEntity
    {
        protected DomainEntity(DomainEntityType domainEntityType)
        {
            DomainEntityType = domainEntityType;
        }

        public DomainEntityType DomainEntityType { get; }

        public string EntityID { get; set; }

        public DateTime DateModified { get; set; } = DateTime.Today;

        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? EntityID;
        }
    }

    public class PostalContact : DomainEntity, IPostalContact
    {
        public PostalContact() : base(DomainEntityType.Address)
        {
        }

        public string[] AddressLines { get; set; } = new string[0];

        public string PostCode { get; set; }

        public override string ToString()
        {
            return string.Join(", ", AddressLines) + " " + PostCode;
        }
    }

    public class Person : DomainEntity, IPerson
    {
        public Person() : base(DomainEntityType.Person)
        {
        }

        public MaritalStatusType MaritalStatus { get; set; }

        public IList<IPersonContact> PersonContacts { get; } = new List<IPersonContact>();

        public IList<ISoleTrade> SoleTrades { get; } = new List<ISoleTrade>();
    }

    public class ActivityEntity : DomainEntity, ITrust, IEstate, IPartnership, ISoleTrade, IPractice
    {
        public ActivityEntity(DomainEntityType domainEntityType) : base(domainEntityType)
        {
        }

        public IList<IActivityContact> ActivityContacts { get; } = new List<IActivityContact>();

        public IList<ITrade> Trades { get; } = new List<ITrade>();

        public string LogoFileSpec { get; set; }

        public string ReferenceProfile { get; set; }

        public string ReferenceCompany { get; set; }
    }

    public class Trade : DomainEntity, ITrade
    {
        public Trade() : base(DomainEntityType.Trade)
        {
        }

        public IPostalContact TradeAddress { get; set; }
    }

    // Setting the person joins the contact to the person's contacts.
    public class PersonContact : IPersonContact
    {
        private IPerson person;

        public IPerson Person
        {
            get { return person; }
            set { person = value; person.PersonContacts.Add(this); }
        }

        public IContact Contact { get; set; }

        public ContactType ContactType { get; set; }

        public int Usage { get; set; }
    }

    // Setting the activity joins the contact to the activity's contacts.
    public class ActivityContact : IActivityContact
    {
        private IActivity activity;

        public IActivity Activity
        {
            get { return activity; }
            set { activity = value; activity.ActivityContacts.Add(this); }
        }

        public IContact Contact { get; set; }

        public ContactType ContactType { get; set; }

        public int Usage { get; set; }
    }

    // The domain an uplift request fills: it keeps every entity it creates.
    public class PracticeDomain : IPracticeDomain
    {
        public List<IDomainEntity> Entities { get; } = new List<IDomainEntity>();

        private T Created<T>(T entity) where T : IDomainEntity
        {
            Entities.Add(entity);
            return entity;
        }

        public IPostalContact CreatePostalContact() => Created(new PostalContact());

        public IPersonContact CreatePersonContact() => new PersonContact();

        public IActivityContact CreateActivityContact() => new ActivityContact();

        public IPerson CreatePerson() => Created(new Person());

        public ITrust CreateTrust() => Created(new ActivityEntity(DomainEntityType.Trust));

        public IEstate CreateEstate() => Created(new ActivityEntity(DomainEntityType.Estate));

        public IPartnership CreatePartnership() => Created(new ActivityEntity(DomainEntityType.Partnership));

        public ISoleTrade CreateSoleTrade() => Created(new ActivityEntity(DomainEntityType.SoleTrade));

        public ITrade CreateTrade() => Created(new Trade());
    }
}

namespace Garrirel.Integration.Core
{
    public partial class EntityServiceManager
    {
        public event EventHandler<EntityUpliftEventArguments> EntityDataRequired;

        // The integration asks the tax application for an entity's data in a new practice domain.
        public EntityUpliftEventArguments RequestEntityData(EntityType entityType, string entityId)
        {
            EntityUpliftEventArguments arguments = new EntityUpliftEventArguments();
            arguments.EntityTransferData.EntityType = entityType;
            arguments.EntityTransferData.EntityId = entityId;
            arguments.EntityTransferData.PracticeDomain = new PracticeDomain();
            EntityDataRequired?.Invoke(this, arguments);
            return arguments;
        }
    }
}
