/*
 * Reads client records from the host's client database into practice-domain objects for the
 * current transfer request: persons with their sole trades, and trusts, estates and partnerships.
 * Each Uplift method first calls LockClient, which looks the record up, checks its type and, when
 * asked, locks it for this user and notes the lock in a per-type table. When LockClient fails it
 * writes the reason into the request's EntityTransferData, and the Uplift method returns 0. A
 * successful uplift is cached by client id. UnlockAll releases every noted lock and empties all
 * the lock and uplift tables.
 */
using System.Collections;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Estate;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Partnership;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade;
using Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.Trust;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;
using Garrirel.Integration.Common.Xps.DomainModel.People;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base.Messages;

internal partial class Module1
{
    // The uplift that answers the integration's requests while it runs.
    internal static CDataUplift dataUplift;

    // Start of an uplift request: the host's client database is read afresh.
    internal static void ReloadClientDatabase()
    {
        ClientDatabase.Requery();
    }
}

// Reading the host's client records into the request's practice domain.
internal unsafe partial class CDataUplift
{
    // Releases the locks this user took on host records and forgets what was uplifted.
    private void UnlockAll()
    {
        // The four lock tables are keyed by client id and hold only the ids that LockClient
        // locked, so only this user's locks are released.
        foreach (Hashtable locked in new Hashtable[] { this._lockedPersons, this._lockedTrusts, this._lockedEstates, this._lockedPartnerships })
        {
            foreach (int clientId in locked.Keys)
            {
                ClientDatabase.Unlock(clientId, this._userName);
            }
            // Each table is cleared after it has been walked, so a second call unlocks nothing
            // again.
            locked.Clear();
        }
        // The eight uplift caches hold no host locks, but they are emptied too, so the next uplift
        // starts with none of them.
        foreach (Hashtable uplifted in new Hashtable[] { this._upliftedPersons, this._upliftedTrusts, this._upliftedEstates, this._upliftedPartnerships,
            this._upliftedMarriage, this._upliftedPartnershipClients, this._upliftedPartnershipPartnerships, this._upliftedTrustEstateBeneficiaries })
        {
            uplifted.Clear();
        }
    }

    // The client's host record, locked for this user when lockFlag is set; null, with the reason in
    // the request, when it does not exist as that type or another user holds it.
    private ClientRecord LockClient(int clientId, MarvelClientType clientType, Hashtable locked, int lockFlag)
    {
        ClientRecord record = ClientDatabase.Find(clientId);
        EntityTransferData transferData = this._eventArguments.EntityTransferData;
        // A record of another type counts as not found. For example, asking for client 12 as a
        // Trust when it is a Person gives "Client 12 is not a Trust in the client database"; an
        // Estate takes "an".
        if (record == null || record.Type != clientType)
        {
            transferData.Result = MessageResult.IdentityRejected;
            transferData.ResultData = "Not found";
            transferData.ResultDetails = string.Format("Client {0} is not {1} {2} in the client database", clientId, clientType == MarvelClientType.Estate ? "an" : "a", clientType);
            return null;
        }
        // With lockFlag 0 the record is only read. Nothing is added to locked, so UnlockAll never
        // unlocks it.
        if (lockFlag != 0)
        {
            if (!ClientDatabase.Lock(clientId, this._userName))
            {
                transferData.Result = MessageResult.Error_EntityIsLocked;
                transferData.ResultData = "Locked";
                transferData.ResultDetails = string.Format("Client {0} is locked by {1}", clientId, record.LockedBy);
                return null;
            }
            // Only the key matters to UnlockAll; the user name stored as the value is not read
            // there.
            locked[clientId] = this._userName;
        }
        return record;
    }

    private void AddContactAddresses(IContactableEntity entity, ClientRecord record)
    {
        foreach (ClientAddress address in record.Addresses)
        {
            // The address type is copied into a native string, and its ANSI buffer is passed on.
            // DeleteString frees it after the call, so the pointer must not be kept beyond it.
            ATL.ai* addressType = Module1.NewString(address.Type);
            sbyte* pcszAddressType = Module1.GetAnsiBuffer((ATL.CSimpleString*)addressType);
            // A person goes to the IPerson overload; any other entity must be an IActivity for the
            // cast to succeed.
            if (entity is IPerson)
            {
                this.AddContactAddress((IPerson)entity, pcszAddressType, address.Address, address.Postcode, address.TaxSpecific ? 1 : 0);
            }
            else
            {
                this.AddContactAddress((IActivity)entity, pcszAddressType, address.Address, address.Postcode, address.TaxSpecific ? 1 : 0);
            }
            Module1.DeleteString(addressType);
        }
    }

