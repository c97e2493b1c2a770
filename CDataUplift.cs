/*
 * Answers requests for entity data: OnEntityDataRequired picks a branch by entity type, turns the
 * request's entity ID into a numeric client ID and calls the matching uplift method, writing a
 * failure result back onto the same event arguments. The contact, trade-address and name helpers
 * build domain objects through the practice domain held in the stored arguments, so they only work
 * while a request is being handled. Disposal goes through UnlockAll. Alongside sit fixed-layout
 * native entity structs, a window-handle wrapper, a synchronisation handler and the module-load
 * exception and uninitializer types, which run registered handlers when the application domain
 * unloads or the process exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base.Messages;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Common.Xps.DomainModel.People;

internal unsafe partial class CDataUplift : IDisposable
{
    private string _userName;

    private int m_lUpliftClientID;

    /// <summary>
    /// Used as a 0/1 flag: each request sets it to 1 for partnerships and to 0 for persons, trusts
    /// and estates.
    /// </summary>
    private int m_bUpliftPartnership;

    /// <summary>
    /// Holds the request being handled. The address helpers create contacts through its
    /// PracticeDomain, so calling them before any request has arrived dereferences null.
    /// </summary>
    private EntityUpliftEventArguments _eventArguments;

    /// <summary>
    /// Starts false in the public constructor. When true, incoming entity IDs are first looked up
    /// in the EntityIDToClientID tables below, and the request text is parsed as a number only when
    /// no entry is found.
    /// </summary>
    private bool _ISW;

    /// <summary>
    /// The ClientID-to-EntityID and EntityID-to-ClientID tables come in pairs. OnEntityDataRequired
    /// casts the looked-up values with (int), so any entry it reads must hold a boxed int.
    /// </summary>
    private Hashtable _iswPersonClientIDToEntityID;

    private Hashtable _iswPersonEntityIDToClientID;

    private Hashtable _iswPersonClientIDToAddress1;

    private Hashtable _iswPersonClientIDToAddress2;

    /// <summary>
    /// Trusts and estates share this one group of tables, so a trust and an estate can't be
    /// registered under the same entity ID with different client IDs.
    /// </summary>
    private Hashtable _iswTrustEstateClientIDToEntityID;

    private Hashtable _iswTrustEstateEntityIDToClientID;

    private Hashtable _iswTrustEstateClientIDToAddress1;

    private Hashtable _iswTrustEstateClientIDToAddress2;

    private Hashtable _iswPartnershipClientIDToEntityID;

    private Hashtable _iswPartnershipEntityIDToClientID;

    private Hashtable _iswPartnershipClientIDToAddress1;

    private Hashtable _iswPartnershipClientIDToAddress2;

    private Hashtable _iswTrusteeClientIDToEntityID;

    private Hashtable _iswTrusteeEntityIDToClientID;

    private Hashtable _iswTrusteeClientIDToAddress;

    private Hashtable _iswSettlorClientIDToEntityID;

    private Hashtable _iswSettlorEntityIDToClientID;

    private Hashtable _iswSettlorClientIDToAddress;

    private Hashtable _iswBTaxBusinessIDToEntityID;

    private Hashtable _iswBTaxBusinessEntityIDToID;

    private Hashtable _iswBTaxBusinessEntityIDToClientID;

    private Hashtable _iswBTaxBusinessIDToAddress;

    private Hashtable _iswTradeScheduleIDToEntityID;

    private Hashtable _iswTradeEntityIDToScheduleID;

    private Hashtable _iswTradeEntityIDToClientID;

    private Hashtable _iswTradeScheduleIDToAddress;

    private Hashtable _lockedPersons;

    private Hashtable _lockedTrusts;

    private Hashtable _lockedEstates;

    private Hashtable _lockedPartnerships;

    private Hashtable _upliftedPersons;

    private Hashtable _upliftedTrusts;

    private Hashtable _upliftedEstates;

    private Hashtable _upliftedPartnerships;

    private Hashtable _upliftedMarriage;

    private Hashtable _upliftedPartnershipClients;

    private Hashtable _upliftedPartnershipPartnerships;

    private Hashtable _upliftedTrustEstateBeneficiaries;

    /// <summary>
    /// Leaves every field at its default, so all tables and _userName are null on an instance built
    /// this way.
    /// </summary>
    private CDataUplift()
    {
    }
    /// <summary>
    /// pcszUsername must point to a zero-terminated byte string. new string(sbyte*) reads up to the
    /// first zero byte and decodes the bytes with the system's default code page.
    /// </summary>
    public CDataUplift(sbyte* pcszUsername)
    {
        this._userName = new string(pcszUsername);
        this._ISW = false;
        // Every lookup, lock and uplift table starts empty, so an instance begins with no mappings
        // and no recorded entities.
        this._iswPersonClientIDToEntityID = new Hashtable();
        this._iswPersonEntityIDToClientID = new Hashtable();
        this._iswPersonClientIDToAddress1 = new Hashtable();
        this._iswPersonClientIDToAddress2 = new Hashtable();
        this._iswTrustEstateClientIDToEntityID = new Hashtable();
        this._iswTrustEstateEntityIDToClientID = new Hashtable();
        this._iswTrustEstateClientIDToAddress1 = new Hashtable();
        this._iswTrustEstateClientIDToAddress2 = new Hashtable();
        this._iswPartnershipClientIDToEntityID = new Hashtable();
        this._iswPartnershipEntityIDToClientID = new Hashtable();
        this._iswPartnershipClientIDToAddress1 = new Hashtable();
        this._iswPartnershipClientIDToAddress2 = new Hashtable();
        this._iswTrusteeClientIDToEntityID = new Hashtable();
        this._iswTrusteeEntityIDToClientID = new Hashtable();
        this._iswTrusteeClientIDToAddress = new Hashtable();
        this._iswSettlorClientIDToEntityID = new Hashtable();
        this._iswSettlorEntityIDToClientID = new Hashtable();
        this._iswSettlorClientIDToAddress = new Hashtable();
        this._iswBTaxBusinessIDToEntityID = new Hashtable();
        this._iswBTaxBusinessEntityIDToID = new Hashtable();
        this._iswBTaxBusinessEntityIDToClientID = new Hashtable();
        this._iswBTaxBusinessIDToAddress = new Hashtable();
        this._iswTradeScheduleIDToEntityID = new Hashtable();
        this._iswTradeEntityIDToScheduleID = new Hashtable();
        this._iswTradeEntityIDToClientID = new Hashtable();
        this._iswTradeScheduleIDToAddress = new Hashtable();
        this._lockedPersons = new Hashtable();
        this._lockedTrusts = new Hashtable();
        this._lockedEstates = new Hashtable();
        this._lockedPartnerships = new Hashtable();
        this._upliftedPersons = new Hashtable();
        this._upliftedTrusts = new Hashtable();
        this._upliftedEstates = new Hashtable();
        this._upliftedPartnerships = new Hashtable();
        this._upliftedMarriage = new Hashtable();
        this._upliftedPartnershipClients = new Hashtable();
        this._upliftedPartnershipPartnerships = new Hashtable();
        this._upliftedTrustEstateBeneficiaries = new Hashtable();
    }
    /// <summary>
    /// Does the same work as Dispose(true): UnlockAll, then finalization is suppressed.
    /// </summary>
    private void __dt__()
    {
        this.UnlockAll();
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Goes through the public Dispose, which ends in Dispose(true) and so in UnlockAll.
    /// </summary>
    private void __dl__()
    {
        if (this != null)
        {
            Dispose();
        }
    }
    /// <summary>
    /// The four entity-type branches differ only in the lookup table, the uplift method and the
    /// partnership flag. Each one resolves m_lUpliftClientID before calling its uplift method,
    /// because that field is class state the uplift path can read.
    /// </summary>
    internal void OnEntityDataRequired(object sender, EntityUpliftEventArguments eventArguments)
    {
        IPerson person = null;
        ITrust trust = null;
        IEstate estate = null;
        IPartnership partnership = null;
        this.UnlockAll();
        Module1.ReloadClientDatabase();
        this._eventArguments = eventArguments;
        // Result is preset to OK so that each branch can tell whether a failing uplift call
        // recorded its own error. A zero return that left OK gets the generic "Locked" result,
        // while any other result the call wrote is kept as it is.
        eventArguments.EntityTransferData.Result = MessageResult.OK;
        if (eventArguments.EntityTransferData.EntityType == EntityType.Client_Person)
        {
            this.m_bUpliftPartnership = 0;
            // For example, with _ISW set and the table holding EntityId "E7" mapped to 42, the
            // client ID becomes 42 without parsing. When the key is missing, the text itself must
            // be numeric.
            if (this._ISW && this._iswPersonEntityIDToClientID.Contains(eventArguments.EntityTransferData.EntityId))
            {
                this.m_lUpliftClientID = (int)this._iswPersonEntityIDToClientID[eventArguments.EntityTransferData.EntityId];
            }
            else
            {
                // A numeric text such as "42" becomes 42. Non-numeric text makes Convert.ToInt32
                // throw, and nothing in this method catches it, so the exception reaches the
                // caller with Result already set to OK.
                this.m_lUpliftClientID = System.Convert.ToInt32(eventArguments.EntityTransferData.EntityId);
            }
            person = null;
            // A return of 0 counts as failure. On failure UnlockAll runs again, so the request
            // ends without the state that the failed uplift left behind.
            if (this.UpliftPerson(this.m_lUpliftClientID, ref person, 1) == 0)
            {
                if (eventArguments.EntityTransferData.Result == MessageResult.OK)
                {
                    eventArguments.EntityTransferData.Result = MessageResult.Error_EntityIsLocked;
                    eventArguments.EntityTransferData.ResultData = "Locked";
                    eventArguments.EntityTransferData.ResultDetails = "Unknown failure in UpliftPerson";
                }
                this.UnlockAll();
            }
        }
        else if (eventArguments.EntityTransferData.EntityType == EntityType.Client_Trust)
        {
            this.m_bUpliftPartnership = 0;
            if (this._ISW && this._iswTrustEstateEntityIDToClientID.Contains(eventArguments.EntityTransferData.EntityId))
            {
                this.m_lUpliftClientID = (int)this._iswTrustEstateEntityIDToClientID[eventArguments.EntityTransferData.EntityId];
            }
            else
            {
                this.m_lUpliftClientID = System.Convert.ToInt32(eventArguments.EntityTransferData.EntityId);
            }
            trust = null;
            if (this.UpliftTrust(this.m_lUpliftClientID, ref trust, 1) == 0)
            {
                if (eventArguments.EntityTransferData.Result == MessageResult.OK)
                {
                    eventArguments.EntityTransferData.Result = MessageResult.Error_EntityIsLocked;
                    eventArguments.EntityTransferData.ResultData = "Locked";
                    eventArguments.EntityTransferData.ResultDetails = "Unknown failure in UpliftTrust";
                }
                this.UnlockAll();
            }
        }
        else if (eventArguments.EntityTransferData.EntityType == EntityType.Client_Estate)
        {
            this.m_bUpliftPartnership = 0;
            // Looks in the trust table, because estates share it (see the field comment).
            if (this._ISW && this._iswTrustEstateEntityIDToClientID.Contains(eventArguments.EntityTransferData.EntityId))
            {
                this.m_lUpliftClientID = (int)this._iswTrustEstateEntityIDToClientID[eventArguments.EntityTransferData.EntityId];
            }
            else
            {
                this.m_lUpliftClientID = System.Convert.ToInt32(eventArguments.EntityTransferData.EntityId);
            }
            estate = null;
            if (this.UpliftEstate(this.m_lUpliftClientID, ref estate, 1) == 0)
            {
                if (eventArguments.EntityTransferData.Result == MessageResult.OK)
                {
                    eventArguments.EntityTransferData.Result = MessageResult.Error_EntityIsLocked;
                    eventArguments.EntityTransferData.ResultData = "Locked";
                    eventArguments.EntityTransferData.ResultDetails = "Unknown failure in UpliftEstate";
                }
                this.UnlockAll();
            }
        }
        else if (eventArguments.EntityTransferData.EntityType == EntityType.Client_Partnership)
        {
            // Only this branch sets the partnership flag to 1.
            this.m_bUpliftPartnership = 1;
            if (this._ISW && this._iswPartnershipEntityIDToClientID.Contains(eventArguments.EntityTransferData.EntityId))
            {
                this.m_lUpliftClientID = (int)this._iswPartnershipEntityIDToClientID[eventArguments.EntityTransferData.EntityId];
            }
            else
            {
                this.m_lUpliftClientID = System.Convert.ToInt32(eventArguments.EntityTransferData.EntityId);
            }
            partnership = null;
            if (this.UpliftPartnership(this.m_lUpliftClientID, ref partnership, 1) == 0)
            {
                if (eventArguments.EntityTransferData.Result == MessageResult.OK)
                {
                    eventArguments.EntityTransferData.Result = MessageResult.Error_EntityIsLocked;
                    eventArguments.EntityTransferData.ResultData = "Locked";
                    eventArguments.EntityTransferData.ResultDetails = "Unknown failure in UpliftPartnership";
                }
                this.UnlockAll();
            }
        }
        else
        {
            // Unknown entity types are reported as locked and name the type in ResultDetails. No
            // uplift runs, and UnlockAll has already run at the top of the method.
            eventArguments.EntityTransferData.Result = MessageResult.Error_EntityIsLocked;
            eventArguments.EntityTransferData.ResultData = "Locked";
            eventArguments.EntityTransferData.ResultDetails = string.Format("Unhandled EntityType {0}", eventArguments.EntityTransferData.EntityType);
        }
    }
    /// <summary>
    /// Matching is exact and case-sensitive: "married" is not a key, so it falls through to
    /// Unknown. A null argument throws on Length before the lookup.
    /// </summary>
    private MaritalStatusType ConvertMaritalStatus(string maritialStatus)
    {
        if (maritialStatus.Length == 0)
        {
            return MaritalStatusType.Unknown;
        }
        Dictionary<string, MaritalStatusType> dictionary = new Dictionary<string, MaritalStatusType>();
        dictionary.Add("Unknown", MaritalStatusType.Unknown);
        dictionary.Add("Single", MaritalStatusType.Single);
        dictionary.Add("Married", MaritalStatusType.Married);
        dictionary.Add("Separated", MaritalStatusType.Separated);
        dictionary.Add("Divorced", MaritalStatusType.Divorced);
        dictionary.Add("Widowed", MaritalStatusType.Widowed);
        // Some source statuses fold into the nearest domain value: "Deceased" becomes Single and
        // "Civil partnership" becomes Married.
        dictionary.Add("Deceased", MaritalStatusType.Single);
        dictionary.Add("Civil partnership", MaritalStatusType.Married);
        // Any text outside the eight keys, such as "Cohabiting", returns Unknown through the
        // KeyNotFoundException handler.
        try
        {
            return dictionary[maritialStatus];
        }
        catch (KeyNotFoundException)
        {
            return MaritalStatusType.Unknown;
        }
    }
    /// <summary>
    /// Reads a zero-terminated byte string. An empty string, an unknown label and "Correspondence",
    /// "Representative" or "Other" all map to ePostal. Only "Business" and "Home" give other types,
    /// and case must match exactly.
    /// </summary>
    private ContactType ConvertContactType(sbyte* pcszContactType)
    {
        string key = new string(pcszContactType);
        if (key.Length == 0)
        {
            return ContactType.ePostal;
        }
        Dictionary<string, ContactType> dictionary = new Dictionary<string, ContactType>();
        dictionary.Add("Business", ContactType.eBusiness);
        dictionary.Add("Correspondence", ContactType.ePostal);
        dictionary.Add("Home", ContactType.eHome);
        dictionary.Add("Representative", ContactType.ePostal);
        dictionary.Add("Other", ContactType.ePostal);
        try
        {
            return dictionary[key];
        }
        catch (KeyNotFoundException)
        {
            return ContactType.ePostal;
        }
    }
    /// <summary>
    /// Passes an empty entity ID, so the created postal contact keeps its default EntityID.
    /// </summary>
    private void AddContactAddress(IPerson pPerson, sbyte* pcszAddressType, string address, string postcode, int bTaxSpecific)
    {
        this.AddContactAddress(pPerson, pcszAddressType, address, postcode, bTaxSpecific, "");
    }
    private void AddContactAddress(IPerson pPerson, sbyte* pcszAddressType, string address, string postcode, int bTaxSpecific, string addressentityid)
    {
        // Only address is trimmed; postcode is used as given. Both must be non-null, or Trim and
        // Length throw.
        address = address.Trim();
        // When both are empty, no contact is created. A postcode alone still yields a contact
        // whose AddressLines holds a single empty line.
        if (address.Length != 0 || postcode.Length != 0)
        {
            // Normalises line breaks before splitting. For example, "1 High St\r\nTown" becomes
            // {"1 High St", "Town"}, and "a\r\n\r\nb" keeps an empty middle line. A lone "\n" is
            // not a separator and stays inside its line. Trim has already removed any trailing
            // break, so no empty last line appears.
            address = address.Replace("\r\n", "\r");
            IPersonContact personContact;
            IPostalContact postalContact = this._eventArguments.EntityTransferData.PracticeDomain.CreatePostalContact();
            postalContact.AddressLines = address.Split(new char[]
            {
                '\r'
            });
            postalContact.PostCode = postcode;
            // An empty ID leaves the EntityID that CreatePostalContact gave the contact.
            if (addressentityid.Length != 0)
            {
                postalContact.EntityID = addressentityid;
            }
            personContact = this._eventArguments.EntityTransferData.PracticeDomain.CreatePersonContact();
            personContact.Person = pPerson;
            personContact.Contact = postalContact;
            personContact.ContactType = this.ConvertContactType(pcszAddressType);
            // A zero flag leaves Usage at whatever CreatePersonContact set. A non-zero flag stores
            // the integer value of Taxation_Specific.
            if (bTaxSpecific != 0)
            {
                personContact.Usage = System.Convert.ToInt32(GarrirelDomainUsage.Taxation_Specific);
            }
        }
    }
    private void AddContactAddress(IActivity pActivity, sbyte* pcszAddressType, string address, string postcode, int bTaxSpecific)
    {
        this.AddContactAddress(pActivity, pcszAddressType, address, postcode, bTaxSpecific, "");
    }
    /// <summary>
    /// Follows the same trimming, splitting, empty-input and tax-usage rules as the IPerson
    /// overload, but links the contact to an activity through CreateActivityContact.
    /// </summary>
    private void AddContactAddress(IActivity pActivity, sbyte* pcszAddressType, string address, string postcode, int bTaxSpecific, string addressentityid)
    {
        address = address.Trim();
        if (address.Length != 0 || postcode.Length != 0)
        {
            address = address.Replace("\r\n", "\r");
            IActivityContact activityContact;
            IPostalContact postalContact = this._eventArguments.EntityTransferData.PracticeDomain.CreatePostalContact();
            postalContact.AddressLines = address.Split(new char[]
            {
                '\r'
            });
            postalContact.PostCode = postcode;
            if (addressentityid.Length != 0)
            {
                postalContact.EntityID = addressentityid;
            }
            activityContact = this._eventArguments.EntityTransferData.PracticeDomain.CreateActivityContact();
            activityContact.Activity = pActivity;
            activityContact.Contact = postalContact;
            activityContact.ContactType = this.ConvertContactType(pcszAddressType);
            if (bTaxSpecific != 0)
            {
                activityContact.Usage = System.Convert.ToInt32(GarrirelDomainUsage.Taxation_Specific);
            }
        }
    }
    /// <summary>
    /// Passes an empty entity ID, so the trade address keeps its default EntityID.
    /// </summary>
    private void AddTradeAddress(ITrade pTrade, string address, string postcode)
    {
        this.AddTradeAddress(pTrade, address, postcode, "");
    }
    private void AddTradeAddress(ITrade pTrade, string address, string postcode, string addressentityid)
    {
        address = address.Trim();
        if (address.Length != 0 || postcode.Length != 0)
        {
            address = address.Replace("\r\n", "\r");
            // Replaces any TradeAddress the trade already has. When address and postcode are both
            // empty, the existing TradeAddress is left untouched.
            pTrade.TradeAddress = this._eventArguments.EntityTransferData.PracticeDomain.CreatePostalContact();
            pTrade.TradeAddress.AddressLines = address.Split(new char[]
            {
                '\r'
            });
            pTrade.TradeAddress.PostCode = postcode;
            if (addressentityid.Length != 0)
            {
                pTrade.TradeAddress.EntityID = addressentityid;
            }
        }
    }
    /// <summary>
    /// Appends the reference in brackets after the composed name. For example, title "T",
    /// firstnames "F", surname "S" and refcode "R1" give "T F S (R1)".
    /// </summary>
    private string FormatClientName(string title, string firstnames, string surname, string refcode)
    {
        string clientName = this.FormatClientName(title, firstnames, surname);
        return string.Format("{0} ({1})", clientName, refcode);
    }
    /// <summary>
    /// Adds each part with a single space only when both sides have text. Title "T" with empty
    /// firstnames and surname "S" gives "T S", firstnames "F" alone gives "F", and all parts empty
    /// give "". A title with no firstnames and no surname is returned on its own.
    /// </summary>
    private string FormatClientName(string title, string firstnames, string surname)
    {
        string text = title;
        if (firstnames.Length != 0)
        {
            if (title.Length != 0)
            {
                text = title + " ";
            }
            text += firstnames;
        }
        if (surname.Length != 0)
        {
            if (text.Length != 0)
            {
                text += " ";
            }
            text += surname;
        }
        return text;
    }
    /// <summary>
    /// Used where a single name field is already available. An empty name still gives " (refcode)"
    /// with a leading space.
    /// </summary>
    private string FormatClientName(string name, string refcode)
    {
        return string.Format("{0} ({1})", name, refcode);
    }

    /// <summary>
    /// With true, unlocks and suppresses finalization. With false, it goes through __dl__ to the
    /// public Dispose, which calls this method again with true, so both paths end in UnlockAll.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool A_0)
    {
        if (A_0)
        {
            this.UnlockAll();
            GC.SuppressFinalize(this);
            return;
        }
        this.__dl__();
    }
    /// <summary>
    /// GC.SuppressFinalize also runs inside Dispose(true), so the second call here has no further
    /// effect.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
/// <summary>
/// Has no managed fields; only its total size of 380 bytes is declared, so managed code can't read
/// its members directly. __dt hands the pointer to Module1.DestroyPersonEntity.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 380)]
internal struct MarvelPersonEntity
{
    [SpecialName]
    public unsafe static void __dt(MarvelPersonEntity* A_0)
    {
        Module1.DestroyPersonEntity(A_0);
    }
}
/// <summary>
/// Like the person entity, it declares only a total size, here 336 bytes, and __dt passes the
/// pointer to Module1.DestroyTrustEntity.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 336)]
internal struct MarvelTrustEntity
{
    [SpecialName]
    public unsafe static void __dt(MarvelTrustEntity* A_0)
    {
        Module1.DestroyTrustEntity(A_0);
    }
}
/// <summary>
/// Offsets must match the native layout byte for byte. For example, m_BankDetails spans 20 to 48
/// (28 bytes) and m_BankAndContactDetails spans 48 to 104 (56 bytes). The last field starts at 288
/// of the declared 308 bytes. Moving a field or changing a size misreads every member after it.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Explicit, Size = 308)]
internal struct MarvelEstateEntity
{
    [FieldOffset(0)] internal int m_ID;
    [FieldOffset(4)] internal ATL.ai m_Name;
    [FieldOffset(8)] internal ATL.ai m_NamePrefix;
    [FieldOffset(12)] internal int m_EstateType;
    [FieldOffset(16)] internal ATL.ai m_EstateType_EN;
    [FieldOffset(20)] internal BankDetails m_BankDetails;
    [FieldOffset(48)] internal EntityContacts m_BankAndContactDetails;
    [FieldOffset(104)] internal ATL.ai m_MF;
    [FieldOffset(108)] internal ATL.ai m_PAYE;
    [FieldOffset(112)] internal int m_ContrSchedule;
    [FieldOffset(116)] internal CtrlEx.CDate mu;
    [FieldOffset(128)] internal CtrlEx.CDate mx;
    [FieldOffset(140)] internal ATL.ai nb;
    [FieldOffset(144)] internal ATL.ai nc;
    [FieldOffset(148)] internal ATL.ai nd;
    [FieldOffset(152)] internal ATL.ai ne;
    [FieldOffset(156)] internal ea wr;
    [FieldOffset(176)] internal eb xi;
    [FieldOffset(196)] internal dw yc;
    [FieldOffset(216)] internal dx oi;
    [FieldOffset(236)] internal CtrlEx.CDate nf;
    [FieldOffset(248)] internal CtrlEx.CDate nh;
    [FieldOffset(260)] internal int nj;
    [FieldOffset(264)] internal CtrlEx.CDate nk;
    [FieldOffset(276)] internal CtrlEx.CDate nm;
    [FieldOffset(288)] internal dy nv;
    [SpecialName]
    public unsafe static void __dt(MarvelEstateEntity* A_0)
    {
        Module1.DestroyEstateEntity(A_0);
    }
}
/// <summary>
/// The same rule holds here: m_Contacts spans 28 to 84 (56 bytes, the same width as in the estate
/// entity), and the last field at 228 ends the 232-byte block.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Explicit, Size = 232)]
internal struct MarvelPartnershipEntity
{
    [FieldOffset(0)] internal int m_ID;
    [FieldOffset(4)] internal ATL.ai m_Name;
    [FieldOffset(8)] internal ATL.ai m_PartnershipAccRef;
    [FieldOffset(12)] internal int m_NoEntitlements;
    [FieldOffset(16)] internal ATL.ai m_RefNo;
    [FieldOffset(20)] internal ATL.ai m_Type;
    [FieldOffset(24)] internal ATL.ai m_Type_EN;
    [FieldOffset(28)] internal EntityContacts m_Contacts;
    [FieldOffset(84)] internal eb m8;
    [FieldOffset(104)] internal du na;
    [FieldOffset(124)] internal dv nw;
    [FieldOffset(144)] internal dw ob;
    [FieldOffset(164)] internal dw oh;
    [FieldOffset(184)] internal CtrlEx.CDate ok;
    [FieldOffset(196)] internal CtrlEx.CDate ol;
    [FieldOffset(208)] internal ATL.ai om;
    [FieldOffset(212)] internal ATL.ai on_;
    [FieldOffset(216)] internal ATL.ai oo;
    [FieldOffset(220)] internal ATL.ai op;
    [FieldOffset(224)] internal ATL.ai oq;
    [FieldOffset(228)] internal ATL.ai or;
    [SpecialName]
    public unsafe static void __dt(MarvelPartnershipEntity* A_0)
    {
        Module1.DestroyPartnershipEntity(A_0);
    }
}
/// <summary>
/// m_BankDetails occupies 24 to 52, the same 28 bytes it takes in the estate entity. The six cloud
/// reference fields follow at 4-byte steps up to the 76-byte end.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Explicit, Size = 76)]
internal struct MarvelPracticeEntity
{
    [FieldOffset(0)] internal int m_ID;
    [FieldOffset(4)] internal ATL.ai m_Name;
    [FieldOffset(8)] internal ATL.ai m_LogoFileSpec;
    [FieldOffset(12)] internal int m_Type;
    [FieldOffset(16)] internal ATL.ai m_ReferenceProfile;
    [FieldOffset(20)] internal ATL.ai m_ReferenceCompany;
    [FieldOffset(24)] internal BankDetails m_BankDetails;
    [FieldOffset(52)] internal ATL.ai m_CloudReferenceProfile;
    [FieldOffset(56)] internal ATL.ai m_CloudReferenceGroup;
    [FieldOffset(60)] internal ATL.ai m_CloudReferenceMember;
    [FieldOffset(64)] internal ATL.ai m_CloudReferenceVAT;
    [FieldOffset(68)] internal ATL.ai m_CloudReferencePAYE;
    [FieldOffset(72)] internal ATL.ai m_CloudReferenceEMP;
    [SpecialName]
    public unsafe static void __dt(MarvelPracticeEntity* A_0)
    {
        Module1.DestroyPracticeEntity(A_0);
    }
}

/// <summary>
/// Wraps a native window handle so it can be passed where Windows Forms expects an IWin32Window. It
/// neither checks nor owns the handle, so the native window must outlive any use of Handle.
/// </summary>
public class Win32Window : IWin32Window
{
    private IntPtr m_handle;
    public unsafe Win32Window(HWND__* handle)
    {
        IntPtr windowHandle = new IntPtr((void*)handle);

        this.m_handle = windowHandle;
    }
    public virtual IntPtr Handle
    {
        get
        {
            return this.m_handle;
        }
    }
}
namespace std
{
    /// <summary>
    /// __dtor has an empty body, so calling it changes neither pointer.
    /// </summary>
    [NativeCppClass]
    internal struct NativeType
    {
        [SpecialName]
        public unsafe static void __dtor(NativeType* A_0, NativeType* A_1)
        {
        }
    }
}

internal partial class SynchronisationResponseHandler
{
    /// <summary>
    /// Exactly one of these two pointers is set, depending on which constructor ran; the other is
    /// null.
    /// </summary>
    private unsafe CMainFrame* m_pMainFrame;

    private unsafe CSecuritySheet* m_pSecuritySheet;

    /// <summary>
    /// Static, so these flags are shared by every handler instance and start false.
    /// </summary>
    private static bool importing = false;

    private static bool editing = false;

    public unsafe SynchronisationResponseHandler(CSecuritySheet* pSecuritySheet)
    {
        this.m_pMainFrame = null;
        this.m_pSecuritySheet = pSecuritySheet;
    }

    public unsafe SynchronisationResponseHandler(CMainFrame* pMainFrame)
    {
        this.m_pMainFrame = pMainFrame;
        this.m_pSecuritySheet = null;
    }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// Nested holds a fixed message for the case where a second failure occurs while the first is
    /// being handled. The protected constructor restores an instance from serialized data.
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        // Fields
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        // Methods
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Carries a second exception in NestedException next to InnerException. formatString places
    /// the type, the message, the primary exception and the nested exception in that order.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        // Fields
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        // Methods
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Must use the same key and type that GetObjectData writes, or deserialization fails
            // to find the stored value.
            Type exceptionType = typeof(Exception);
            string name = "NestedException";
            this.NestedException = (Exception) info.GetValue(name, exceptionType);
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        /// <summary>
        /// Adds the nested exception to the base data so it survives a serialization round trip
        /// through the protected constructor.
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            Type exceptionType = typeof(Exception);
            Exception nestedException = this.NestedException;
            info.AddValue("NestedException", nestedException, exceptionType);
        }

        /// <summary>
        /// Null parts become empty strings, so formatting never sees null. For example, a null
        /// message with no inner or nested exception yields the type name, a colon and two empty
        /// start/end blocks.
        /// </summary>
        public override string ToString()
        {
            object[] args = new object[4];
            Exception innerException = this.InnerException;
            string innerText = (innerException != null) ? innerException.ToString() : string.Empty;
            string nestedText;
            if (this.NestedException != null)
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }
            Type type = base.GetType();
            args[0] = type;
            string message = this.Message;
            if (message == null)
            {
                message = string.Empty;
            }
            args[1] = message;
            args[2] = innerText;
            args[3] = nestedText;
            return string.Format(formatString, args);
        }

        // Properties
        public Exception NestedException { get; set; }
    }

    /// <summary>
    /// A single shared stack of EventHandler callbacks. Callers push handlers with AddHandler, and
    /// all of them run when the domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        // Fields
        internal static ModuleUninitializer _ModuleUninitializer;
        /// <summary>
        /// Guards both pushing and running. It is created in the static constructor before the
        /// instance, so it is ready before any AddHandler call.
        /// </summary>
        private static object @lock;

        // Methods
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // Subscribes the same method to both events, so unload work runs in either case.
            EventHandler onDomainUnload = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += onDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += onDomainUnload;
        }

        /// <summary>
        /// RuntimeHelpers.PrepareDelegate compiles the handler's target ahead of time, so invoking
        /// it later during unload doesn't need to compile it then.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // The ref lockTaken form makes lockTaken true only once the lock is held, so the
                // finally block releases it only in that case.
                Monitor.Enter(@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        /// Enumerating a Stack yields the most recently pushed item first, so handlers run in
        /// reverse order of registration. The stack is enumerated rather than popped, so it keeps
        /// its handlers afterwards.
        /// </summary>
        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(@lock, ref lockTaken);
                // The lock stays held for the whole loop. A handler that calls AddHandler on the
                // same thread re-enters the lock but changes the stack, and the next MoveNext then
                // throws.
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        // An exception from one handler ends the loop and skips the handlers after
                        // it. The finally blocks still dispose the enumerator and release the
                        // lock.
                        EventHandler current = (EventHandler) enumerator.Current;
                        current(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
