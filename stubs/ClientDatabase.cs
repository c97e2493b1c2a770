// Stand-in for the host's client database (TPro client records over DSERV): records by client id
// with the fields the module reads, the framework entity a record is linked to, and a lock on each
// record that one user holds at a time.
using System.Collections.Generic;
using Garrirel.Integration.Common.Xps.DomainModel;

internal class ClientAddress
{
    public string Type = "";

    // Lines separated by "\r\n", as the host keeps them.
    public string Address = "";

    public string Postcode = "";

    public bool TaxSpecific;
}

internal class ClientTrade
{
    public string Name = "";

    public string Address = "";

    public string Postcode = "";
}

internal class ClientRecord
{
    public int ID;

    public MarvelClientType Type;

    public string Title = "";

    public string FirstNames = "";

    public string Surname = "";

    // Trusts, estates and partnerships.
    public string Name = "";

    public string RefCode = "";

    public string MaritalStatus = "";

    public List<ClientAddress> Addresses = new List<ClientAddress>();

    public List<ClientTrade> Trades = new List<ClientTrade>();

    public DomainEntityType LinkedEntityType;

    public string LinkedEntityID;

    public string LockedBy;
}

internal static class ClientDatabase
{
    internal static readonly Dictionary<int, ClientRecord> Records = new Dictionary<int, ClientRecord>();

    internal static int Requeries;

    internal static ClientRecord Find(int clientId)
    {
        ClientRecord record;
        return Records.TryGetValue(clientId, out record) ? record : null;
    }

    internal static ClientRecord FindLinked(DomainEntityType entityType, string entityId)
    {
        foreach (ClientRecord record in Records.Values)
        {
            if (record.LinkedEntityType == entityType && record.LinkedEntityID == entityId)
            {
                return record;
            }
        }
        return null;
    }

    // False when the record does not exist or another user holds it.
    internal static bool Lock(int clientId, string user)
    {
        ClientRecord record = Find(clientId);
        if (record == null || (record.LockedBy != null && record.LockedBy != user))
        {
            return false;
        }
        record.LockedBy = user;
        return true;
    }

    internal static void Unlock(int clientId, string user)
    {
        ClientRecord record = Find(clientId);
        if (record != null && record.LockedBy == user)
        {
            record.LockedBy = null;
        }
    }

    // Reads the records afresh: this stand-in keeps them in memory, so it only counts the calls.
    internal static void Requery()
    {
        Requeries++;
    }
}
