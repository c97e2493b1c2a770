// Stand-in for the host's tax database records (TPro) and data lists (DSERV) that the module
// writes to, and the host's settings block: each record keeps what each setter gives it.
using System.Collections.Generic;
using ATL;
using DSERV;
using TPro;

internal static class TaxDatabase
{
    private static readonly Dictionary<int, Dictionary<string, object>> records = new Dictionary<int, Dictionary<string, object>>();

    internal static Dictionary<string, object> Record(int record)
    {
        Dictionary<string, object> fields;
        if (!records.TryGetValue(record, out fields))
        {
            records[record] = fields = new Dictionary<string, object>();
        }
        return fields;
    }

    internal unsafe static void Set(void* record, string field, object value)
    {
        Record((int)(nint)record)[field] = value;
    }

    internal unsafe static void SetText(void* record, string field, ai* value)
    {
        Set(record, field, new string(Module1.GetAnsiBuffer((av*)value)));
    }

    internal unsafe static object Get(void* record, string field)
    {
        object value;
        return Record((int)(nint)record).TryGetValue(field, out value) ? value : null;
    }
}

internal partial class Module1
{
    // DSERV CDataList::IsEOF
    internal unsafe static bool DataListIsEOF(CDataList* p) => TaxDatabase.Get(p, "EOF") is bool eof && eof;

    // DSERV CDataList::IsNew
    internal unsafe static bool DataListIsNew(CDataList* p) => !(TaxDatabase.Get(p, "Stored") is bool stored && stored);

    // DSERV CDataList::Update: the record is stored
    internal unsafe static void DataListUpdate(CDataList* p)
    {
        TaxDatabase.Set(p, "Stored", true);
        TaxDatabase.Set(p, "Updates", (TaxDatabase.Get(p, "Updates") as int? ?? 0) + 1);
    }

    // TPro CPartnership
    internal unsafe static void PartnershipSetLink(CPartnership* p, int* link) => TaxDatabase.Set(p, "Link", *link);
    internal unsafe static void bcv(CPartnership* p, ClientsPartnerships* partnership) => TaxDatabase.Set(p, "Partnership", (int)(nint)partnership);
    internal unsafe static void PartnershipSetCorpRef(CPartnership* p, ai* value) => TaxDatabase.SetText(p, "CorpRef", value);
    internal unsafe static void PartnershipSetClientRef(CPartnership* p, ai* value) => TaxDatabase.SetText(p, "ClientRef", value);
    internal unsafe static void bbb(CPartnership* p) => TaxDatabase.Set(p, "Linked", true);

    // TPro CTrustee
    internal unsafe static void cds(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cds", value);
    internal unsafe static void cdr(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdr", value);
    internal unsafe static void cdq(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdq", value);
    internal unsafe static void cdp(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdp", value);
    internal unsafe static void cdo(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdo", value);
    internal unsafe static void cdn(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdn", value);
    internal unsafe static void cdm(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdm", value);
    internal unsafe static void cdl(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdl", value);
    internal unsafe static void cdk(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdk", value);
    internal unsafe static void cdj(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdj", value);
    internal unsafe static void cdi(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdi", value);
    internal unsafe static void cdh(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdh", value);
    internal unsafe static void cdg(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdg", value);
    internal unsafe static void cdf(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdf", value);
    internal unsafe static void cde(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cde", value);
    internal unsafe static void cdd(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdd", value);
    internal unsafe static void cdc(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdc", value);
    internal unsafe static void cdb(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cdb", value);
    internal unsafe static void cda(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "cda", value);
    internal unsafe static void bur(CTrustee* p, int* value) => TaxDatabase.Set(p, "ID", *value);
    internal unsafe static void buq(CTrustee* p, int value) => TaxDatabase.Set(p, "Flag", value);
    internal unsafe static void ccz(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "ccz", value);
    internal unsafe static void ccy(CTrustee* p, ai* value) => TaxDatabase.SetText(p, "ccy", value);

    // TPro CSettlor
    internal unsafe static void ccx(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccx", value);
    internal unsafe static void ccw(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccw", value);
    internal unsafe static void ccv(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccv", value);
    internal unsafe static void ccu(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccu", value);
    internal unsafe static void cct(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "cct", value);
    internal unsafe static void ccs(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccs", value);
    internal unsafe static void ccr(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccr", value);
    internal unsafe static void ccq(CSettlor* p, ai* value) => TaxDatabase.SetText(p, "ccq", value);
    internal unsafe static void buv(CSettlor* p, int* value) => TaxDatabase.Set(p, "ID", *value);
    internal unsafe static void buu(CSettlor* p, int value) => TaxDatabase.Set(p, "Flag", value);

    // TPro CPracticeAddress
    internal unsafe static void cby(CPracticeAddress* p, int value) => TaxDatabase.Set(p, "Integrated", value);
    internal unsafe static void PracticeAddressSetLogoFileSpec(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "LogoFileSpec", value);
    internal unsafe static void PracticeAddressSetCloudReferenceProfile(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferenceProfile", value);
    internal unsafe static void PracticeAddressSetCloudReferenceGroup(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferenceGroup", value);
    internal unsafe static void PracticeAddressSetCloudReferenceMember(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferenceMember", value);
    internal unsafe static void PracticeAddressSetCloudReferenceVAT(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferenceVAT", value);
    internal unsafe static void PracticeAddressSetCloudReferencePAYE(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferencePAYE", value);
    internal unsafe static void PracticeAddressSetCloudReferenceEMP(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "CloudReferenceEMP", value);
    internal unsafe static void PracticeAddressSetReferenceProfile(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "ReferenceProfile", value);
    internal unsafe static void PracticeAddressSetReferenceCompany(CPracticeAddress* p, ai* value) => TaxDatabase.SetText(p, "ReferenceCompany", value);

    // TPro CPracticeAddress correspondents: how many the practice address has, and adding one
    internal unsafe static int GetCorrespondantCount(CPracticeAddress* p) => TaxDatabase.Get(p, "Correspondants") as int? ?? 0;
    internal unsafe static void AddCorrespondant(CPracticeAddress* p) => TaxDatabase.Set(p, "Correspondants", GetCorrespondantCount(p) + 1);

    // TPro CIntegrationEntitlement index
    internal unsafe static int IntegrationEntitlementGetIndex(CIntegrationEntitlement* p) => TaxDatabase.Get(p, "Index") as int? ?? 0;
    internal unsafe static void IntegrationEntitlementSetIndex(CIntegrationEntitlement* p, int index) => TaxDatabase.Set(p, "Index", index);

    private static int hostSettings;

    // The host application and its settings block (integration enabled: BOOL at 8)
    internal unsafe static void* GetHostApplication() => AfxGetModuleState();

    internal unsafe static byte* GetHostSettings(void* app)
    {
        if (hostSettings == 0)
        {
            hostSettings = (int)(nint)@new(16);
            *(int*)((byte*)(nint)hostSettings + 8) = 1;
        }
        return (byte*)(nint)hostSettings;
    }
}
