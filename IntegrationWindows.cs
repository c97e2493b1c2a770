/*
 * Native helpers that reach the integration manager, balloon, button, panel and warning dialog
 * through fixed byte offsets into their memory, alongside window-message handlers, status lookups
 * and container and archive routines. A click on the balloon or its button activates the button,
 * and the panel repaints itself whenever it gains or loses focus. Status codes map to a string ID
 * and a bitmap through matching case groups. Growable string arrays, a vector of 292-byte
 * accounting period records and chunked bool and int serialization share SetSize, AssignString and
 * CheckedMemmove. The enabled checks pass a global switch, a host setting and the configuration
 * service in that order.
 */
using System;
using Garrirel.Integration.Core;
using Garrirel.Integration.Providers.Marvel.BalloonManager;
using Garrirel.Integration.Providers.Marvel.POMLib;
using Garrirel.Integration.Providers.Marvel.UI;

internal partial class Module1
{
    internal static unsafe MarvelPracticeEntity* GetPracticeEntity(CIntegrationManager* p) => (MarvelPracticeEntity*)((nint)p + 1484);
    /// <summary>
    /// Folds any nonzero value at offset 1628 to 1, so callers can compare the result with 1 and
    /// not just test it for truthiness.
    /// </summary>
    internal static unsafe int IsInitialised(CIntegrationManager* p) => 
        *(int*)((nint)p + 1628) != 0 ? 1 : 0;
    internal static unsafe int GetState(CIntegrationManager* p) => *(int*)((nint)p + 168);
    /// <summary>
    /// The load ID is two ints at offset 148. Both are copied unless the source and the target are
    /// the same address, so self-assignment is a no-op.
    /// </summary>
    internal static unsafe void SetLoadID(CIntegrationManager* p, CMarvelTaxyID* loadID)
    {
        CMarvelTaxyID* currentId = (CMarvelTaxyID*)((nint)p + 148);
        if ((nint)loadID != (nint)currentId)
        {
            *(int*)((nint)currentId + 4) = *(int*)((nint)loadID + 4);
            *(int*)currentId = *(int*)loadID;
        }
    }
    /// <summary>
    /// Copies the stored 8-byte load ID into the caller's buffer and returns that same buffer so
    /// the call can be used inline.
    /// </summary>
    internal static unsafe CMarvelTaxyID* GetLoadID(CIntegrationManager* p, CMarvelTaxyID* result)
    {
        CMarvelTaxyID* currentId = (CMarvelTaxyID*)((nint)p + 148);
        if ((nint)currentId != (nint)result)
        {
            *(int*)((nint)result + 4) = *(int*)((nint)currentId + 4);
            *(int*)result = *(int*)currentId;
        }
        return result;
    }
    internal static unsafe void SetPanelNeedsToReSync(CIntegrationManager* p, int bPanelNeedsToReSync) => *(int*)((nint)p + 1656) = bPanelNeedsToReSync;
    internal static unsafe int GetPanelNeedsToReSync(CIntegrationManager* p) => *(int*)((nint)p + 1656);
    /// <summary>
    /// Stores the button pointer as a 32-bit int at offset 128. BalloonOnLButtonDown reads the same
    /// slot back.
    /// </summary>
    internal static unsafe void SetBalloonButton(CIntegrationBalloon* p, CWnd* pWnd) => *(int*)((nint)p + 128) = (int)(nint)pWnd;
    /// <summary>
    /// Returning 1 (HTCLIENT) makes the whole balloon count as client area, so mouse clicks reach
    /// BalloonOnLButtonDown.
    /// </summary>
    internal static unsafe int BalloonOnNcHitTest(CIntegrationBalloon* p, CPoint point) => 1;
    internal static unsafe AFX_MSGMAP* GetBalloonMessageMap(CIntegrationBalloon* p) => GetBalloonThisMessageMap();
    internal static unsafe void BalloonOnLButtonDown(CIntegrationBalloon* p, uint nFlags, CPoint point)
    {
        // A click does nothing until SetBalloonButton has stored a nonzero pointer.
        CIntegrationBalloonButton* button = (CIntegrationBalloonButton*)(nint)(*(int*)((nint)p + 128));
        if (button != null)
        {
            ActivateButton(button, 1);
        }
    }
    internal static unsafe AFX_MSGMAP* GetBalloonButtonMessageMap(CIntegrationBalloonButton* p) => GetBalloonButtonThisMessageMap();
    /// <summary>
    /// If default creation returns -1, the failure is passed on so the window is not created.
    /// Otherwise the button is shown at once and creation goes ahead with 0.
    /// </summary>
    internal static unsafe int ButtonOnCreate(CIntegrationBalloonButton* p, tagCREATESTRUCTA* lpCreateStruct)
    {
        if (WndDefault((CWnd*)p) == -1)
        {
            return -1;
        }
        WndShowWindow((CWnd*)p, 1);
        return 0;
    }
    internal static unsafe int ButtonOnNcHitTest(CIntegrationBalloonButton* p, CPoint point) => 1;
    internal static unsafe void ButtonOnLButtonDown(CIntegrationBalloonButton* p, uint nFlags, CPoint point) => ActivateButton(p, 1);
    /// <summary>
    /// The flag at offset 672 is written before the redraw, so the repaint already shows the new
    /// state.
    /// </summary>
    internal static unsafe void ButtonSetActive(CIntegrationBalloonButton* p, int bActive)
    {
        *(int*)((nint)p + 672) = bActive;
        RedrawButtonWindow(p);
    }
    internal static unsafe void ButtonRedraw(CIntegrationBalloonButton* p) => RedrawButtonWindow(p);
    internal static unsafe int ButtonIsWindow(CIntegrationBalloonButton* p) => IsWindow(*(int*)((nint)p + 504));
    /// <summary>
    /// The ID is truncated to 16 bits as a resource ordinal, and resource type 2 (RT_BITMAP) picks
    /// the module that holds it. The loaded handle is then attached to the bitmap object.
    /// </summary>
    internal static unsafe int LoadBitmap(CBitmap* p, uint nIDResource)
    {
        ushort resourceId = (ushort)nIDResource;
        return GdiObjectAttach((CGdiObject*)p, (void*)LoadBitmapW(AfxFindResourceHandle(resourceId, 2), resourceId));
    }
    internal static unsafe void OnActivate(CWnd* p, uint nState, CWnd* pWndOther, int bMinimized) => WndDefault(p);
    /// <summary>
    /// Both launch paths read the client type at offset 156 and the client ID at offset 160. This
    /// one passes no parent window and no initial control.
    /// </summary>
    internal static unsafe int Launch(CIntegrationManager* p)
    {
        int clientId = *(int*)((nint)p + 160);
        MarvelClientType clientType = (MarvelClientType)(*(int*)((nint)p + 156));
        return LaunchIntegration(p, clientType, clientId, null, null);
    }
    internal static unsafe int LaunchWithParent(CIntegrationManager* p, HWND__* hWndParent, sbyte* pcszInitialControl)
    {
        // The result of this emptiness test is not used.
        AnsiStringIsEmpty((ATL.CSimpleString*)((nint)p + 164));
        int clientId = *(int*)((nint)p + 160);
        MarvelClientType clientType = (MarvelClientType)(*(int*)((nint)p + 156));
        return LaunchIntegration(p, clientType, clientId, hWndParent, pcszInitialControl);
    }
    /// <summary>
    /// Copies field by field: an int at 0, strings at 4 and 8, an int at 12, strings at 16 and 20,
    /// then bank details at 24 (seven strings, ending at 52) and contacts at 52. Strings go through
    /// AssignString, not a raw copy.
    /// </summary>
    internal static unsafe MarvelPracticeEntity* CopyPracticeEntity(MarvelPracticeEntity* p, MarvelPracticeEntity* other)
    {
        *(int*)p = *(int*)other;
        AssignString((ATL.ai*)((nint)p + 4), (ATL.ai*)((nint)other + 4));
        AssignString((ATL.ai*)((nint)p + 8), (ATL.ai*)((nint)other + 8));
        *(int*)((nint)p + 12) = *(int*)((nint)other + 12);
        AssignString((ATL.ai*)((nint)p + 16), (ATL.ai*)((nint)other + 16));
        AssignString((ATL.ai*)((nint)p + 20), (ATL.ai*)((nint)other + 20));
        CopyBankDetails((BankDetails*)((nint)p + 24), (BankDetails*)((nint)other + 24));
        CopyPracticeContacts((PracticeContacts*)((nint)p + 52), (PracticeContacts*)((nint)other + 52));
        return p;
    }
    internal static unsafe BankDetails* CopyBankDetails(BankDetails* p, BankDetails* other)
    {
        AssignString((ATL.ai*)p, (ATL.ai*)other);
        AssignString((ATL.ai*)((nint)p + 4), (ATL.ai*)((nint)other + 4));
        AssignString((ATL.ai*)((nint)p + 8), (ATL.ai*)((nint)other + 8));
        AssignString((ATL.ai*)((nint)p + 12), (ATL.ai*)((nint)other + 12));
        AssignString((ATL.ai*)((nint)p + 16), (ATL.ai*)((nint)other + 16));
        AssignString((ATL.ai*)((nint)p + 20), (ATL.ai*)((nint)other + 20));
        AssignString((ATL.ai*)((nint)p + 24), (ATL.ai*)((nint)other + 24));
        return p;
    }
    internal static unsafe PracticeContacts* CopyPracticeContacts(PracticeContacts* p, PracticeContacts* other)
    {
        AssignString((ATL.ai*)p, (ATL.ai*)other);
        AssignString((ATL.ai*)((nint)p + 4), (ATL.ai*)((nint)other + 4));
        AssignString((ATL.ai*)((nint)p + 8), (ATL.ai*)((nint)other + 8));
        AssignString((ATL.ai*)((nint)p + 12), (ATL.ai*)((nint)other + 12));
        AssignString((ATL.ai*)((nint)p + 16), (ATL.ai*)((nint)other + 16));
        AssignString((ATL.ai*)((nint)p + 20), (ATL.ai*)((nint)other + 20));
        return p;
    }
    /// <summary>
    /// Status 7, status 8 and any value outside 0 to 12 fall through to 6003, the same result as 10
    /// to 12. For example, status 4 gives 6008 and status 42 gives 6003.
    /// </summary>
    internal static unsafe uint GetStatusStringId(CIntegrationManager* p, int nStatus)
    {
        switch (nStatus)
        {
            case 0:
            case 6:
                return 6005;
            case 1:
                return 6007;
            case 2:
            case 3:
            case 4:
            case 5:
                return 6008;
            case 7:
            case 8:
                break;
            case 9:
                return 6011;
            case 10:
            case 11:
            case 12:
                return 6003;
        }
        return 6003;
    }
    /// <summary>
    /// Uses the same case groups as GetStatusStringId, so text and image stay paired. Each group
    /// uses a bitmap object spaced 8 bytes apart from offset 1564 and returns the handle stored 4
    /// bytes into it. Unknown codes fall back to the object at 1564.
    /// </summary>
    internal static unsafe HBITMAP__* GetStatusBitmap(CIntegrationManager* p, int nStatus)
    {
        switch (nStatus)
        {
            case 0:
            case 6:
                {
                    CBitmap* bitmap = (CBitmap*)((nint)p + 1572);
                    return bitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)bitmap + 4));
                }
            case 1:
                {
                    CBitmap* bitmap = (CBitmap*)((nint)p + 1580);
                    return bitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)bitmap + 4));
                }
            case 2:
            case 3:
            case 4:
            case 5:
                {
                    CBitmap* bitmap = (CBitmap*)((nint)p + 1588);
                    return bitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)bitmap + 4));
                }
            case 7:
            case 8:
                break;
            case 9:
                {
                    CBitmap* bitmap = (CBitmap*)((nint)p + 1596);
                    return bitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)bitmap + 4));
                }
            case 10:
            case 11:
            case 12:
                {
                    CBitmap* bitmap = (CBitmap*)((nint)p + 1564);
                    return bitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)bitmap + 4));
                }
        }
        CBitmap* defaultBitmap = (CBitmap*)((nint)p + 1564);
        return defaultBitmap == null ? null : (HBITMAP__*)(nint)(*(int*)((nint)defaultBitmap + 4));
    }
    internal static unsafe void SetShow(CIntegrationManager* p, int bShow) => *(int*)((nint)p + 136) = bShow;
    internal static unsafe int GetShow(CIntegrationManager* p) => *(int*)((nint)p + 136);
    /// <summary>
    /// The IsLoadType checks compare only the first int of the load ID at offset 148 with a fixed
    /// value.
    /// </summary>
    internal static unsafe int IsLoadType0(CIntegrationManager* p) => 
                    (*(int*)((nint)p + 148) == 0) ? 1 : 0;
    internal static unsafe int IsLoadType4(CIntegrationManager* p) => 
                    (*(int*)((nint)p + 148) == 4) ? 1 : 0;
    internal static unsafe int IsLoadType5(CIntegrationManager* p) => 
                    (*(int*)((nint)p + 148) == 5) ? 1 : 0;
    internal static unsafe int IsLoadType1(CIntegrationManager* p) => 
                    (*(int*)((nint)p + 148) == 1) ? 1 : 0;
    internal static unsafe int IsLoadType2(CIntegrationManager* p) => 
                    (*(int*)((nint)p + 148) == 2) ? 1 : 0;
    /// <summary>
    /// Checks run from cheapest to costliest: the global switch, then the host settings flag at
    /// offset 8, and only then the configuration service. The service is not queried when an
    /// earlier check already disables integration.
    /// </summary>
    internal static unsafe int IsIntegrationEnabled(CIntegrationManager* p)
    {
        if (integrationSwitchedOff != 0)
        {
            return 0;
        }
        if (*(int*)((nint)GetHostSettings(GetHostApplication()) + 8) == 0)
        {
            return 0;
        }

        return Integration.Instance.ConfigurationServiceManager.GetConfigurationProvider().GetSystemConfiguration().General.DisableIntegration ? 0 : 1;
    }
    /// <summary>
    /// Uses the same first two checks as IsIntegrationEnabled, then reads the synchronization
    /// disable flag in place of the integration one.
    /// </summary>
    internal static unsafe int IsSynchronizationEnabled(CIntegrationManager* p)
    {
        if (integrationSwitchedOff != 0)
        {
            return 0;
        }
        if (*(int*)((nint)GetHostSettings(GetHostApplication()) + 8) == 0)
        {
            return 0;
        }

        return Integration.Instance.ConfigurationServiceManager.GetConfigurationProvider().GetSystemConfiguration().Synchronization.Behaviour.DisableSynchronization ? 0 : 1;
    }
    /// <summary>
    /// The shared count handle sits at offset 4. An empty shared pointer holds 0 there and has
    /// nothing to release.
    /// </summary>
    internal static unsafe void ReleaseHeld(boost.shared_ptr* p)
    {
        uint handle = (uint)(*(int*)((nint)p + 4));
        if (handle != 0)
        {
            ReleaseSharedCount(handle);
        }
    }
    /// <summary>
    /// Offset 1664 caches the provider count, and a negative value means not yet queried. For
    /// example, -1 triggers the query; if it finds 2 services, 2 is stored and every later call
    /// returns true without querying again.
    /// </summary>
    internal static unsafe bool HasBankingProviders(CIntegrationManager* p)
    {
        if (*(int*)((nint)p + 1664) < 0)
        {
            Garrirel.Integration.Framework.Base.ProviderServiceBase[] services = 
                IntegrationManager.Instance.GetProviderServices(Garrirel.Integration.Framework.IntegrationService.BankingManagement);
            *(int*)((nint)p + 1664) = services.Length; 
        }
        return *(int*)((nint)p + 1664) > 0; 
    }
    /// <summary>
    /// Deactivates the button stored at offset 1636, if one is set. ResetSecondaryButton does the
    /// same for offset 1640.
    /// </summary>
    internal static unsafe void ResetPrimaryButton(CIntegrationManager* p)
    {
        uint button = (uint)(*(int*)((nint)p + 1636));
        if (button != 0)
        {
            ActivateButton(button, 0);
        }
    }
    internal static unsafe void ResetSecondaryButton(CIntegrationManager* p)
    {
        uint button = (uint)(*(int*)((nint)p + 1640));
        if (button != 0)
        {
            ActivateButton(button, 0);
        }
    }
    /// <summary>
    /// Offset 4 holds the end of the used elements and offset 8 the end of the capacity. When they
    /// differ there is room to construct in place; when they are equal the storage is reallocated,
    /// inserting at the old end.
    /// </summary>
    internal static unsafe void AddAccountingPeriod(std.ci* p, CAccountingPeriodWithUpdates* period)
    {
        uint last = (uint)(*(int*)((nint)p + 4));
        if ((int)last != *(int*)((nint)p + 8))
        {
            EmplaceAccountingPeriod(p, period);
        }
        else
        {
            ReallocateAccountingPeriods(p, last, period);
        }
    }
    internal static unsafe void DestroyAccountingPeriods(std.ci* p) => TidyAccountingPeriods(p);
    /// <summary>
    /// Bit 0 of the archive mode at offset 24 is set when loading. When storing, the current size
    /// at offset 8 is written. When loading, the count is read and the array resized first, so the
    /// element pass below covers the right count of slots.
    /// </summary>
    internal static unsafe void SerializeValueArray(fe* p, CArchive* A_0)
    {
        if ((*(int*)((nint)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((nint)p + 8)));
        }
        else
        {
            uint count = ArchiveReadCount(A_0);
            SetSize(p, (int)count, -1);
        }
        SerializeStringElements(A_0, *(int*)((nint)p + 4), *(int*)((nint)p + 8));
    }
    /// <summary>
    /// The new index equals the current size. For example, with size 3, SetSize grows the array to
    /// 4, element 3 in the 4-byte-stride buffer at offset 4 is assigned, and 3 is returned. A
    /// negative size throws before any change.
    /// </summary>
    internal static unsafe int AddString(er* p, ATL.ai* newElement)
    {
        int index = *(int*)((nint)p + 8);
        if (index < 0)
        {
            AfxThrowInvalidArgException();
        }
        SetSize(p, index + 1, -1);
        AssignString((ATL.ai*)((nint)(index * 4) + (nint)(*(int*)((nint)p + 4))), newElement);
        return index;
    }
    /// <summary>
    /// Rejects negative arguments, a range past the size, and an nIndex + nCount that overflows,
    /// which would make end smaller than either operand. Example: with size 5, nIndex 1 and nCount
    /// 2, elements 1 and 2 are destroyed, elements 3 and 4 (8 bytes) move down to slots 1 and 2,
    /// and the size becomes 3.
    /// </summary>
    internal static unsafe void RemoveStringsAt(er* p, int nIndex, int nCount)
    {
        int end = nIndex + nCount;
        if (nIndex >= 0 && nCount >= 0)
        {
            int size = *(int*)((nint)p + 8);
            if (end <= size && end >= nIndex && end >= nCount)
            {
                int moveCount = size - end;
                if (0 < nCount)
                {
                    er *data = (er*)((nint)p + 4);
                    int offset = nIndex * 4;
                    int left = nCount;
                    do
                    {
                        DestroyString((af*)((nint)offset + *(int*)data));
                        offset += 4;
                    }
                    while ((uint)--left > 0u);
                }
                // The destination buffer size is passed equal to the byte count, so the size check
                // in CheckedMemmove always passes here. The source and destination overlap in one
                // buffer, which memmove allows.
                if (moveCount != 0)
                {
                    int buffer = *(int*)((nint)p + 4);
                    void* source = (void*)((nint)(end * 4) + buffer);
                    void* destination = (void*)((nint)(nIndex * 4) + buffer);
                    uint byteCount = (uint)(moveCount * 4);
                    int error = CheckedMemmove(destination, byteCount, source, byteCount);
                    // Error 12 becomes a memory exception. Errors 0 and 80 are let through, and
                    // any other error becomes an invalid-argument exception.
                    if (error == 12)
                    {
                        AfxThrowMemoryException();
                    }
                    else if (error != 0 && error != 80)
                    {
                        AfxThrowInvalidArgException();
                    }
                }

                *(int*)((nint)p + 8) = (*(int*)((nint)p + 8) - nCount);
                return;
            }
        }

        AfxThrowInvalidArgException();
    }
    /// <summary>
    /// Same store and load sequence as SerializeValueArray, applied to the string array.
    /// </summary>
    internal static unsafe void SerializeStringArray(er* p, CArchive* A_0)
    {
        if ((*(int*)((nint)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((nint)p + 8)));
        }
        else
        {
            int count = (int)ArchiveReadCount(A_0);
            SetSize(p, count, -1);
        }
        SerializeStringElements(A_0, *(int*)((nint)p + 4), *(int*)((nint)p + 8));
    }
    /// <summary>
    /// Capacity is the byte span between begin (offset 0) and the capacity end (offset 8), divided
    /// by the 292-byte element size. It grows by half, but falls back to the requested size if that
    /// would pass the 14708792-element cap. Example: capacity 10 gives 15; a request of 11 gets 15
    /// and a request of 20 gets 20.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.ci* p, uint _Newsize)
    {
        uint capacity = (uint)((*(int*)((nint)p + 8) - *(int*)p) / 292);
        uint half = capacity >> 1;
        if (capacity > 14708792u - half)
        {
            return _Newsize;
        }

        uint grown = half + capacity;
        uint result = ((grown >= _Newsize) ? grown : _Newsize);
        return result;
    }
    /// <summary>
    /// 14708792 × 292 = 4294967264, the largest product that still fits in a 32-bit unsigned byte
    /// count, so larger counts throw before multiplying. Example: 14 elements (4088 bytes) use
    /// plain new, 15 elements (4380 bytes) use the aligned path, and 0 returns null.
    /// </summary>
    internal static unsafe CAccountingPeriodWithUpdates* AllocateAccountingPeriods(std.fd* p, uint _Count)
    {
        if (_Count > 14708792u)
        {
            ThrowBadAlloc();
        }
        uint byteCount = _Count * 292;
        void* memory;
        if (byteCount >= 4096)
        {
            memory = AllocateAligned(byteCount);
        }
        else if (byteCount != 0)
        {
            memory = @new(byteCount);
        }
        else
        {
            memory = null;
        }
        return (CAccountingPeriodWithUpdates*)memory;
    }
    /// <summary>
    /// Grows only when nIndex is at or past the current size, then assigns into that slot. Smaller
    /// indexes overwrite an existing element in place.
    /// </summary>
    internal static unsafe void SetStringAtGrow(er* p, int nIndex, ATL.ai* newElement)
    {
        if (nIndex < 0)
        {
            AfxThrowInvalidArgException();
        }
        if (nIndex >= *(int*)((nint)p + 8))
        {
            SetSize(p, nIndex + 1, -1);
        }
        AssignString((ATL.ai*)((nint)(nIndex * 4) + (nint)(*(int*)((nint)p + 4))), newElement);
    }
    /// <summary>
    /// A null buffer is allowed only when the count is zero. Data moves in chunks of at most
    /// 2147483647 bytes, so each length stays within a signed int. For example, 5 elements are
    /// written as one 5-byte chunk.
    /// </summary>
    internal static unsafe void SerializeBoolElements(CArchive* ar, bool *pElements, int nCount)
    {
        if (nCount != 0L && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            uint remaining = (uint)nCount;
            bool *pBuf = pElements;
            if (remaining > 0)
            {
                do
                {
                    uint chunk = ((remaining >= 2147483647u) ? 2147483647u : remaining);
                    ArchiveWrite(ar, (void*)pBuf, chunk);
                    remaining -= chunk;
                    pBuf = (bool*)((int)chunk + (nint)pBuf);
                } while (remaining > 0);
            }

            return;
        }

        uint left = (uint)nCount;
        bool *pElements2 = pElements;
        while (left > 0)
        {
            uint chunk = ((left >= 2147483647u) ? 2147483647u : left);
            // A short read means the archive ran out of data. It raises an archive exception with
            // code 3, not partly filled output.
            if (ArchiveRead(ar, (void*)pElements2, chunk) != chunk)
            {
                AfxThrowArchiveException(3, 0);
                return;
            }

            left -= chunk;
            pElements2 = (bool*)((int)chunk + (nint)pElements2);
        }
    }
    /// <summary>
    /// Same flow as SerializeBoolElements, but each chunk holds at most 0x1FFFFFFF ints, so its
    /// byte length (count shifted left by 2) stays at or below 0x7FFFFFFC.
    /// </summary>
    internal static unsafe void SerializeIntElements(CArchive* ar, int* pElements, int nCount)
    {
        if (nCount != 0L && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            uint remaining = (uint)nCount;
            int* pBuf = pElements;
            if (remaining > 0)
            {
                do
                {
                    uint chunk = ((remaining >= 0x1FFFFFFF) ? 536870911u : remaining);
                    ArchiveWrite(ar, (void*)pBuf, (chunk << 2));
                    remaining = (remaining - chunk);
                    pBuf = (int*)((int)(chunk << 2) + (nint)pBuf);
                } while (remaining > 0);
            }

            return;
        }

        uint left = (uint)nCount;
        int* pElements2 = pElements;
        while (left > 0)
        {
            uint chunk = ((left >= 0x1FFFFFFF) ? 536870911u : left);
            uint byteCount = chunk << 2;
            if (ArchiveRead(ar, (void*)pElements2, byteCount) != byteCount)
            {
                AfxThrowArchiveException(3, 0);
                return;
            }

            left -= chunk;
            pElements2 = (int*)((int)(chunk << 2) + (nint)pElements2);
        }
    }
    /// <summary>
    /// Returns 1 when CompareString reports 0 (equal) and 0 otherwise. This inverts the usual
    /// comparison convention into a match flag.
    /// </summary>
    internal static unsafe int CompareStringElements(ATL.ai* pElement1, sbyte** pElement2)
    {
        if (pElement1 == null || pElement2 == null)
        {
            AfxThrowInvalidArgException();
        }
        sbyte *text = *pElement2;
        return (CompareString(pElement1, text) == 0) ? 1 : 0;
    }
    /// <summary>
    /// A zero size returns 0 even with null pointers. A null pointer sets errno to 22 (EINVAL) and
    /// a destination smaller than the source sets 34 (ERANGE); both call the invalid-parameter
    /// handler before returning that code. Only a passing call moves memory.
    /// </summary>
    internal static unsafe int CheckedMemmove(void* _Destination, uint _DestinationSize, void* _Source, uint _SourceSize)
    {
        if (_SourceSize == 0)
        {
            return 0;
        }
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_DestinationSize >= _SourceSize)
        {
            memmove(_Destination, _Source, _SourceSize);
            return 0;
        }
        *_errno() = 34;
        _invalid_parameter_noinfo();
        return 34;
    }
    internal static unsafe AFX_MSGMAP* GetPanelMessageMap(CIntegrationPanel* p) => GetPanelThisMessageMap();
    /// <summary>
    /// The flags and manager pointer are stored before AttachPanel runs, so the panel is fully set
    /// up when the manager is told about it.
    /// </summary>
    internal static unsafe void PanelInitialise(CIntegrationPanel* p, CIntegrationManager* pManager, int bNoMenu, int bNoLeftClick)
    {
        *(int*)((nint)p + 148) = bNoMenu;
        *(int*)((nint)p + 152) = bNoLeftClick;
        *(int*)((nint)p + 144) = (int)(nint)pManager;
        AttachPanel(pManager);
    }
    /// <summary>
    /// Returning nonzero tells Windows the background is already erased, so the default erase is
    /// skipped.
    /// </summary>
    internal static unsafe int PanelOnEraseBkgnd(CIntegrationPanel* p, CDC* pDC) => 1;
    /// <summary>
    /// Records focus at offset 132 and invalidates the whole window handle at offset 32 with erase,
    /// so the focus look is repainted. PanelOnKillFocus clears the flag the same way.
    /// </summary>
    internal static unsafe void PanelOnSetFocus(CIntegrationPanel* p, CWnd* pOldWnd)
    {
        *(int*)((nint)p + 132) = 1;
        InvalidateRect(*(int*)((nint)p + 32), 0, 1);
    }
    internal static unsafe void PanelOnKillFocus(CIntegrationPanel* p, CWnd* pNewWnd)
    {
        *(int*)((nint)p + 132) = 0;
        InvalidateRect(*(int*)((nint)p + 32), 0, 1);
    }
    internal static unsafe int PanelOnNcHitTest(CIntegrationPanel* p, CPoint point) => 1;
    /// <summary>
    /// Same pattern as LoadBitmap, using resource type 4 (RT_MENU) and attaching the handle to the
    /// menu.
    /// </summary>
    internal static unsafe int LoadMenu(CMenu* p, uint nIDResource)
    {
        ushort resourceId = (ushort)nIDResource;
        return MenuAttach(p, LoadMenuW(AfxFindResourceHandle(resourceId, 4), resourceId));
    }
    internal static unsafe CRuntimeClass* GetRuntimeClass() => ObjectGetThisClass();
    /// <summary>
    /// DDX_Check moves the state of check box control 6015 into or out of the int at offset 168, in
    /// the direction the exchange asks for. IsWarningUnchecked reads that same int.
    /// </summary>
    internal static unsafe void WarningDlgDoDataExchange(CIntegrationWarningDlg* p, CDataExchange* pDX) => DDX_Check(pDX, 6015, (int*)((nint)p + 168));
    internal static unsafe int IsWarningUnchecked(CIntegrationWarningDlg* p) => 
                    (*(int*)((nint)p + 168) == 0) ? 1 : 0;
    /// <summary>
    /// Base initialisation runs first so the window exists before its title is set. Its result,
    /// which tells whether focus was placed, is returned unchanged.
    /// </summary>
    internal static unsafe int WarningDlgOnInitDialog(CIntegrationWarningDlg* p)
    {
        int result = DialogOnInitDialog((CDialog*)p);
        WndSetWindowText((CWnd*)p, GetProductName());
        return result;
    }
    /// <summary>
    /// The template ID is truncated to 16 bits as a resource ordinal.
    /// </summary>
    internal static unsafe int CreateDialog(CDialog* p, uint nIDTemplate, CWnd* pParentWnd) 
        => DialogCreate(p, (ushort)nIDTemplate, pParentWnd);
}
