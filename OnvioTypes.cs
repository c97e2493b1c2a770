/*
 * Declares the 32-bit layouts of the Onvio import items, the CArrays that list them and the gcroot
 * slots that hold managed objects. The arrays keep item pointers, not items, so each element is a
 * 4-byte address. Each holder is a single 4-byte slot holding a GCHandle value.
 */
using System.Runtime.InteropServices;

// Native item types of the Onvio accounts import and the MTD bridge (32-bit layouts).
internal struct COnvioAccountsImport
{
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    internal struct COnvioAccountsIncomeItem
    {
        /// <summary>
        /// Only the leading int of the 72-byte item is named.
        /// </summary>
        [FieldOffset(0)] internal int m_nType;
    }
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
internal struct COnvioAccountsImportPeriodItem
{
    /// <summary>
    /// Two 12-byte CDates fill the 24 bytes exactly, start first and end second.
    /// </summary>
    [FieldOffset(0)] internal CtrlEx.CDate m_dtStart;
    [FieldOffset(12)] internal CtrlEx.CDate m_dtEnd;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
internal struct COnvioARNItem
{
    /// <summary>
    /// The ARN string takes the first 4 of 16 bytes; the other 12 are unnamed.
    /// </summary>
    [FieldOffset(0)] internal ATL.ai m_strARN;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct COnvioMTDCallbackIntr
{
    /// <summary>
    /// The 4-byte size holds nothing but the vtable pointer, so the type carries no data fields.
    /// </summary>
    [FieldOffset(0)] internal int vfptr;
}

// CArrays of item pointers: { vfptr, m_pData, m_nSize, m_nMaxSize, m_nGrowBy }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct IncomeItemArray
{
    /// <summary>
    /// Element i is the item pointer at m_pData + 4 * i, and m_nSize counts pointers; with m_nSize
    /// 3 the last pointer is read at m_pData + 8.
    /// </summary>
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct PeriodItemArray
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct ArnItemArray
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

// gcroot<T> holders: a 4-byte GCHandle slot
[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct PropertyHandlerRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct PropertyListCallbackRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct SoleTradeHandlerRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct SoleTradeRequestRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct SoleTradeReferenceCodeRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct ImportProcessorRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct AccountingPeriodsHandlerRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct AccountsCallbackRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct MtdProcessorRoot
{
    [FieldOffset(0)] internal int handle;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
internal struct MessageRoot
{
    [FieldOffset(0)] internal int handle;
}
