/*
 * Deep-copies nested client records that live in native memory, field by field, at fixed byte
 * offsets. Int and short fields are copied by direct pointer writes. String and date fields go
 * through the native AssignString and AssignDate entry points, and embedded contact and bank
 * blocks go through their own copy helpers. Each embedded array is first resized in the
 * destination to the source's element count, then walked with a parallel index and byte offset,
 * and each element is copied with the helper for its type. CopyPersonEntity and CopyTrustEntity
 * call each other through their person and trust arrays, so a copy descends as deep as the data
 * nests, and every helper returns the destination pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using ATL;
using CtrlEx;
using Garrirel.Integration.Client;
using Garrirel.Integration.Client.Log;
using Garrirel.Integration.Common;
using Garrirel.Integration.Common.Exceptions;
using Garrirel.Integration.Common.Log;
using Garrirel.Integration.Common.Messages;
using Garrirel.Integration.Common.Metadata;
using Garrirel.Integration.Common.Utilities;
using Garrirel.Integration.Common.Xps.DataSetFramework;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Implementation;
using Garrirel.Integration.Common.Xps.DomainModel.Interfaces;
using Garrirel.Integration.Common.Xps.DomainModel.Interfaces.Collection;
using Garrirel.Integration.Common.Xps.PracticeDataSet;
using Garrirel.Integration.Common.Xps.PracticeDataSet.BulkInterface;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using System.Data.Common;
using System.Data.SqlClient;

internal partial class Module1
{
    /// <summary>
    /// These imports use the thiscall convention, so the first argument is passed as the instance
    /// pointer of the native object being assigned and the second is the source value. The
    /// overloads differ only in the pointer type of that source. SetLastError lets the native error
    /// code be read through Marshal.GetLastWin32Error after a call.
    /// </summary>
    [DllImport("native", EntryPoint = "AssignString_5", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ai* AssignString(ai* p0, sbyte* p1);

    /// <summary>
    /// Takes its source as a pointer to 16-bit units and binds to a different native entry point
    /// from the 8-bit overloads.
    /// </summary>
    [DllImport("native", EntryPoint = "AssignString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ai* AssignString(ai* p0, ushort* p1);

    /// <summary>
    /// Assigns a CDate from a COleDateTime source through a separate native entry point.
    /// </summary>
    [DllImport("native", EntryPoint = "AssignDate_2", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CDate* AssignDate(CDate* p0, COleDateTime* p1);

    /// <summary>
    /// The unsigned byte source has its own entry point, distinct from the signed sbyte overload,
    /// so the two narrow-pointer forms never resolve to the same native function.
    /// </summary>
    [DllImport("native", EntryPoint = "AssignString_6", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ai* AssignString(ai* p0, byte* p1);

    /// <summary>
    /// Copies every field of a person record from rhs into p and returns p. The record spans 380
    /// bytes: its last array header starts at 360 and takes 20 bytes. That size matches the
    /// 380-byte stride CopyTrustEntity uses when it copies its own person array through this
    /// method.
    /// </summary>
    internal unsafe static MarvelPersonEntity* CopyPersonEntity(MarvelPersonEntity* p, MarvelPersonEntity* rhs)
    {
        // When both pointers name the same record, nothing is copied and p is returned as is.
        if (rhs != p)
        {
            *(int*)p = *(int*)rhs;
            // Strings sit in 4-byte slots at 4 and 8, with plain ints at 0 and 12 copied directly
            // around them.
            AssignString((ai*)((nint)p + 4), (ai*)((nint)rhs + 4));
            AssignString((ai*)((nint)p + 8), (ai*)((nint)rhs + 8));
            *(int*)((nint)p + 12) = *(int*)((nint)rhs + 12);
            AssignString((ai*)((nint)p + 16), (ai*)((nint)rhs + 16));
            // The bank block fills bytes 20 to 47, because the contacts block starts right after
            // it at 48.
            CopyBankDetails((BankDetails*)((nint)p + 20), (BankDetails*)((nint)rhs + 20));
            // Offset 104 is the first slot after the 56-byte contacts block at 48 (48 + 56 = 104).
            // The fields are disjoint, so assigning this slot before the contacts block changes
            // nothing.
            AssignString((ai*)((nint)p + 104), (ai*)((nint)rhs + 104));
            CopyEntityContacts((EntityContacts*)((nint)p + 48), (EntityContacts*)((nint)rhs + 48));
            AssignString((ai*)((nint)p + 176), (ai*)((nint)rhs + 176));
            AssignString((ai*)((nint)p + 180), (ai*)((nint)rhs + 180));
            AssignString((ai*)((nint)p + 184), (ai*)((nint)rhs + 184));
            // The date fields here are 12 bytes apart (108, 120, 132), so each CDate takes 12
            // bytes and the next free slot is 144.
            AssignDate((CDate*)((nint)p + 108), (CDate*)((nint)rhs + 108));
            AssignDate((CDate*)((nint)p + 120), (CDate*)((nint)rhs + 120));
            AssignDate((CDate*)((nint)p + 132), (CDate*)((nint)rhs + 132));
            // Together with the three slots at 176 to 184 assigned above, these eight strings fill
            // every 4-byte slot from 144 up to 188, where the array headers begin.
            AssignString((ai*)((nint)p + 144), (ai*)((nint)rhs + 144));
            AssignString((ai*)((nint)p + 148), (ai*)((nint)rhs + 148));
            AssignString((ai*)((nint)p + 152), (ai*)((nint)rhs + 152));
            AssignString((ai*)((nint)p + 156), (ai*)((nint)rhs + 156));
            AssignString((ai*)((nint)p + 160), (ai*)((nint)rhs + 160));
            AssignString((ai*)((nint)p + 164), (ai*)((nint)rhs + 164));
            AssignString((ai*)((nint)p + 168), (ai*)((nint)rhs + 168));
            AssignString((ai*)((nint)p + 172), (ai*)((nint)rhs + 172));
            // Offset 308 is where the sole-trade array header at 288 ends (288 + 20), so these
            // dates follow the block of six array headers.
            AssignDate((CDate*)((nint)p + 308), (CDate*)((nint)rhs + 308));
            AssignDate((CDate*)((nint)p + 320), (CDate*)((nint)rhs + 320));
            *(int*)((nint)p + 332) = *(int*)((nint)rhs + 332);
            AssignDate((CDate*)((nint)p + 336), (CDate*)((nint)rhs + 336));
            AssignDate((CDate*)((nint)p + 348), (CDate*)((nint)rhs + 348));
            // Each array gets an element index and a byte offset into its element block. The two
            // advance together, so the offset is always the index times the element size.
            int soleTradeOffset;
            int soleTradeIndex;
            int partnershipOffset;
            int partnershipIndex;
            int recordOffset;
            int recordIndex;
            int trustOffset;
            int trustIndex;
            int taxYearOffset;
            int taxYearIndex;
            int spouseOffset;
            int spouseIndex;
            int entitlementOffset;
            int entitlementIndex;
            // Each array header holds its element block address 4 bytes in and its element count 8
            // bytes in. The address is read as an int and cast to a pointer, so this layout holds
            // only where pointers are 4 bytes wide.
            dy* entitlements = (dy*)((nint)p + 360);
            // The destination is resized to the source count first, so the destination-bound check
            // below succeeds for every index. A source count of zero empties the destination, and
            // the loop is skipped.
            SetSize(entitlements, *(int*)((nint)rhs + 368), -1);
            entitlementIndex = 0;
            // The loop only starts when the source holds at least one element, because its exit
            // test runs after the first copy.
            if (0 < *(int*)((nint)rhs + 368))
            {
                entitlementOffset = 0;
                while (true)
                {
                    // The offset must not have wrapped negative, and the index must be below the
                    // source count. If either test fails, control falls through to the throw
                    // below.
                    if (entitlementOffset >= 0 && entitlementIndex < *(int*)((nint)rhs + 360 + 8))
                    {
                        // The element address is the block base plus the byte offset. With 20-byte
                        // entitlements, index 2 is read from offset 40.
                        MarvelEntitlement* source = (MarvelEntitlement*)(*(int*)((nint)rhs + 360 + 4) + entitlementOffset);
                        // Guards against a destination shorter than the source, which can happen
                        // only if the resize above did not reach the requested count.
                        if (entitlementIndex < *(int*)((nint)entitlements + 8))
                        {
                            MarvelEntitlement* target = (MarvelEntitlement*)(*(int*)((nint)entitlements + 4) + entitlementOffset);
                            // An entitlement element holds a 12-byte date at 0, a string at 12 and
                            // an int at 16, 20 bytes in all, which is the stride used below.
                            AssignDate((CDate*)target, (CDate*)source);
                            AssignString((ai*)((nint)target + 12), (ai*)((nint)source + 12));
                            *(int*)((nint)target + 16) = *(int*)((nint)source + 16);
                            // Index and offset step together. After three elements the index is 3
                            // and the offset is 60.
                            entitlementIndex = entitlementIndex + 1;
                            entitlementOffset = entitlementOffset + 20;
                            // The loop stops once the index reaches the source count, so a count
                            // of 3 runs exactly three copies.
                            if (entitlementIndex >= *(int*)((nint)rhs + 368))
                            {
                                break;
                            }
                            continue;
                        }
                        // Reached when the destination has fewer elements than the source. The MFC
                        // AfxThrowInvalidArgException throws, so the loop never resumes past this
                        // point.
                        AfxThrowInvalidArgException();
                    }
                    // Reached when the byte offset has gone negative or the index has passed the
                    // source count stored in the header.
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Spouse elements are 216 bytes apart, matching CopySpouse, whose last block is the
            // 28-byte bank block at 188 (188 + 28 = 216).
            dr* spouses = (dr*)((nint)p + 188);
            SetSize(spouses, *(int*)((nint)rhs + 196), -1);
            spouseIndex = 0;
            if (0 < *(int*)((nint)rhs + 196))
            {
                spouseOffset = 0;
                while (true)
                {
                    if (spouseOffset >= 0 && spouseIndex < *(int*)((nint)rhs + 188 + 8))
                    {
                        if (spouseIndex < *(int*)((nint)spouses + 8))
                        {
                            // The destination and source elements share the same offset, because
                            // both blocks hold elements of the same size.
                            CopySpouse((MarvelSpouse*)(*(int*)((nint)spouses + 4) + spouseOffset), (MarvelSpouse*)(*(int*)((nint)rhs + 188 + 4) + spouseOffset));
                            spouseIndex = spouseIndex + 1;
                            spouseOffset = spouseOffset + 216;
                            if (spouseIndex >= *(int*)((nint)rhs + 196))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Tax-year entries are 12 bytes: a short at 0, a string at 4 and an int at 8. Only two
            // bytes are written at offset 0, so bytes 2 and 3 of each destination entry keep
            // whatever they held.
            ds* taxYearSpouses = (ds*)((nint)p + 208);
            SetSize(taxYearSpouses, *(int*)((nint)rhs + 216), -1);
            taxYearIndex = 0;
            if (0 < *(int*)((nint)rhs + 216))
            {
                taxYearOffset = 0;
                while (true)
                {
                    if (taxYearOffset >= 0 && taxYearIndex < *(int*)((nint)rhs + 208 + 8))
                    {
                        TaxYearSpouse* source = (TaxYearSpouse*)(*(int*)((nint)rhs + 208 + 4) + taxYearOffset);
                        if (taxYearIndex < *(int*)((nint)taxYearSpouses + 8))
                        {
                            TaxYearSpouse* target = (TaxYearSpouse*)(*(int*)((nint)taxYearSpouses + 4) + taxYearOffset);
                            *(short*)target = *(short*)source;
                            AssignString((ai*)((nint)target + 4), (ai*)((nint)source + 4));
                            *(int*)((nint)target + 8) = *(int*)((nint)source + 8);
                            taxYearIndex = taxYearIndex + 1;
                            taxYearOffset = taxYearOffset + 12;
                            if (taxYearIndex >= *(int*)((nint)rhs + 216))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Trust elements take 336 bytes each. CopyTrustEntity copies its own person array by
            // calling back into this method, so the recursion ends only where a nested array is
            // empty.
            du* trusts = (du*)((nint)p + 228);
            SetSize(trusts, *(int*)((nint)rhs + 236), -1);
            trustIndex = 0;
            if (0 < *(int*)((nint)rhs + 236))
            {
                trustOffset = 0;
                while (true)
                {
                    if (trustOffset >= 0 && trustIndex < *(int*)((nint)rhs + 228 + 8))
                    {
                        if (trustIndex < *(int*)((nint)trusts + 8))
                        {
                            CopyTrustEntity((MarvelTrustEntity*)(*(int*)((nint)trusts + 4) + trustOffset), (MarvelTrustEntity*)(*(int*)((nint)rhs + 228 + 4) + trustOffset));
                            trustIndex = trustIndex + 1;
                            trustOffset = trustOffset + 336;
                            if (trustIndex >= *(int*)((nint)rhs + 236))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Estate records are 308 bytes apart, and each is copied through AssignEstateEntity.
            dv* records = (dv*)((nint)p + 248);
            SetSize(records, *(int*)((nint)rhs + 256), -1);
            recordIndex = 0;
            if (0 < *(int*)((nint)rhs + 256))
            {
                recordOffset = 0;
                while (true)
                {
                    if (recordOffset >= 0 && recordIndex < *(int*)((nint)rhs + 248 + 8))
                    {
                        if (recordIndex < *(int*)((nint)records + 8))
                        {
                            AssignEstateEntity((MarvelEstateEntity*)(*(int*)((nint)records + 4) + recordOffset), (MarvelEstateEntity*)(*(int*)((nint)rhs + 248 + 4) + recordOffset));
                            recordIndex = recordIndex + 1;
                            recordOffset = recordOffset + 308;
                            if (recordIndex >= *(int*)((nint)rhs + 256))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Partnership elements take 148 bytes, which matches CopyPartnership's last string
            // slot at 144.
            dw* partnerships = (dw*)((nint)p + 268);
            SetSize(partnerships, *(int*)((nint)rhs + 276), -1);
            partnershipIndex = 0;
            if (0 < *(int*)((nint)rhs + 276))
            {
                partnershipOffset = 0;
                while (true)
                {
                    if (partnershipOffset >= 0 && partnershipIndex < *(int*)((nint)rhs + 268 + 8))
                    {
                        if (partnershipIndex < *(int*)((nint)partnerships + 8))
                        {
                            CopyPartnership((ClientsPartnerships*)(*(int*)((nint)partnerships + 4) + partnershipOffset), (ClientsPartnerships*)(*(int*)((nint)rhs + 268 + 4) + partnershipOffset));
                            partnershipIndex = partnershipIndex + 1;
                            partnershipOffset = partnershipOffset + 148;
                            if (partnershipIndex >= *(int*)((nint)rhs + 276))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Sole-trade elements take 52 bytes, which matches CopySoleTrade's last string slot at
            // 48.
            dx* soleTrades = (dx*)((nint)p + 288);
            SetSize(soleTrades, *(int*)((nint)rhs + 296), -1);
            soleTradeIndex = 0;
            if (0 < *(int*)((nint)rhs + 296))
            {
                soleTradeOffset = 0;
                while (true)
                {
                    if (soleTradeOffset >= 0 && soleTradeIndex < *(int*)((nint)rhs + 288 + 8))
                    {
                        if (soleTradeIndex < *(int*)((nint)soleTrades + 8))
                        {
                            CopySoleTrade((MarvelSoleTrade*)(*(int*)((nint)soleTrades + 4) + soleTradeOffset), (MarvelSoleTrade*)(*(int*)((nint)rhs + 288 + 4) + soleTradeOffset));
                            soleTradeIndex = soleTradeIndex + 1;
                            soleTradeOffset = soleTradeOffset + 52;
                            if (soleTradeIndex >= *(int*)((nint)rhs + 296))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
        }
        // Returns the destination whether or not the same-object check skipped the copy, so calls
        // can be chained.
        return p;
    }

    /// <summary>
    /// Copies fourteen string slots at 0 to 52 in 4-byte steps. The block is 56 bytes, and that
    /// size fixes where the next field starts in each record that embeds it: persons, trusts and
    /// spouses at 48, partnerships at 20, settlors at 24 and trustees at 40.
    /// </summary>
    internal unsafe static EntityContacts* CopyEntityContacts(EntityContacts* p, EntityContacts* A_0)
    {
        AssignString((ai*)p, (ai*)A_0);
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignString((ai*)((nint)p + 12), (ai*)((nint)A_0 + 12));
        AssignString((ai*)((nint)p + 16), (ai*)((nint)A_0 + 16));
        AssignString((ai*)((nint)p + 20), (ai*)((nint)A_0 + 20));
        AssignString((ai*)((nint)p + 24), (ai*)((nint)A_0 + 24));
        AssignString((ai*)((nint)p + 28), (ai*)((nint)A_0 + 28));
        AssignString((ai*)((nint)p + 32), (ai*)((nint)A_0 + 32));
        AssignString((ai*)((nint)p + 36), (ai*)((nint)A_0 + 36));
        AssignString((ai*)((nint)p + 40), (ai*)((nint)A_0 + 40));
        AssignString((ai*)((nint)p + 44), (ai*)((nint)A_0 + 44));
        AssignString((ai*)((nint)p + 48), (ai*)((nint)A_0 + 48));
        AssignString((ai*)((nint)p + 52), (ai*)((nint)A_0 + 52));
        return p;
    }

    /// <summary>
    /// Copies a 216-byte spouse element. The layout is an int at 0, strings at 4 and 8, dates at
    /// 12, 24 and 36, contacts at 48 to 103, a string at 104, dates at 108 to 143, eleven strings
    /// from 144 to 187 and the bank block from 188.
    /// </summary>
    internal unsafe static MarvelSpouse* CopySpouse(MarvelSpouse* p, MarvelSpouse* A_0)
    {
        *(int*)p = *(int*)A_0;
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignDate((CDate*)((nint)p + 12), (CDate*)((nint)A_0 + 12));
        AssignDate((CDate*)((nint)p + 24), (CDate*)((nint)A_0 + 24));
        AssignDate((CDate*)((nint)p + 36), (CDate*)((nint)A_0 + 36));
        CopyEntityContacts((EntityContacts*)((nint)p + 48), (EntityContacts*)((nint)A_0 + 48));
        AssignString((ai*)((nint)p + 104), (ai*)((nint)A_0 + 104));
        AssignDate((CDate*)((nint)p + 108), (CDate*)((nint)A_0 + 108));
        AssignDate((CDate*)((nint)p + 120), (CDate*)((nint)A_0 + 120));
        AssignDate((CDate*)((nint)p + 132), (CDate*)((nint)A_0 + 132));
        AssignString((ai*)((nint)p + 144), (ai*)((nint)A_0 + 144));
        AssignString((ai*)((nint)p + 148), (ai*)((nint)A_0 + 148));
        AssignString((ai*)((nint)p + 152), (ai*)((nint)A_0 + 152));
        AssignString((ai*)((nint)p + 156), (ai*)((nint)A_0 + 156));
        AssignString((ai*)((nint)p + 160), (ai*)((nint)A_0 + 160));
        AssignString((ai*)((nint)p + 164), (ai*)((nint)A_0 + 164));
        AssignString((ai*)((nint)p + 168), (ai*)((nint)A_0 + 168));
        AssignString((ai*)((nint)p + 172), (ai*)((nint)A_0 + 172));
        AssignString((ai*)((nint)p + 176), (ai*)((nint)A_0 + 176));
        AssignString((ai*)((nint)p + 180), (ai*)((nint)A_0 + 180));
        AssignString((ai*)((nint)p + 184), (ai*)((nint)A_0 + 184));
        // The bank block comes last, and its 28 bytes bring the element to the 216-byte stride
        // CopyPersonEntity uses for spouses.
        CopyBankDetails((BankDetails*)((nint)p + 188), (BankDetails*)((nint)A_0 + 188));
        return p;
    }

    /// <summary>
    /// Copies a 148-byte partnership element. The layout is an int at 0, strings at 4 to 16,
    /// contacts at 20 to 75, dates at 76 and 88, a string at 100, dates at 104 and 116, and strings
    /// at 128 to 144.
    /// </summary>
    internal unsafe static ClientsPartnerships* CopyPartnership(ClientsPartnerships* p, ClientsPartnerships* A_0)
    {
        *(int*)p = *(int*)A_0;
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignString((ai*)((nint)p + 12), (ai*)((nint)A_0 + 12));
        AssignString((ai*)((nint)p + 16), (ai*)((nint)A_0 + 16));
        CopyEntityContacts((EntityContacts*)((nint)p + 20), (EntityContacts*)((nint)A_0 + 20));
        AssignDate((CDate*)((nint)p + 76), (CDate*)((nint)A_0 + 76));
        AssignDate((CDate*)((nint)p + 88), (CDate*)((nint)A_0 + 88));
        AssignString((ai*)((nint)p + 100), (ai*)((nint)A_0 + 100));
        AssignDate((CDate*)((nint)p + 104), (CDate*)((nint)A_0 + 104));
        AssignDate((CDate*)((nint)p + 116), (CDate*)((nint)A_0 + 116));
        AssignString((ai*)((nint)p + 128), (ai*)((nint)A_0 + 128));
        AssignString((ai*)((nint)p + 132), (ai*)((nint)A_0 + 132));
        AssignString((ai*)((nint)p + 136), (ai*)((nint)A_0 + 136));
        AssignString((ai*)((nint)p + 140), (ai*)((nint)A_0 + 140));
        AssignString((ai*)((nint)p + 144), (ai*)((nint)A_0 + 144));
        return p;
    }

    /// <summary>
    /// Copies a 52-byte sole-trade element: strings at 0 to 16, dates at 20 and 32 (each 12 bytes,
    /// ending at 44), then strings at 44 and 48.
    /// </summary>
    internal unsafe static MarvelSoleTrade* CopySoleTrade(MarvelSoleTrade* p, MarvelSoleTrade* A_0)
    {
        AssignString((ai*)p, (ai*)A_0);
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignString((ai*)((nint)p + 12), (ai*)((nint)A_0 + 12));
        AssignString((ai*)((nint)p + 16), (ai*)((nint)A_0 + 16));
        AssignDate((CDate*)((nint)p + 20), (CDate*)((nint)A_0 + 20));
        AssignDate((CDate*)((nint)p + 32), (CDate*)((nint)A_0 + 32));
        AssignString((ai*)((nint)p + 44), (ai*)((nint)A_0 + 44));
        AssignString((ai*)((nint)p + 48), (ai*)((nint)A_0 + 48));
        return p;
    }

    /// <summary>
    /// Copies a 336-byte trust record. Up to offset 104 it has the same layout as a person record:
    /// an int, strings, an int, a string, the bank block at 20 and contacts at 48. After that it
    /// holds its own strings, dates and six arrays, and the entitlement header at 316 ends the
    /// record at 336.
    /// </summary>
    internal unsafe static MarvelTrustEntity* CopyTrustEntity(MarvelTrustEntity* p, MarvelTrustEntity* rhs)
    {
        // A self-copy is skipped here as well, so copying a trust element onto itself returns p
        // untouched.
        if (rhs != p)
        {
            *(int*)p = *(int*)rhs;
            AssignString((ai*)((nint)p + 4), (ai*)((nint)rhs + 4));
            AssignString((ai*)((nint)p + 8), (ai*)((nint)rhs + 8));
            *(int*)((nint)p + 12) = *(int*)((nint)rhs + 12);
            AssignString((ai*)((nint)p + 16), (ai*)((nint)rhs + 16));
            CopyBankDetails((BankDetails*)((nint)p + 20), (BankDetails*)((nint)rhs + 20));
            CopyEntityContacts((EntityContacts*)((nint)p + 48), (EntityContacts*)((nint)rhs + 48));
            AssignString((ai*)((nint)p + 104), (ai*)((nint)rhs + 104));
            AssignString((ai*)((nint)p + 108), (ai*)((nint)rhs + 108));
            AssignString((ai*)((nint)p + 112), (ai*)((nint)rhs + 112));
            *(int*)((nint)p + 116) = *(int*)((nint)rhs + 116);
            // The string at 120 is followed by dates at 124 and 136, each taking 12 bytes, which
            // brings the next string slot to 148.
            AssignString((ai*)((nint)p + 120), (ai*)((nint)rhs + 120));
            AssignDate((CDate*)((nint)p + 124), (CDate*)((nint)rhs + 124));
            AssignDate((CDate*)((nint)p + 136), (CDate*)((nint)rhs + 136));
            AssignString((ai*)((nint)p + 148), (ai*)((nint)rhs + 148));
            AssignString((ai*)((nint)p + 152), (ai*)((nint)rhs + 152));
            AssignString((ai*)((nint)p + 156), (ai*)((nint)rhs + 156));
            AssignString((ai*)((nint)p + 160), (ai*)((nint)rhs + 160));
            // Offset 264 is where the sole-trade array header at 244 ends, so these dates sit
            // after the five array headers that start at 164.
            AssignDate((CDate*)((nint)p + 264), (CDate*)((nint)rhs + 264));
            AssignDate((CDate*)((nint)p + 276), (CDate*)((nint)rhs + 276));
            *(int*)((nint)p + 288) = *(int*)((nint)rhs + 288);
            AssignDate((CDate*)((nint)p + 292), (CDate*)((nint)rhs + 292));
            AssignDate((CDate*)((nint)p + 304), (CDate*)((nint)rhs + 304));
            int soleTradeOffset;
            int soleTradeIndex;
            int partnershipOffset;
            int partnershipIndex;
            int personOffset;
            int personIndex;
            int trusteeOffset;
            int trusteeIndex;
            int settlorOffset;
            int settlorIndex;
            int entitlementOffset;
            int entitlementIndex;
            // Entitlements here use the same 20-byte element as in a person record: a date, a
            // string and an int.
            dy* entitlements = (dy*)((nint)p + 316);
            SetSize(entitlements, *(int*)((nint)rhs + 324), -1);
            entitlementIndex = 0;
            if (0 < *(int*)((nint)rhs + 324))
            {
                entitlementOffset = 0;
                while (true)
                {
                    if (entitlementOffset >= 0 && entitlementIndex < *(int*)((nint)rhs + 316 + 8))
                    {
                        MarvelEntitlement* source = (MarvelEntitlement*)(*(int*)((nint)rhs + 316 + 4) + entitlementOffset);
                        if (entitlementIndex < *(int*)((nint)entitlements + 8))
                        {
                            MarvelEntitlement* target = (MarvelEntitlement*)(*(int*)((nint)entitlements + 4) + entitlementOffset);
                            AssignDate((CDate*)target, (CDate*)source);
                            AssignString((ai*)((nint)target + 12), (ai*)((nint)source + 12));
                            *(int*)((nint)target + 16) = *(int*)((nint)source + 16);
                            entitlementIndex = entitlementIndex + 1;
                            entitlementOffset = entitlementOffset + 20;
                            if (entitlementIndex >= *(int*)((nint)rhs + 324))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Settlor elements take 96 bytes, matching CopySettlor, whose last date at 84 ends at
            // 96.
            dz* settlors = (dz*)((nint)p + 164);
            SetSize(settlors, *(int*)((nint)rhs + 172), -1);
            settlorIndex = 0;
            if (0 < *(int*)((nint)rhs + 172))
            {
                settlorOffset = 0;
                while (true)
                {
                    if (settlorOffset >= 0 && settlorIndex < *(int*)((nint)rhs + 164 + 8))
                    {
                        if (settlorIndex < *(int*)((nint)settlors + 8))
                        {
                            CopySettlor((MarvelSettlorEntity*)(*(int*)((nint)settlors + 4) + settlorOffset), (MarvelSettlorEntity*)(*(int*)((nint)rhs + 164 + 4) + settlorOffset));
                            settlorIndex = settlorIndex + 1;
                            settlorOffset = settlorOffset + 96;
                            if (settlorIndex >= *(int*)((nint)rhs + 172))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Trustee elements take 128 bytes, matching CopyTrustee, whose last date at 116 ends
            // at 128.
            ea* trustees = (ea*)((nint)p + 184);
            SetSize(trustees, *(int*)((nint)rhs + 192), -1);
            trusteeIndex = 0;
            if (0 < *(int*)((nint)rhs + 192))
            {
                trusteeOffset = 0;
                while (true)
                {
                    if (trusteeOffset >= 0 && trusteeIndex < *(int*)((nint)rhs + 184 + 8))
                    {
                        if (trusteeIndex < *(int*)((nint)trustees + 8))
                        {
                            CopyTrustee((MarvelTrusteeEntity*)(*(int*)((nint)trustees + 4) + trusteeOffset), (MarvelTrusteeEntity*)(*(int*)((nint)rhs + 184 + 4) + trusteeOffset));
                            trusteeIndex = trusteeIndex + 1;
                            trusteeOffset = trusteeOffset + 128;
                            if (trusteeIndex >= *(int*)((nint)rhs + 192))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Person elements take 380 bytes. Each one goes through CopyPersonEntity, which may
            // copy trusts again, so deep nesting means deep recursion.
            eb* persons = (eb*)((nint)p + 204);
            SetSize(persons, *(int*)((nint)rhs + 212), -1);
            personIndex = 0;
            if (0 < *(int*)((nint)rhs + 212))
            {
                personOffset = 0;
                while (true)
                {
                    if (personOffset >= 0 && personIndex < *(int*)((nint)rhs + 204 + 8))
                    {
                        if (personIndex < *(int*)((nint)persons + 8))
                        {
                            // CopyPersonEntity makes its own same-object check on these element
                            // pointers, so equal elements are skipped inside the call.
                            CopyPersonEntity((MarvelPersonEntity*)(*(int*)((nint)persons + 4) + personOffset), (MarvelPersonEntity*)(*(int*)((nint)rhs + 204 + 4) + personOffset));
                            personIndex = personIndex + 1;
                            personOffset = personOffset + 380;
                            if (personIndex >= *(int*)((nint)rhs + 212))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Partnerships use the same 148-byte element and copy helper as in a person record,
            // here with the header at 224.
            dw* partnerships = (dw*)((nint)p + 224);
            SetSize(partnerships, *(int*)((nint)rhs + 232), -1);
            partnershipIndex = 0;
            if (0 < *(int*)((nint)rhs + 232))
            {
                partnershipOffset = 0;
                while (true)
                {
                    if (partnershipOffset >= 0 && partnershipIndex < *(int*)((nint)rhs + 224 + 8))
                    {
                        if (partnershipIndex < *(int*)((nint)partnerships + 8))
                        {
                            CopyPartnership((ClientsPartnerships*)(*(int*)((nint)partnerships + 4) + partnershipOffset), (ClientsPartnerships*)(*(int*)((nint)rhs + 224 + 4) + partnershipOffset));
                            partnershipIndex = partnershipIndex + 1;
                            partnershipOffset = partnershipOffset + 148;
                            if (partnershipIndex >= *(int*)((nint)rhs + 232))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
            // Sole trades use the same 52-byte element as in a person record, here with the header
            // at 244.
            dx* soleTrades = (dx*)((nint)p + 244);
            SetSize(soleTrades, *(int*)((nint)rhs + 252), -1);
            soleTradeIndex = 0;
            if (0 < *(int*)((nint)rhs + 252))
            {
                soleTradeOffset = 0;
                while (true)
                {
                    if (soleTradeOffset >= 0 && soleTradeIndex < *(int*)((nint)rhs + 244 + 8))
                    {
                        if (soleTradeIndex < *(int*)((nint)soleTrades + 8))
                        {
                            CopySoleTrade((MarvelSoleTrade*)(*(int*)((nint)soleTrades + 4) + soleTradeOffset), (MarvelSoleTrade*)(*(int*)((nint)rhs + 244 + 4) + soleTradeOffset));
                            soleTradeIndex = soleTradeIndex + 1;
                            soleTradeOffset = soleTradeOffset + 52;
                            if (soleTradeIndex >= *(int*)((nint)rhs + 252))
                            {
                                break;
                            }
                            continue;
                        }
                        AfxThrowInvalidArgException();
                    }
                    AfxThrowInvalidArgException();
                    break;
                }
            }
        }
        // Returns the destination whether or not the same-object check skipped the copy.
        return p;
    }

    /// <summary>
    /// Copies a 96-byte settlor element: an int at 0, strings at 4 to 20, contacts at 24 to 79, a
    /// string at 80 and a 12-byte date at 84.
    /// </summary>
    internal unsafe static MarvelSettlorEntity* CopySettlor(MarvelSettlorEntity* p, MarvelSettlorEntity* A_0)
    {
        *(int*)p = *(int*)A_0;
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignString((ai*)((nint)p + 12), (ai*)((nint)A_0 + 12));
        AssignString((ai*)((nint)p + 16), (ai*)((nint)A_0 + 16));
        AssignString((ai*)((nint)p + 20), (ai*)((nint)A_0 + 20));
        CopyEntityContacts((EntityContacts*)((nint)p + 24), (EntityContacts*)((nint)A_0 + 24));
        AssignString((ai*)((nint)p + 80), (ai*)((nint)A_0 + 80));
        AssignDate((CDate*)((nint)p + 84), (CDate*)((nint)A_0 + 84));
        return p;
    }

    /// <summary>
    /// Copies a 128-byte trustee element: an int at 0, nine strings at 4 to 36, contacts at 40 to
    /// 95, an int at 96, a string at 100, and dates at 104 and 116.
    /// </summary>
    internal unsafe static MarvelTrusteeEntity* CopyTrustee(MarvelTrusteeEntity* p, MarvelTrusteeEntity* A_0)
    {
        *(int*)p = *(int*)A_0;
        AssignString((ai*)((nint)p + 4), (ai*)((nint)A_0 + 4));
        AssignString((ai*)((nint)p + 8), (ai*)((nint)A_0 + 8));
        AssignString((ai*)((nint)p + 12), (ai*)((nint)A_0 + 12));
        AssignString((ai*)((nint)p + 16), (ai*)((nint)A_0 + 16));
        AssignString((ai*)((nint)p + 20), (ai*)((nint)A_0 + 20));
        AssignString((ai*)((nint)p + 24), (ai*)((nint)A_0 + 24));
        AssignString((ai*)((nint)p + 28), (ai*)((nint)A_0 + 28));
        AssignString((ai*)((nint)p + 32), (ai*)((nint)A_0 + 32));
        AssignString((ai*)((nint)p + 36), (ai*)((nint)A_0 + 36));
        CopyEntityContacts((EntityContacts*)((nint)p + 40), (EntityContacts*)((nint)A_0 + 40));
        *(int*)((nint)p + 96) = *(int*)((nint)A_0 + 96);
        AssignString((ai*)((nint)p + 100), (ai*)((nint)A_0 + 100));
        AssignDate((CDate*)((nint)p + 104), (CDate*)((nint)A_0 + 104));
        AssignDate((CDate*)((nint)p + 116), (CDate*)((nint)A_0 + 116));
        return p;
    }
}
