// Stand-in for the MFC CArray and STL template code (SetSize, vector growth, basic_string append),
// boost's shared count release and CString archive serialisation that the compiler instantiated
// for the module. All memory comes from the arena.
using System;
using System.Text;
using ATL;

internal partial class Module1
{
    // CArray<T>::SetSize over { vfptr 0, m_pData 4, m_nSize 8, m_nMaxSize 12, m_nGrowBy 16 }:
    // removed elements are destroyed; new ones are constructed as MFC does, memset to zero before
    // the placement new, which for the arena's CString (0), CDate ({0, valid}) and CArray (empty)
    // already is the constructed object.
    internal unsafe static void ArraySetSize(void* array, int nNewSize, int nGrowBy, int elementSize, Action<IntPtr> destroy)
    {
        int* header = (int*)array;
        if (nNewSize < 0)
        {
            AfxThrowInvalidArgException();
        }
        if (nGrowBy >= 0)
        {
            header[4] = nGrowBy;
        }
        byte* data = (byte*)(nint)header[1];
        int size = header[2];
        if (nNewSize < size && destroy != null)
        {
            for (int i = nNewSize; i < size; i++)
            {
                destroy(new IntPtr(data + i * elementSize));
            }
        }
        if (nNewSize == 0)
        {
            DeleteArray(data);
            header[1] = 0;
            header[2] = 0;
            header[3] = 0;
            return;
        }
        if (data == null)
        {
            int allocSize = Math.Max(nNewSize, header[4]);
            header[1] = (int)(nint)NewArray((uint)(allocSize * elementSize));
            header[2] = nNewSize;
            header[3] = allocSize;
            return;
        }
        if (nNewSize <= header[3])
        {
            if (nNewSize > size)
            {
                for (byte* b = data + size * elementSize; b < data + nNewSize * elementSize; b++)
                {
                    *b = 0;
                }
            }
            header[2] = nNewSize;
            return;
        }
        int growBy = header[4];
        if (growBy == 0)
        {
            growBy = Math.Min(1024, Math.Max(4, size / 8));
        }
        int newMax = Math.Max(nNewSize, header[3] + growBy);
        byte* newData = (byte*)NewArray((uint)(newMax * elementSize));
        Buffer.MemoryCopy(data, newData, (long)newMax * elementSize, (long)size * elementSize);
        DeleteArray(data);
        header[1] = (int)(nint)newData;
        header[2] = nNewSize;
        header[3] = newMax;
    }

    internal unsafe static void SetSize(dr* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 216, e => DestroySpouse((MarvelSpouse*)e));
    internal unsafe static void SetSize(ds* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 12, e => DestroyStrings((nint)e + 4, 1));
    internal unsafe static void SetSize(du* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 336, e => DestroyTrustEntity((MarvelTrustEntity*)e));
    internal unsafe static void SetSize(dv* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 308, e => DestroyEstateEntity((MarvelEstateEntity*)e));
    internal unsafe static void SetSize(dw* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 148, e => DestroyPartnership((ClientsPartnerships*)e));
    internal unsafe static void SetSize(dx* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 52, e => DestroySoleTrade((MarvelSoleTrade*)e));
    internal unsafe static void SetSize(dy* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 20, e => DestroyEntitlement((MarvelEntitlement*)e));
    internal unsafe static void SetSize(dz* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 96, e => DestroySettlor((MarvelSettlorEntity*)e));
    internal unsafe static void SetSize(ea* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 128, e => DestroyTrustee((MarvelTrusteeEntity*)e));
    internal unsafe static void SetSize(eb* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 380, e => DestroyPersonEntity((MarvelPersonEntity*)e));
    internal unsafe static void SetSize(fe* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, e => DestroyStrings((nint)e, 1));
    internal unsafe static void SetSize(er* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, e => DestroyStrings((nint)e, 1));
    internal unsafe static void SetSize(ff* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);
    internal unsafe static void SetSize(go* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);
    internal unsafe static void SetSize(dq* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);
    internal unsafe static void SetSize(eo* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 8, e => DestroyStrings((nint)e, 2));
    internal unsafe static void SetSize(IncomeItemArray* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);
    internal unsafe static void SetSize(PeriodItemArray* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);
    internal unsafe static void SetSize(ArnItemArray* p, int nNewSize, int nGrowBy) => ArraySetSize(p, nNewSize, nGrowBy, 4, null);

    // SerializeElements<CString>: each string as its length and its ANSI text
    internal unsafe static void SerializeStringElements(CArchive* ar, int pElements, int nCount)
    {
        ai* element = (ai*)(nint)pElements;
        for (int i = 0; i < nCount; i++, element++)
        {
            if ((ar->m_nMode & 1) == 0)
            {
                uint length = (uint)AnsiStringLength((av*)element);
                ArchiveWriteCount(ar, length);
                ArchiveWrite(ar, GetAnsiBuffer((av*)element), length);
            }
            else
            {
                uint length = ArchiveReadCount(ar);
                byte[] text = new byte[length + 1];
                fixed (byte* buffer = text)
                {
                    if (ArchiveRead(ar, buffer, length) != length)
                    {
                        AfxThrowArchiveException(3, 0);
                    }
                    AssignString(element, (sbyte*)buffer);
                }
            }
        }
    }

