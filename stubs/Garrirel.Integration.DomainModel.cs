// Stand-in for the maker's Garrirel.Integration.Common domain model and metadata, and the uplift
// request of Garrirel.Integration.Framework: the members the module calls.
using System;
using System.Collections.Generic;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Common.Xps.DomainModel.People;
using Garrirel.Integration.Framework;

namespace Garrirel.Integration.Common.Xps.DomainModel
{
    public enum DomainEntityType
    {
        Unknown,
        Person,
        Trust,
        Estate,
        Partnership,
        SoleTrade,
        Trade,
        Practice,
        Address
    }

    public enum GarrirelDomainUsage
    {
        General = 0,
        Taxation_Specific = 1
    }

    public enum MaritalStatusType
    {
        Unknown,
        Single,
        Married,
        Separated,
        Divorced,
        Widowed
    }

    public interface IDomainEntity
    {
        DomainEntityType DomainEntityType { get; }

        string EntityID { get; set; }

        DateTime DateModified { get; }
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Contacts
{
    public enum ContactType
    {
        ePostal,
        eBusiness,
        eHome
    }

    public interface IContact : IDomainEntity
    {
    }

    public interface IPostalContact : IContact
    {
        string[] AddressLines { get; set; }

        string PostCode { get; set; }
    }

    public interface IContactableEntity : IDomainEntity
    {
        string Name { get; set; }
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.People
{
    public interface IPerson : IContactableEntity
    {
        MaritalStatusType MaritalStatus { get; set; }

        IList<IPersonContact> PersonContacts { get; }

        IList<ISoleTrade> SoleTrades { get; }
    }

    public interface IPersonContact
    {
        IPerson Person { get; set; }

        IContact Contact { get; set; }

        ContactType ContactType { get; set; }

        int Usage { get; set; }
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Activity
{
    public interface IActivity : IContactableEntity
    {
        IList<IActivityContact> ActivityContacts { get; }
    }

    public interface IPractice : IActivity
    {
        string LogoFileSpec { get; set; }

        string ReferenceProfile { get; set; }

        string ReferenceCompany { get; set; }
    }

    public interface IActivityContact
    {
        IActivity Activity { get; set; }

        IContact Contact { get; set; }

        ContactType ContactType { get; set; }

        int Usage { get; set; }
    }

    public interface ITrade : IDomainEntity
    {
        IPostalContact TradeAddress { get; set; }
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust
{
    public interface ITrust : IActivity
    {
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate
{
    public interface IEstate : IActivity
    {
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership
{
    public interface IPartnership : IActivity
    {
    }
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade
{
    public interface ISoleTrade : IActivity
    {
        IList<ITrade> Trades { get; }
    }
}

namespace Garrirel.Integration.Common.Metadata
{
    public enum EntityRelationship
    {
        Child,
        Parent,
        Sibling
    }

    public enum Relevance
    {
        High,
        Medium,
        Low
    }

    public interface IMetadata
    {
        IList<MetadataRelationship> SignificantRelationships { get; }

        IList<MetadataItem> Items { get; }
    }

    public class Metadata : IMetadata
    {
        public IList<MetadataRelationship> SignificantRelationships { get; } = new List<MetadataRelationship>();

        public IList<MetadataItem> Items { get; } = new List<MetadataItem>();
    }

    public class MetadataRelationship
    {
        public MetadataRelationship(DomainEntityType entityType, string entityId, EntityRelationship relationship, DomainEntityType relatedType, string relatedId)
        {
            EntityType = entityType;
            EntityId = entityId;
            Relationship = relationship;
            RelatedType = relatedType;
            RelatedId = relatedId;
        }

        public DomainEntityType EntityType { get; }

        public string EntityId { get; }

        public EntityRelationship Relationship { get; }

        public DomainEntityType RelatedType { get; }

        public string RelatedId { get; }
    }

    public class MetadataItem
    {
        public MetadataItem(string key, DomainEntityType entityType, string entityId, EntityRelationship relationship, DomainEntityType ownerType, string ownerId, bool editable, DateTime created, DateTime modified, string description)
        {
            Key = key;
            EntityType = entityType;
            EntityId = entityId;
            Relationship = relationship;
            OwnerType = ownerType;
            OwnerId = ownerId;
            Description = description;
        }

        public string Key { get; }

        public DomainEntityType EntityType { get; }

        public string EntityId { get; }

        public EntityRelationship Relationship { get; }

        public DomainEntityType OwnerType { get; }

        public string OwnerId { get; }

        public string Description { get; }

        public string Value { get; set; }

        public Relevance Relevance { get; set; } = Relevance.High;
    }
}

namespace Garrirel.Integration.Framework.Base.Messages
{
    public interface IPracticeDomain
    {
        IPostalContact CreatePostalContact();

        IPersonContact CreatePersonContact();

        IActivityContact CreateActivityContact();

        IPerson CreatePerson();

        ITrust CreateTrust();

        IEstate CreateEstate();

        IPartnership CreatePartnership();

        ISoleTrade CreateSoleTrade();

        ITrade CreateTrade();
    }

    public class EntityTransferData
    {
        public MessageResult Result { get; set; }

        public string ResultData { get; set; }

        public string ResultDetails { get; set; }

        public EntityType EntityType { get; set; }

        public string EntityId { get; set; }

        public IPracticeDomain PracticeDomain { get; set; }
    }

    public class EntityUpliftEventArguments : EventArgs
    {
        public EntityTransferData EntityTransferData { get; } = new EntityTransferData();
    }
}
