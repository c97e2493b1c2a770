// Stand-in for the maker's native libraries CtrlEx (dates, amounts, dialog bases), DSERV (data
// lists), TPro (the tax database records), BCGSoft's dialog base, and the STL and boost template
// instantiations the module used, laid out as the 32-bit module reads them.
using System.Runtime.InteropServices;

namespace CtrlEx
{
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    internal struct CDate
    {
        [FieldOffset(0)] internal double m_dt;
        [FieldOffset(8)] internal int m_status;
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct CAmt
    {
        [FieldOffset(0)] internal double m_value;
    }

    internal enum StringTrimming
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }

    internal struct CExDialog
    {
    }

    internal struct CDialogMixin
    {
    }
}

namespace DSERV
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct CDataList
    {
        [FieldOffset(0)] internal int m_nCount;
        [FieldOffset(4)] internal int m_nCursor;
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct CDataListItr
    {
        [FieldOffset(0)] internal int m_pList;
        [FieldOffset(4)] internal byte m_bFirst;
    }
}

namespace TPro
{
    internal struct CClient
    {
    }

    internal struct CBTaxExpenseDescription
    {
    }

    internal struct CAccPeriodExpenditureRef
    {
    }

    internal struct CPartnership
    {
    }

    internal struct CTrustee
    {
    }

    internal struct CSettlor
    {
    }

    internal struct CPracticeAddress
    {
    }

    internal struct CIntegrationEntitlement
    {
    }
}

internal struct CBCGPDialog
{
}

namespace std
{
    // basic_string<char>: 16-byte buffer or pointer at 0, size at 16, capacity at 20
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct aj
    {
        /// <summary>
        /// Only the pointer member of MSVC's 16-byte union is declared; while _Myres is below 16
        /// the text sits inline from offset 0, so this field then holds characters, not an address.
        /// </summary>
        [FieldOffset(0)] internal int _Ptr;
        [FieldOffset(16)] internal int _Mysize;
        [FieldOffset(20)] internal int _Myres;
    }

    internal struct al
    {
    }

    internal struct am
    {
        internal struct _Bxty
        {
        }
    }

    // vector<CAccountingPeriodWithUpdates>: first, last, end
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    internal struct ci
    {
        [FieldOffset(0)] internal int _Myfirst;
        [FieldOffset(4)] internal int _Mylast;
        [FieldOffset(8)] internal int _Myend;
    }

    internal struct fd
    {
    }

    // vector<MarvelEntitlement*>: first, last, end
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    internal unsafe struct gb
    {
        [FieldOffset(0)] internal int first;
        [FieldOffset(4)] internal int last;
        [FieldOffset(8)] internal int end;

        internal int* _Myfirst => (int*)(nint)first;
        internal int* _Mylast => (int*)(nint)last;
        internal int* _Myend => (int*)(nint)end;
    }

    internal struct gh
    {
    }

    // _Tree_node: left, parent, right, _Color, _Isnil, value
    [StructLayout(LayoutKind.Explicit, Size = 28)]
    internal unsafe struct gj
    {
        [FieldOffset(0)] internal int _Left;
        [FieldOffset(4)] internal int _Parent;
        [FieldOffset(8)] internal int _Right;
        /// <summary>
        /// MSVC writes 0 here for red and 1 for black, and a nonzero _Isnil marks the head
        /// sentinel; the stored value after these flags is not declared.
        /// </summary>
        [FieldOffset(12)] internal sbyte _Color;
        [FieldOffset(13)] internal sbyte _Isnil;

        internal gj* left { get => (gj*)(nint)_Left; set => _Left = (int)(nint)value; }
        internal gj* parent { get => (gj*)(nint)_Parent; set => _Parent = (int)(nint)value; }
        internal gj* right { get => (gj*)(nint)_Right; set => _Right = (int)(nint)value; }
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct gk
    {
        [FieldOffset(0)] internal int _Myhead;
        [FieldOffset(4)] internal int _Mysize;
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal unsafe struct gl
    {
        [FieldOffset(0)] internal int _Node;

        internal gj* _Ptr { get => (gj*)(nint)_Node; set => _Node = (int)(nint)value; }
    }

    internal struct gm
    {
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct gq
    {
        [FieldOffset(4)] internal int _Node;
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal unsafe struct gr
    {
        [FieldOffset(4)] internal int _Node;

        internal void* _Ptr => (void*)(nint)_Node;
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct gs
    {
        [FieldOffset(4)] internal int _Node;
    }
}

namespace boost
{
    // shared_ptr: the object at 0, its shared count at 4
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct shared_ptr
    {
        [FieldOffset(0)] internal int px;
        /// <summary>
        /// In boost, pn is a shared_count, one pointer to the control block holding the use and
        /// weak counts, not a count itself.
        /// </summary>
        [FieldOffset(4)] internal int pn;
    }
}
