/*
 * Declares the 32-bit native layouts that the destroyers and the bridge read through raw pointers.
 * Every struct uses explicit offsets and a fixed Size, so a field's FieldOffset, not its place in
 * the declaration, decides what it reads. Bytes not covered by a named field stay unnamed but
 * still count in Size. The CArray wrappers name only the data pointer at 4 and the element count
 * at 8; where a typed property exists, it turns that 32-bit slot into a pointer through nint.
 */
using System.Runtime.InteropServices;

// Native types of the Marvel integration, as the 32-bit module lays them out. Pointers are 4-byte
// slots; a pointer that the code names is a property over its slot.
internal enum MarvelClientType
{
    /// <summary>
    /// These values go in the 4-byte m_nType of CMarvelTaxyID. No member has the value 3, so a 3
    /// read from native memory prints as the bare number.
    /// </summary>
    Person = 0,
    Trust = 1,
    Estate = 2,
    Partnership = 4,
    Practice = 5,
    None = 6
}

internal enum ClientType
{
    Client = 0,
    Agent = 1,
    Certificate = 2,
    SoleTrader = 3,
    Subscriber = 4,
    SubsidiaryCertificate = 5
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct CMarvelTaxyID
{
    /// <summary>
    /// An enum field is int-sized, so m_nType fills bytes 0-3 and the ID fills 4-7, the whole 8
    /// bytes.
    /// </summary>
    [FieldOffset(0)] internal MarvelClientType m_nType;
    [FieldOffset(4)] internal int m_lID;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct MarvelEntitlement
{
    /// <summary>
    /// A CDate takes 12 bytes, which is why the string comes at 12 and the int at 16, 20 bytes in
    /// all.
    /// </summary>
    [FieldOffset(0)] internal CtrlEx.CDate iq;
    [FieldOffset(12)] internal ATL.ai ir;
    [FieldOffset(16)] internal int es;
}

/// <summary>
/// Only the first of seven 4-byte string slots is named; DestroyBankDetails walks all seven.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
internal struct BankDetails
{
    [FieldOffset(0)] internal ATL.ai m_BankName;
}

/// <summary>
/// A 56-byte block of fourteen string slots; only the first has a name here.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
internal struct EntityContacts
{
    [FieldOffset(0)] internal ATL.ai m_Address;
}

/// <summary>
/// Six string slots in 24 bytes, the run DestroyPracticeEntity releases from offset 52 of a
/// practice.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
internal struct PracticeContacts
{
    [FieldOffset(0)] internal ATL.ai m_Telephone;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct ExludedEntities
{
    /// <summary>
    /// Two CString slots and nothing else: 8 bytes.
    /// </summary>
    [FieldOffset(0)] internal ATL.ai m_EntityID;
    [FieldOffset(4)] internal ATL.ai m_EntityType;
}

[StructLayout(LayoutKind.Explicit, Size = 12)]
internal struct TaxYearSpouse
{
    /// <summary>
    /// The 2-byte short is padded to 4, so the string slot sits at 4 and the flags at 8.
    /// </summary>
    [FieldOffset(0)] internal short m_TaxYear;
    [FieldOffset(4)] internal ATL.ai m_SpouseID;
    [FieldOffset(8)] internal int m_Flags;
}

[StructLayout(LayoutKind.Explicit, Size = 52)]
internal struct MarvelSoleTrade
{
    /// <summary>
    /// Only three of the five leading strings are named; dates follow at 20 and two more strings at
    /// 44.
    /// </summary>
    [FieldOffset(0)] internal ATL.ai m_Name;
    [FieldOffset(4)] internal ATL.ai m_Address;
    [FieldOffset(8)] internal ATL.ai m_Postcode;
}

[StructLayout(LayoutKind.Explicit, Size = 216)]
internal struct MarvelSpouse
{
    /// <summary>
    /// Only the leading int is named; DestroySpouse reaches the other 212 bytes by offset.
    /// </summary>
    [FieldOffset(0)] internal int m_ID;
}

[StructLayout(LayoutKind.Explicit, Size = 148)]
internal struct ClientsPartnerships
{
    /// <summary>
    /// m_Link takes the first 4 bytes, so the first string run that DestroyPartnership walks begins
    /// at 4, not 0.
    /// </summary>
    [FieldOffset(0)] internal int m_Link;
    [FieldOffset(4)] internal ATL.ai m_CorpRef;
    [FieldOffset(8)] internal ATL.ai m_ClientRef;
}

[StructLayout(LayoutKind.Explicit, Size = 96)]
internal struct MarvelSettlorEntity
{
    /// <summary>
    /// The int at 0 is followed by the five strings from 4 to 24 that DestroySettlor releases last.
    /// </summary>
    [FieldOffset(0)] internal int ml;
    [FieldOffset(4)] internal ATL.ai mm;
    [FieldOffset(8)] internal ATL.ai mn;
    [FieldOffset(12)] internal ATL.ai mo;
    [FieldOffset(16)] internal ATL.ai mp;
    [FieldOffset(20)] internal ATL.ai mq;
    [FieldOffset(24)] internal ATL.ai mr;
    [FieldOffset(60)] internal ATL.ai na;
    [FieldOffset(64)] internal ATL.ai nb;
}

[StructLayout(LayoutKind.Explicit, Size = 128)]
internal struct MarvelTrusteeEntity
{
    /// <summary>
    /// DestroyTrustee leaves the int at 0 alone and starts its first run of nine strings at 4,
    /// ending at 40.
    /// </summary>
    [FieldOffset(0)] internal int ml;
    [FieldOffset(4)] internal ATL.ai mm;
    [FieldOffset(8)] internal ATL.ai mn;
    [FieldOffset(12)] internal ATL.ai mo;
    [FieldOffset(16)] internal ATL.ai mp;
    [FieldOffset(20)] internal ATL.ai mq;
    [FieldOffset(24)] internal ATL.ai mr;
    [FieldOffset(28)] internal ATL.ai ms;
    [FieldOffset(32)] internal ATL.ai mt;
    [FieldOffset(36)] internal ATL.ai mu;
    [FieldOffset(40)] internal ATL.ai mv;
    [FieldOffset(44)] internal ATL.ai mw;
    [FieldOffset(48)] internal ATL.ai mx;
    [FieldOffset(52)] internal ATL.ai my;
    [FieldOffset(56)] internal ATL.ai mz;
    [FieldOffset(60)] internal ATL.ai na;
    [FieldOffset(64)] internal ATL.ai nb;
    [FieldOffset(68)] internal ATL.ai nc;
    [FieldOffset(72)] internal ATL.ai nd;
    [FieldOffset(84)] internal ATL.ai ng;
    [FieldOffset(88)] internal ATL.ai nh;
    [FieldOffset(92)] internal ATL.ai ni;
}

// CArray<T>: { vfptr 0, m_pData 4, m_nSize 8, m_nMaxSize 12, m_nGrowBy 16 }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dr
{
    /// <summary>
    /// _vw is the raw 32-bit m_pData and vx the element count. DestroyPersonEntity reaches this
    /// array at offset 188 of a person.
    /// </summary>
    [FieldOffset(4)] internal int _vw;
    [FieldOffset(8)] internal int vx;

    /// <summary>
    /// Element i lies at vw + i, so entries are 216 bytes apart, the size of a MarvelSpouse.
    /// </summary>
    internal MarvelSpouse* vw => (MarvelSpouse*)(nint)_vw;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct ds
{
    /// <summary>
    /// ds keeps its data pointer as a plain int with no typed view, so a reader casts it itself.
    /// </summary>
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct du
{
    [FieldOffset(4)] internal int _nq;
    [FieldOffset(8)] internal int np;

    /// <summary>
    /// Elements are whole MarvelTrustEntity records, stepped by that struct's size.
    /// </summary>
    internal MarvelTrustEntity* nq => (MarvelTrustEntity*)(nint)_nq;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dv
{
    [FieldOffset(4)] internal int _ng;
    [FieldOffset(8)] internal int nf;

    internal MarvelEstateEntity* ng => (MarvelEstateEntity*)(nint)_ng;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dw
{
    [FieldOffset(4)] internal int _xg;
    [FieldOffset(8)] internal int xf;

    internal ClientsPartnerships* xg => (ClientsPartnerships*)(nint)_xg;
}

// CArray<MarvelSoleTrade>; the runtime's second copy (ViewStyleAndRuntime.cs) keeps a GCHandle in its first slot
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dx
{
    [FieldOffset(0)] internal int handle;
    [FieldOffset(4)] internal int _ol;
    [FieldOffset(8)] internal int ok;

    internal MarvelSoleTrade* ol => (MarvelSoleTrade*)(nint)_ol;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dy
{
    [FieldOffset(4)] internal int _ny;
    [FieldOffset(8)] internal int nx;

    internal MarvelEntitlement* ny => (MarvelEntitlement*)(nint)_ny;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dz
{
    [FieldOffset(4)] internal int _vg;
    [FieldOffset(8)] internal int vf;

    internal MarvelSettlorEntity* vg => (MarvelSettlorEntity*)(nint)_vg;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct ea
{
    [FieldOffset(4)] internal int _xj;
    [FieldOffset(8)] internal int xi;

    internal MarvelTrusteeEntity* xj => (MarvelTrusteeEntity*)(nint)_xj;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct eb
{
    [FieldOffset(4)] internal int _yc;
    [FieldOffset(8)] internal int yb;

    internal MarvelPersonEntity* yc => (MarvelPersonEntity*)(nint)_yc;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct dq
{
    [FieldOffset(4)] internal int _vq;
    [FieldOffset(8)] internal int vs;

    /// <summary>
    /// The elements are plain ints, so vq[i] reads the i-th 4-byte value.
    /// </summary>
    internal int* vq => (int*)(nint)_vq;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct go
{
    /// <summary>
    /// Same 20-byte shape, with the pointer at 4 and the size at 8 under other names.
    /// </summary>
    [FieldOffset(4)] internal int _Myptr_;
    [FieldOffset(8)] internal int _Mysize;

    internal int* _Myptr => (int*)(nint)_Myptr_;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct eo
{
    /// <summary>
    /// eo, fe, er and ff share this shape and have no typed property, so m_pData must be cast
    /// before it is read.
    /// </summary>
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct fe
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct er
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct ff
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 292)]
internal struct CAccountingPeriodWithUpdates
{
    /// <summary>
    /// Stored as a plain int in the last 4 bytes (288 + 4 = 292); the nested Action enum names the
    /// values 0 to 3.
    /// </summary>
    [FieldOffset(288)] internal int m_Action;

    internal enum Action
    {
        None = 0,
        Add = 1,
        Update = 2,
        Delete = 3
    }
}

[StructLayout(LayoutKind.Explicit, Size = 1668)]
internal struct CIntegrationManager
{
    /// <summary>
    /// Two 8-byte CMarvelTaxyID values sit back to back at 148 and 156, and the string slot follows
    /// at 164.
    /// </summary>
    [FieldOffset(136)] internal int m_bShow;
    [FieldOffset(148)] internal CMarvelTaxyID m_LoadID;
    [FieldOffset(156)] internal CMarvelTaxyID m_ClientID;
    [FieldOffset(164)] internal ATL.ai m_strInitialControl;
    [FieldOffset(168)] internal int m_nState;
    [FieldOffset(1628)] internal int m_bInitialised;
    /// <summary>
    /// Button pointers are held as 4-byte ints in this 32-bit layout and must go through nint to
    /// become pointers.
    /// </summary>
    [FieldOffset(1636)] internal int m_pPrimaryButton;
    [FieldOffset(1640)] internal int m_pSecondaryButton;
    [FieldOffset(1656)] internal int m_bPanelNeedsToReSync;
    [FieldOffset(1664)] internal int m_nBankingProviders;
}

[StructLayout(LayoutKind.Explicit, Size = 132)]
internal struct CIntegrationBalloon
{
    /// <summary>
    /// m_hWnd sits at 32 in the balloon, the panel, the warning dialog and the three dialogs below;
    /// only the balloon button keeps it at 504.
    /// </summary>
    [FieldOffset(32)] internal int m_hWnd;
    [FieldOffset(128)] internal int m_pButton;
}

[StructLayout(LayoutKind.Explicit, Size = 680)]
internal struct CIntegrationBalloonButton
{
    [FieldOffset(504)] internal int m_hWnd;
    [FieldOffset(656)] internal int m_pManager;
    [FieldOffset(672)] internal int m_bActive;
    /// <summary>
    /// The enum field takes 4 bytes, 676 to 679, ending the 680-byte struct.
    /// </summary>
    [FieldOffset(676)] internal SynchronisationType m_nSynchronisationType;

    internal enum SynchronisationType
    {
        None = 0,
        Import = 1,
        Synchronise = 2
    }
}

[StructLayout(LayoutKind.Explicit, Size = 156)]
internal struct CIntegrationPanel
{
    [FieldOffset(32)] internal int m_hWnd;
    [FieldOffset(132)] internal int m_bFocus;
    [FieldOffset(144)] internal int m_pManager;
    [FieldOffset(148)] internal int m_bNoMenu;
    [FieldOffset(152)] internal int m_bNoLeftClick;
}

[StructLayout(LayoutKind.Explicit, Size = 172)]
internal struct CIntegrationWarningDlg
{
    [FieldOffset(32)] internal int m_hWnd;
    [FieldOffset(168)] internal int m_bWarning;
}

[StructLayout(LayoutKind.Explicit, Size = 4528)]
internal struct CAccountsDataUpdatesDlg
{
    [FieldOffset(32)] internal int m_hWnd;
}

[StructLayout(LayoutKind.Explicit, Size = 4384)]
internal struct CEntityExclusionDlg
{
    [FieldOffset(32)] internal int m_hWnd;
    [FieldOffset(4380)] internal int m_bExclude;
}

[StructLayout(LayoutKind.Explicit, Size = 4644)]
internal struct CSelectBusinessDlg
{
    [FieldOffset(32)] internal int m_hWnd;
    /// <summary>
    /// The selected item is the struct's last 4 bytes, 4640 + 4 = 4644.
    /// </summary>
    [FieldOffset(4640)] internal int m_nSelectedItem;
}

internal struct CIntegrationEntitlementUpdater
{
}

internal struct CVersionUpdate
{
}
