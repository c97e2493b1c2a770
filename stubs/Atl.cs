// Stand-in for ATL/MFC string and date types (CStringT, CSimpleStringT, COleDateTime) as the
// 32-bit module laid them out: a CString is a 4-byte slot holding an arena pointer to ANSI text.
global using af = ATL.ai;
global using av = ATL.CSimpleString;
using System.Runtime.InteropServices;

namespace ATL
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct ai
    {
        [FieldOffset(0)] internal int m_pszData;
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct CSimpleString
    {
        [FieldOffset(0)] internal int m_pszData;
    }

    [StructLayout(LayoutKind.Explicit, Size = 12)]
    internal struct COleDateTime
    {
        [FieldOffset(0)] internal double m_dt;
        [FieldOffset(8)] internal int m_status;
    }

    internal struct IAtlStringMgr
    {
    }

    internal struct CAtlComModule
    {
    }
}
