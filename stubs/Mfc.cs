// Stand-in for MFC, the Win32 calls the module makes and the host's windows: types laid out as
// the 32-bit module reads them, window calls kept in a table of stand-in windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public struct HWND__
{
}

internal struct HBITMAP__
{
}

internal struct HINSTANCE__
{
}

internal struct HMENU__
{
}

[StructLayout(LayoutKind.Explicit, Size = 32)]
internal struct CArchive
{
    [FieldOffset(24)] internal int m_nMode;
}

internal struct CObject
{
}

internal struct CDumpContext
{
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct CStringArray
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
internal struct CRuntimeClass
{
    [FieldOffset(0)] internal int m_lpszClassName;
    [FieldOffset(4)] internal int m_nObjectSize;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct AFX_MSGMAP
{
    [FieldOffset(0)] internal int pfnGetBaseMap;
    [FieldOffset(4)] internal int lpEntries;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
internal struct CWnd
{
    [FieldOffset(32)] internal int m_hWnd;
}

internal struct CDialog
{
}

internal struct CDataExchange
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct CPoint
{
    internal int x;
    internal int y;
}

internal struct CDC
{
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct CGdiObject
{
    [FieldOffset(4)] internal int m_hObject;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct CBitmap
{
    [FieldOffset(4)] internal int m_hObject;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct CMenu
{
    [FieldOffset(4)] internal int m_hMenu;
}

internal struct CWinApp
{
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct CResourceHandleTrack
{
    [FieldOffset(0)] internal int m_hOld;
    [FieldOffset(4)] internal int m_hNew;
}

internal struct tagCREATESTRUCTA
{
}

internal class CInvalidArgException : Exception
{
    public CInvalidArgException() : base("Invalid argument.")
    {
    }
}

internal class CArchiveException : Exception
{
    /// <summary>
    /// Only the cause code is kept, while MFC's CArchiveException also records the archive's file
    /// name in m_strFileName.
    /// </summary>
    public CArchiveException(int cause) : base("Archive exception " + cause + ".")
    {
        Cause = cause;
    }

    public int Cause { get; }
}

internal class CMemoryException : Exception
{
    public CMemoryException() : base("Out of memory.")
    {
    }
}