    // vector<CAccountingPeriodWithUpdates>::emplace_back with room left
    internal unsafe static void EmplaceAccountingPeriod(std.ci* p, CAccountingPeriodWithUpdates* period)
    {
        // The 292 bytes are copied as they are, and nothing checks that room is left.
        // std::vector::emplace_back instead builds the new element from the argument with its
        // constructor.
        Buffer.MemoryCopy(period, (void*)(nint)p->_Mylast, 292, 292);
        p->_Mylast += 292;
    }

    // vector<CAccountingPeriodWithUpdates>::_Emplace_reallocate at the end
    internal unsafe static void ReallocateAccountingPeriods(std.ci* p, uint where, CAccountingPeriodWithUpdates* period)
    {
        // In this stub `where` is ignored and the new element always goes at the end, while the
        // library places it at `where`. Old elements are moved by byte copy, and no move
        // constructor or destructor runs on them.
        uint size = (uint)((p->_Mylast - p->_Myfirst) / 292);
        uint capacity = CalculateGrowth(p, size + 1);
        CAccountingPeriodWithUpdates* data = AllocateAccountingPeriods(null, capacity);
        if (size > 0)
        {
            Buffer.MemoryCopy((void*)(nint)p->_Myfirst, data, size * 292, size * 292);
        }
        Buffer.MemoryCopy(period, (byte*)data + size * 292, 292, 292);
        Deallocate(p->_Myfirst, (uint)(p->_Myend - p->_Myfirst));
        p->_Myfirst = (int)(nint)data;
        p->_Mylast = p->_Myfirst + (int)(size + 1) * 292;
        p->_Myend = p->_Myfirst + (int)capacity * 292;
    }

    // vector<CAccountingPeriodWithUpdates>::_Tidy
    internal unsafe static void TidyAccountingPeriods(std.ci* p)
    {
        // The elements are freed without their destructors being run. The library's _Tidy destroys
        // each element before it frees the storage.
        Deallocate(p->_Myfirst, (uint)(p->_Myend - p->_Myfirst));
        p->_Myfirst = 0;
        p->_Mylast = 0;
        p->_Myend = 0;
    }

    // vector<MarvelEntitlement*>::_Tidy
    internal unsafe static void TidyEntitlementPointers(std.gb* p)
    {
        Deallocate(p->first, (uint)(p->end - p->first));
        p->first = 0;
        p->last = 0;
        p->end = 0;
    }

    // _Deallocate: blocks of 4096 bytes or more came from the 32-byte aligned allocator (AllocateAligned), as
    // _Allocate gives them to vectors and strings
    private unsafe static void Deallocate(int block, uint bytes)
    {
        if (block == 0)
        {
            return;
        }
        if (bytes >= 4096)
        {
            delete((void*)(nint)(*(int*)(nint)(block - 4)));
        }
        else
        {
            delete((void*)(nint)block);
        }
    }

    // basic_string<char>::append(count, ch)
    internal unsafe static void StringAppend(std.aj* text, uint count, sbyte ch)
    {
        uint size = (uint)text->_Mysize;
        uint capacity = (uint)text->_Myres;
        sbyte* buffer = capacity >= 16 ? (sbyte*)(nint)text->_Ptr : (sbyte*)text;
        // This stub has no check against max_size. The library's append throws length_error when
        // the result would be longer than max_size.
        if (size + count > capacity)
        {
            uint newCapacity = Math.Max(size + count, capacity + capacity / 2) | 15;
            sbyte* newBuffer = (sbyte*)(newCapacity + 1 >= 4096 ? AllocateAligned(newCapacity + 1) : @new(newCapacity + 1));
            Buffer.MemoryCopy(buffer, newBuffer, size, size);
            if (capacity >= 16)
            {
                Deallocate((int)(nint)buffer, capacity + 1);
            }
            text->_Ptr = (int)(nint)newBuffer;
            text->_Myres = (int)newCapacity;
            buffer = newBuffer;
        }
        for (uint i = 0; i < count; i++)
        {
            buffer[size + i] = ch;
        }
        text->_Mysize = (int)(size + count);
        buffer[size + count] = 0;
    }

    // boost::detail::sp_counted_base::release: use count at 4, weak count at 8
    internal unsafe static void ReleaseSharedCount(uint pn)
    {
        int* counts = (int*)(nint)pn;
        // This stub never calls dispose when the use count reaches zero, so the owned object's
        // deleter is not run. It deletes the count block directly, where boost calls the virtual
        // destroy once the weak count also reaches zero.
        if (--counts[1] == 0 && --counts[2] == 0)
        {
            delete(counts);
        }
    }
}