    private void UpliftActivity(IActivity activity, int clientId, ClientRecord record)
    {
        // The entity id is the client id in decimal, e.g. 42 gives "42".
        activity.EntityID = clientId.ToString();
        activity.Name = this.FormatClientName(record.Name, record.RefCode);
        this.AddContactAddresses(activity, record);
    }

    /// <summary>
    /// Returns 1 and sets person on success. On 0, person is left as it was and the reason is in
    /// the request.
    /// </summary>
    private int UpliftPerson(int clientId, ref IPerson person, int lockFlag)
    {
        ClientRecord record = this.LockClient(clientId, MarvelClientType.Person, this._lockedPersons, lockFlag);
        if (record == null)
        {
            return 0;
        }
        IPracticeDomain practiceDomain = this._eventArguments.EntityTransferData.PracticeDomain;
        person = practiceDomain.CreatePerson();
        person.EntityID = clientId.ToString();
        person.Name = this.FormatClientName(record.Title, record.FirstNames, record.Surname, record.RefCode);
        person.MaritalStatus = this.ConvertMaritalStatus(record.MaritalStatus);
        this.AddContactAddresses(person, record);
        // Each host trade becomes its own sole trade holding exactly one trade, and the address
        // goes on that trade. Two host trades thus give two sole trades.
        foreach (ClientTrade clientTrade in record.Trades)
        {
            ISoleTrade soleTrade = practiceDomain.CreateSoleTrade();
            soleTrade.Name = clientTrade.Name;
            person.SoleTrades.Add(soleTrade);
            ITrade trade = practiceDomain.CreateTrade();
            soleTrade.Trades.Add(trade);
            this.AddTradeAddress(trade, clientTrade.Address, clientTrade.Postcode);
        }
        // The indexer replaces an earlier uplift of the same client instead of throwing.
        this._upliftedPersons[clientId] = person;
        return 1;
    }

    /// <summary>
    /// Same steps as UpliftPerson, without names in parts or trades: name, id and addresses come
    /// from UpliftActivity.
    /// </summary>
    private int UpliftTrust(int clientId, ref ITrust trust, int lockFlag)
    {
        ClientRecord record = this.LockClient(clientId, MarvelClientType.Trust, this._lockedTrusts, lockFlag);
        if (record == null)
        {
            return 0;
        }
        trust = this._eventArguments.EntityTransferData.PracticeDomain.CreateTrust();
        this.UpliftActivity(trust, clientId, record);
        this._upliftedTrusts[clientId] = trust;
        return 1;
    }

    /// <summary>
    /// As UpliftTrust, with the Estate type check and the estate tables.
    /// </summary>
    private int UpliftEstate(int clientId, ref IEstate estate, int lockFlag)
    {
        ClientRecord record = this.LockClient(clientId, MarvelClientType.Estate, this._lockedEstates, lockFlag);
        if (record == null)
        {
            return 0;
        }
        estate = this._eventArguments.EntityTransferData.PracticeDomain.CreateEstate();
        this.UpliftActivity(estate, clientId, record);
        this._upliftedEstates[clientId] = estate;
        return 1;
    }

    /// <summary>
    /// As UpliftTrust, with the Partnership type check and the partnership tables.
    /// </summary>
    private int UpliftPartnership(int clientId, ref IPartnership partnership, int lockFlag)
    {
        ClientRecord record = this.LockClient(clientId, MarvelClientType.Partnership, this._lockedPartnerships, lockFlag);
        if (record == null)
        {
            return 0;
        }
        partnership = this._eventArguments.EntityTransferData.PracticeDomain.CreatePartnership();
        this.UpliftActivity(partnership, clientId, record);
        this._upliftedPartnerships[clientId] = partnership;
        return 1;
    }
}
