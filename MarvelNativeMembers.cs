/*
 * Reads and writes fields of native objects at fixed byte offsets, and adds helpers for MFC
 * archive serialization, dialog data exchange, 32-byte aligned allocation and date comparison.
 * Each accessor takes a raw pointer and reads or writes an int at a set offset, so every offset
 * must match the native object's layout exactly. Each SerializeArray overload writes or reads an
 * element count first, then passes the array's data pointer and count to the matching
 * SerializeElements overload, which copies the raw element bytes in bounded chunks. The dialog
 * helpers bind control IDs to member fields at fixed offsets and report a layout code for each
 * control. Pointers are held as 32-bit ints throughout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ATL;
using DSERV;

internal unsafe partial class Module1
{
    // --------------------------------------------------------------------
    // CAccountingPeriodWithUpdates
    // --------------------------------------------------------------------

    internal static CAccountingPeriodWithUpdates.Action GetAction(CAccountingPeriodWithUpdates* p)
    {
        // The action is stored as an int at byte offset 288 of the object, and SetAction writes
        // that same slot, so the two must agree on the offset.
        return (CAccountingPeriodWithUpdates.Action)(*(int*)((byte*)p + 288));
    }

    internal static void SetAction(CAccountingPeriodWithUpdates* p, CAccountingPeriodWithUpdates.Action action)
    {
        *(int*)((byte*)p + 288) = (int)action;
    }

    /// <summary>
    /// Treats the object as a CDataList and reports a record whenever the list is not at end of
    /// file, so an empty list returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasRecord(CAccountingPeriodWithUpdates* p)
    {
        return !DataListIsEOF((CDataList*)p);
    }

    // --------------------------------------------------------------------
    // Standard library helpers
    // --------------------------------------------------------------------

    internal static void aki(std.al* p)
    {
    }

    /// <summary>
    /// Has an empty body, like aki above, so calling it has no effect on p.
    /// </summary>
    internal static void akl(std.am._Bxty* p)
    {
    }

    /// <summary>
    /// Returns 0x7FFFFFFF for any argument without reading p.
    /// </summary>
    internal static uint GetStringMaxSize(std.aj* p)
    {
        return 0x7FFFFFFF;
    }

    // --------------------------------------------------------------------
    // 32-byte aligned allocation helper
    // --------------------------------------------------------------------

    internal static void* AllocateAligned(uint _Bytes)
    {
        // Over-allocates by 35 bytes: up to 31 bytes to reach a 32-byte boundary, plus 4 bytes
        // just before that boundary to store the raw block address, so the block can later be
        // found again from the aligned pointer.
        uint i;
        // If adding 35 wraps around in uint arithmetic, the sum is no larger than _Bytes (for
        // example, _Bytes = 0xFFFFFFF0 gives 0x13), so the request is rejected before anything is
        // allocated.
        if (_Bytes + 35u <= _Bytes)
            ThrowBadAlloc();

        // The address returned by @new is held as a uint, so this path assumes 32-bit pointers.
        i = (uint)@new(_Bytes + 35u);
        if (i != 0u)
        {
            // Rounds i+35 down to a multiple of 32, which always lands between 4 and 35 bytes past
            // i. For example, i = 0x1008 gives 0x102B & ~0x1F = 0x1020, leaving 0x101C..0x101F for
            // the stored address and keeping 0x1020 + _Bytes inside the block, which ends at
            // 0x1008 + _Bytes + 35.
            void* r = (void*)((i + 35u) & 0xFFFFFFE0u);
            *(int*)((byte*)r - 4) = (int)i;
            return r;
        }

        // A zero result from @new reaches _invalid_parameter_noinfo_noreturn; the null return
        // after it runs only if that call comes back.
        _invalid_parameter_noinfo_noreturn();
        return null;
    }

    // --------------------------------------------------------------------
    // CObject helpers
    // --------------------------------------------------------------------

    internal static void akt(CObject* p, CDumpContext* dc)
    {
    }

    /// <summary>
    /// aku, like akt above and SerializeObject and alc below, has an empty body, so its arguments
    /// are ignored.
    /// </summary>
    internal static void aku(CObject* p)
    {
    }

    /// <summary>
    /// Writes and reads nothing, so an archive passed here stays at its current position.
    /// </summary>
    internal static void SerializeObject(CObject* p, CArchive* ar)
    {
    }

    internal static void alc(CObject* p)
    {
    }

    /// <summary>
    /// Releases p through delete; p must come from the matching allocation and must not be used
    /// afterwards.
    /// </summary>
    internal static void DeleteObject(void* p)
    {
        delete(p);
    }

    /// <summary>
    /// Returns the same class descriptor as aqq further down, since both call ObjectGetThisClass.
    /// </summary>
    internal static CRuntimeClass* GetObjectRuntimeClass()
    {
        return ObjectGetThisClass();
    }

    // --------------------------------------------------------------------
    // CAccountsDataUpdatesDlg
    // --------------------------------------------------------------------

    internal static void AccountsDataUpdatesDoDataExchange(CAccountsDataUpdatesDlg* p, CDataExchange* pDX)
    {
        // The base dialog exchange runs first, so its own controls are bound before the two
        // members here.
        ExDialogDoDataExchange((CtrlEx.CExDialog*)p, pDX);
        // Binds control ID 6025 to the control object embedded at offset 4400, and 6024 to the one
        // at 4248. If these offsets don't match the dialog's native layout, the wrong memory gets
        // bound.
        DDX_Control(pDX, 6025, (CWnd*)((byte*)p + 4400));
        DDX_Control(pDX, 6024, (CWnd*)((byte*)p + 4248));
    }

    internal static int AccountsDataUpdatesGetControlLayout(CAccountsDataUpdatesDlg* p, int nControlID)
    {
        // Returns 24 for IDs 1, 2 and 9, 6 for 6024, and 1 for any other ID; the dialog pointer is
        // never read.
        switch (nControlID)
        {
        case 1: case 2: case 9:
            return 24;
        case 6024:
            return 6;
        default:
            return 1;
        }
    }

    internal static AFX_MSGMAP* AccountsDataUpdatesGetMessageMap(CAccountsDataUpdatesDlg* p)
    {
        // Ignores p and returns the class's static message map.
        return GetAccountsDataUpdatesThisMessageMap();
    }

    // --------------------------------------------------------------------
    // CWnd helpers
    // --------------------------------------------------------------------

    internal static void EnableWnd(CWnd* p)
    {
        // Uses the int at offset 32 as the window handle and passes 1 to enable it; DisableWnd
        // passes 0 with the same handle.
        EnableWindow(*(int*)((byte*)p + 32), 1);
    }

    internal static void DisableWnd(CWnd* p)
    {
        EnableWindow(*(int*)((byte*)p + 32), 0);
    }

    // --------------------------------------------------------------------
    // CMarvelTaxyID
    // --------------------------------------------------------------------

    internal static CMarvelTaxyID* ConstructTaxyID(CMarvelTaxyID* p)
    {
        *(int*)p = 6;
        *(int*)((byte*)p + 4) = 0;
        // A default ID has type 6 at offset 0 and number 0 at offset 4. Type 6 matches none of the
        // IsPerson, IsTrust, IsEstate, IsPartnership or IsPractice checks.
        return p;
    }

    /// <summary>
    /// Stores the type at offset 0 and the number at offset 4, the same two ints that every other
    /// CMarvelTaxyID helper reads.
    /// </summary>
    internal static CMarvelTaxyID* ConstructTaxyID(CMarvelTaxyID* p, MarvelClientType nType, int lID)
    {
        *(int*)p = (int)nType;
        *(int*)((byte*)p + 4) = lID;
        return p;
    }

    [SpecialName]
    internal static CMarvelTaxyID* ConstructTaxyID(CMarvelTaxyID* p, CMarvelTaxyID* rhs)
    {
        // A copy from itself is skipped; otherwise the number and then the type are copied, a
        // field-for-field copy of the 8-byte ID.
        if (rhs != p)
        {
            *(int*)((byte*)p + 4) = *(int*)((byte*)rhs + 4);
            *(int*)p = *(int*)rhs;
        }
        return p;
    }

    /// <summary>
    /// Same body as the copying ConstructTaxyID: assigning an ID to itself does nothing, and
    /// returning p allows chained assignment.
    /// </summary>
    internal static CMarvelTaxyID* AssignTaxyID(CMarvelTaxyID* p, CMarvelTaxyID* rhs)
    {
        if (rhs != p)
        {
            *(int*)((byte*)p + 4) = *(int*)((byte*)rhs + 4);
            *(int*)p = *(int*)rhs;
        }
        return p;
    }

    internal static int TaxyIDEquals(CMarvelTaxyID* p, CMarvelTaxyID* rhs)
    {
        // Two IDs are equal only when both number and type match, so (type 0, number 7) and (type
        // 4, number 7) compare unequal. The result is 1 or 0 rather than a bool.
        return *(int*)((byte*)p + 4) == *(int*)((byte*)rhs + 4) &&
               *(int*)p == *(int*)rhs ? 1 : 0;
    }

    internal static int TaxyIDNotEquals(CMarvelTaxyID* p, CMarvelTaxyID* rhs)
    {
        // The exact negation of TaxyIDEquals: returns 1 when either field differs.
        return *(int*)((byte*)p + 4) != *(int*)((byte*)rhs + 4) ||
               *(int*)p != *(int*)rhs ? 1 : 0;
    }

    /// <summary>
    /// These getters and setters read and write the same two ints directly, with no check on the
    /// type value.
    /// </summary>
    internal static MarvelClientType GetTaxyIDType(CMarvelTaxyID* p)
    {
        return (MarvelClientType)(*(int*)p);
    }

    internal static void SetTaxyIDType(CMarvelTaxyID* p, MarvelClientType nType)
    {
        *(int*)p = (int)nType;
    }

    internal static int GetTaxyIDNumber(CMarvelTaxyID* p)
    {
        return *(int*)((byte*)p + 4);
    }

    internal static void SetTaxyIDNumber(CMarvelTaxyID* p, int lID)
    {
        *(int*)((byte*)p + 4) = lID;
    }

    /// <summary>
    /// Returns 1 only for type 0. The checks below return 1 for types 4, 5, 1 and 2 respectively,
    /// and 0 otherwise.
    /// </summary>
    internal static int IsPerson(CMarvelTaxyID* p)
    {
        return (int)(*(int*)p == 0 ? 1 : 0);
    }

    internal static int IsPartnership(CMarvelTaxyID* p)
    {
        return *(int*)p == 4 ? 1 : 0;
    }

    internal static int IsPractice(CMarvelTaxyID* p)
    {
        return *(int*)p == 5 ? 1 : 0;
    }

    internal static int IsTrust(CMarvelTaxyID* p)
    {
        return *(int*)p == 1 ? 1 : 0;
    }

    internal static int IsEstate(CMarvelTaxyID* p)
    {
        return *(int*)p == 2 ? 1 : 0;
    }

    // --------------------------------------------------------------------
    // DSERV list iterator + serialization
    // --------------------------------------------------------------------

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ane(CDataListItr* p)
    {
        // The byte at offset 4 is a first-call flag. While it is non-zero, the call clears it and
        // moves to the first item; every later call instead passes -1 to DataListMove. The list
        // pointer is the int at offset 0.
        if (*(byte*)((byte*)p + 4) != 0)
        {
            *(sbyte*)((byte*)p + 4) = 0;
            // The result of the move is returned unchanged.
            return DataListMoveFirst((CDataList*)*(int*)p);
        }
        return DataListMove((CDataList*)*(int*)p, -1);
    }

    // Archive serialization of an array: element count, then the elements
    // (data pointer at offset 4, count at offset 8).
    internal static void SerializeArray(dr* p, CArchive* A_0)
    {
        // Bit 0 of the int at offset 24 is the archive's loading flag (MFC's CArchive::load is 1).
        // When the bit is clear the archive is storing, so the current count at offset 8 is
        // written.
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            // When loading, the stored count is read and the array is resized to it before any
            // elements are read. The data pointer at offset 4 is therefore fetched only after
            // SetSize, when it points at room for that many elements.
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // The same call serves both directions, because SerializeElements checks the archive flag
        // again to choose between writing and reading.
        SerializeElements(A_0, (MarvelSpouse*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    /// <summary>
    /// Same count-then-elements sequence as the overload above, here for TaxYearSpouse elements.
    /// </summary>
    internal static void SerializeArray(ds* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // The offset-4 data pointer and offset-8 count are read only after any resize above.
        SerializeElements(A_0, (TaxYearSpouse*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(du* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelTrustEntity records; the count and pointer layout match the
        // other overloads.
        SerializeElements(A_0, (MarvelTrustEntity*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(dv* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelEstateEntity records.
        SerializeElements(A_0, (MarvelEstateEntity*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(dw* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as ClientsPartnerships records.
        SerializeElements(A_0, (ClientsPartnerships*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(dx* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelSoleTrade records.
        SerializeElements(A_0, (MarvelSoleTrade*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(dy* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelEntitlement records.
        SerializeElements(A_0, (MarvelEntitlement*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(dz* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelSettlorEntity records.
        SerializeElements(A_0, (MarvelSettlorEntity*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(ea* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelTrusteeEntity records.
        SerializeElements(A_0, (MarvelTrusteeEntity*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    internal static void SerializeArray(eb* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((byte*)p + 8)));
        }
        else
        {
            uint i = ArchiveReadCount(A_0);
            SetSize(p, (int)i, -1);
        }
        // Elements are passed as MarvelPersonEntity records.
        SerializeElements(A_0, (MarvelPersonEntity*)*(int*)((byte*)p + 4), *(int*)((byte*)p + 8));
    }

    // Element array serialization: handles 216-byte and other element types
    internal static void SerializeElements(CArchive* ar, MarvelSpouse* pElements, int nCount)
    {
        // A non-zero count with a null buffer throws. A zero count is accepted even with null and
        // moves no bytes.
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        // Same loading-bit test as in SerializeArray: a clear bit means write.
        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            // Write
            uint uCount = (uint)nCount;
            MarvelSpouse* pElem = pElements;
            while (uCount > 0)
            {
                // Each chunk holds at most 9942053 elements, so chunk * 216 stays within the
                // signed 32-bit range: 9942053 * 216 = 2,147,483,448, just under 2,147,483,647.
                // For 20,000,000 elements this makes three writes, of 9942053, 9942053 and 115894
                // elements.
                uint chunk = Math.Min(9942053u, uCount);
                uint byteCount = chunk * 216u;
                // The archive receives the elements' in-memory bytes, so changing an element's
                // size changes the file format.
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                // Advances by bytes through a byte* cast, so the pointer lands on the first
                // element not yet written.
                pElem = (MarvelSpouse*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            // Read
            uint uCount = (uint)nCount;
            MarvelSpouse* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(9942053u, uCount);
                uint byteCount = chunk * 216u;
                // A read that returns fewer bytes than requested throws
                // AfxThrowArchiveException(3, 0); elements read before that point stay in the
                // buffer.
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelSpouse*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, TaxYearSpouse* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            TaxYearSpouse* pElem = pElements;
            while (uCount > 0)
            {
                // 178956970 * 12 = 2,147,483,640, the largest multiple of 12 within the signed
                // 32-bit range, so each chunk's byte count stays positive as an int.
                uint chunk = Math.Min(178956970u, uCount);
                uint byteCount = chunk * 12u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (TaxYearSpouse*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            TaxYearSpouse* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(178956970u, uCount);
                uint byteCount = chunk * 12u;
                // A short read fails the same way as in the MarvelSpouse overload.
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (TaxYearSpouse*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelTrustEntity* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelTrustEntity* pElem = pElements;
            while (uCount > 0)
            {
                // 6391320 * 336 = 2,147,483,520, keeping each 336-byte-element chunk under
                // 2,147,483,647 bytes.
                uint chunk = Math.Min(6391320u, uCount);
                uint byteCount = chunk * 336u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelTrustEntity*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelTrustEntity* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(6391320u, uCount);
                uint byteCount = chunk * 336u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelTrustEntity*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelEstateEntity* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelEstateEntity* pElem = pElements;
            while (uCount > 0)
            {
                // 6972349 * 308 = 2,147,483,492, keeping each 308-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(6972349u, uCount);
                uint byteCount = chunk * 308u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelEstateEntity*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelEstateEntity* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(6972349u, uCount);
                uint byteCount = chunk * 308u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelEstateEntity*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, ClientsPartnerships* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            ClientsPartnerships* pElem = pElements;
            while (uCount > 0)
            {
                // 14510024 * 148 = 2,147,483,552, keeping each 148-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(14510024u, uCount);
                uint byteCount = chunk * 148u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (ClientsPartnerships*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            ClientsPartnerships* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(14510024u, uCount);
                uint byteCount = chunk * 148u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (ClientsPartnerships*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelSoleTrade* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelSoleTrade* pElem = pElements;
            while (uCount > 0)
            {
                // 41297762 * 52 = 2,147,483,624, keeping each 52-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(41297762u, uCount);
                uint byteCount = chunk * 52u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelSoleTrade*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelSoleTrade* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(41297762u, uCount);
                uint byteCount = chunk * 52u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelSoleTrade*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelEntitlement* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelEntitlement* pElem = pElements;
            while (uCount > 0)
            {
                // 107374182 * 20 = 2,147,483,640, keeping each 20-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(107374182u, uCount);
                uint byteCount = chunk * 20u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelEntitlement*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelEntitlement* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(107374182u, uCount);
                uint byteCount = chunk * 20u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelEntitlement*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelSettlorEntity* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelSettlorEntity* pElem = pElements;
            while (uCount > 0)
            {
                // 22369621 * 96 = 2,147,483,616, keeping each 96-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(22369621u, uCount);
                uint byteCount = chunk * 96u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelSettlorEntity*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelSettlorEntity* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(22369621u, uCount);
                uint byteCount = chunk * 96u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelSettlorEntity*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelTrusteeEntity* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelTrusteeEntity* pElem = pElements;
            while (uCount > 0)
            {
                // 16777215 * 128 = 2,147,483,520, keeping each 128-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(16777215u, uCount);
                uint byteCount = chunk * 128u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelTrusteeEntity*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelTrusteeEntity* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(16777215u, uCount);
                uint byteCount = chunk * 128u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelTrusteeEntity*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, MarvelPersonEntity* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            MarvelPersonEntity* pElem = pElements;
            while (uCount > 0)
            {
                // 5651272 * 380 = 2,147,483,360, keeping each 380-byte-element chunk within the
                // signed 32-bit range.
                uint chunk = Math.Min(5651272u, uCount);
                uint byteCount = chunk * 380u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (MarvelPersonEntity*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            MarvelPersonEntity* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(5651272u, uCount);
                uint byteCount = chunk * 380u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (MarvelPersonEntity*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, short* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            short* pElem = pElements;
            while (uCount > 0)
            {
                // 1073741823 * 2 = 2,147,483,646, so even a single-chunk write of shorts stays
                // within the signed 32-bit range.
                uint chunk = Math.Min(1073741823u, uCount);
                uint byteCount = chunk * 2u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (short*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            short* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(1073741823u, uCount);
                uint byteCount = chunk * 2u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (short*)((byte*)pElem + byteCount);
            }
        }
    }

    internal static void SerializeElements(CArchive* ar, int* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            uint uCount = (uint)nCount;
            int* pElem = pElements;
            while (uCount > 0)
            {
                // 536870911 * 4 = 2,147,483,644, keeping each chunk of ints within the signed
                // 32-bit range.
                uint chunk = Math.Min(536870911u, uCount);
                uint byteCount = chunk * 4u;
                ArchiveWrite(ar, (void*)pElem, byteCount);
                uCount -= chunk;
                pElem = (int*)((byte*)pElem + byteCount);
            }
        }
        else
        {
            uint uCount = (uint)nCount;
            int* pElem = pElements;
            while (uCount > 0)
            {
                uint chunk = Math.Min(536870911u, uCount);
                uint byteCount = chunk * 4u;
                if (ArchiveRead(ar, (void*)pElem, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }
                uCount -= chunk;
                pElem = (int*)((byte*)pElem + byteCount);
            }
        }
    }

    // --------------------------------------------------------------------
    // COleDateTime comparison
    // --------------------------------------------------------------------

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aqm(COleDateTime* p, COleDateTime* date)
    {
        // The status int sits at offset 8, after the 8-byte double, and two dates with different
        // statuses always compare unequal.
        int uState = *(int*)((byte*)p + 8);
        if (uState != *(int*)((byte*)date + 8))
            return false;

        // When both dates share a non-zero status, only status 2 compares equal. In MFC, 0 is
        // valid, 1 invalid and 2 null, so two null dates are equal and two invalid ones are not.
        if (uState != 0)
        {
            return uState == 2;
        }

        double dateTime = *(double*)p;
        double dateTimeToCompare = *(double*)date;
        // Valid dates are equal when their doubles differ by less than 5.787037037037037E-6.
        // COleDateTime counts days, so that is half a second (5.787037037037037E-6 * 86400 = 0.5).
        // A difference of exactly that amount is unequal, because both comparisons are strict.
        if ((double)(dateTime + 5.787037037037037E-6) > dateTimeToCompare &&
            (double)(dateTime - 5.787037037037037E-6) < dateTimeToCompare)
        {
            return true;
        }
        return false;
    }

    // --------------------------------------------------------------------
    // Module state helpers
    // --------------------------------------------------------------------

    internal static CWinApp* AfxGetApp()
    {
        // The application pointer is the int at offset 4 of the current module state.
        return (CWinApp*)*(int*)((byte*)AfxGetModuleState() + 4);
    }

    internal static void RestoreResourceHandle(CResourceHandleTrack* p)
    {
        // Writes the int at offset 4 into offset 12 of the module state only when it differs from
        // the int at offset 0; equal values leave the module state untouched.
        HINSTANCE__* a = (HINSTANCE__*)*(int*)((byte*)p + 4);
        if ((int)a != *(int*)p)
            *(int*)((byte*)AfxGetModuleState() + 12) = (int)a;
    }

    /// <summary>
    /// Same result as GetObjectRuntimeClass above.
    /// </summary>
    internal static CRuntimeClass* aqq()
    {
        return ObjectGetThisClass();
    }

    /// <summary>
    /// Returns the int at offset 4380, the slot EntityExclusionDoDataExchange binds to check box
    /// 6023. It reflects the box only after a data exchange has copied the control's state into it.
    /// </summary>
    internal static int EntityExclusionIsExcluded(CEntityExclusionDlg* p)
    {
        return *(int*)((byte*)p + 4380);
    }

    // --------------------------------------------------------------------
    // CEntityExclusionDlg
    // --------------------------------------------------------------------

    internal static void EntityExclusionDoDataExchange(CEntityExclusionDlg* p, CDataExchange* pDX)
    {
        ExDialogDoDataExchange((CtrlEx.CExDialog*)p, pDX);
        DDX_Control(pDX, 6022, (CWnd*)((byte*)p + 4248));
        // Binds check box 6023 through the mixin embedded at offset 4200. The int at 4380 receives
        // the box's state when the dialog saves its data, and sets the box when data is loaded
        // into the dialog.
        DialogMixinDDXCheck((CtrlEx.CDialogMixin*)((byte*)p + 4200), pDX, 6023, (int*)((byte*)p + 4380));
    }

    internal static AFX_MSGMAP* EntityExclusionGetMessageMap(CEntityExclusionDlg* p)
    {
        return GetEntityExclusionThisMessageMap();
    }

    internal static int EntityExclusionGetControlLayout(CEntityExclusionDlg* p, int nControlID)
    {
        // Returns 6 for ID 6022, 24 for 1 and 16 for 6023; 6021 is listed but returns 1, the same
        // as any unlisted ID.
        switch (nControlID)
        {
        case 6022:
            return 6;
        case 1:
            return 24;
        case 6021:
            return 1;
        case 6023:
            return 16;
        default:
            return 1;
        }
    }

    /// <summary>
    /// Empty body, so no controls are bound and pDX is ignored.
    /// </summary>
    internal static void WndDoDataExchange(CWnd* p, CDataExchange* pDX)
    {
    }

    // --------------------------------------------------------------------
    // CIntegrationBalloonButton
    // --------------------------------------------------------------------

    internal static void ButtonSetManager(CIntegrationBalloonButton* p, CIntegrationManager* pManager)
    {
        *(int*)((byte*)p + 656) = (int)pManager;
    }

    /// <summary>
    /// The manager pointer from ButtonSetManager is stored as an int at offset 656, and the
    /// synchronisation type at 676; the getter below reads that same 676 slot.
    /// </summary>
    internal static void ButtonSetSynchronisationType(CIntegrationBalloonButton* p, CIntegrationBalloonButton.SynchronisationType nSynchronisationType)
    {
        *(int*)((byte*)p + 676) = (int)nSynchronisationType;
    }

    internal static CIntegrationBalloonButton.SynchronisationType ButtonGetSynchronisationType(CIntegrationBalloonButton* p)
    {
        return (CIntegrationBalloonButton.SynchronisationType)(*(int*)((byte*)p + 676));
    }

    // --------------------------------------------------------------------
    // CIntegrationManager accessors
    // --------------------------------------------------------------------

    internal static CMarvelTaxyID* GetClientID(CIntegrationManager* p, CMarvelTaxyID* t)
    {
        // Copies the client ID held inline at offset 156 into the caller's t and returns t, so the
        // caller gets its own copy. Passing the field's own address skips the copy.
        CMarvelTaxyID* aRBT = (CMarvelTaxyID*)((byte*)p + 156);
        if (aRBT != t)
        {
            *(int*)((byte*)t + 4) = *(int*)((byte*)aRBT + 4);
            *(int*)t = *(int*)aRBT;
        }
        return t;
    }

    /// <summary>
    /// These accessors return pointers into the manager at offsets 228, 608, 944 and 1252, not
    /// copies. They stay valid only as long as p does, and writes through them change the manager.
    /// </summary>
    internal static MarvelPersonEntity* GetPersonEntity(CIntegrationManager* p)
    {
        return (MarvelPersonEntity*)((byte*)p + 228);
    }

    internal static MarvelTrustEntity* GetTrustEntity(CIntegrationManager* p)
    {
        return (MarvelTrustEntity*)((byte*)p + 608);
    }

    internal static MarvelEstateEntity* GetEstateEntity(CIntegrationManager* p)
    {
        return (MarvelEstateEntity*)((byte*)p + 944);
    }

    internal static MarvelPartnershipEntity* GetPartnershipEntity(CIntegrationManager* p)
    {
        return (MarvelPartnershipEntity*)((byte*)p + 1252);
    }
}
