/*
 * Tests native import helpers on raw blocks from Module1.@new: property-type lookups, copies of
 * income, period and ARN items, archive round trips of item-pointer arrays, date ordering with a
 * half-second tolerance, data-list iteration, and GCHandle slots that hold managed handlers for
 * native code. NewIncomeItem, NewPeriodItem and NewArnItem build items at fixed offsets, and Texts
 * and Elements read them back as strings and raw ints. Archive tests store first, call
 * ArchiveLoad, then read in the same order and destroy the archive.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ATL;
using CtrlEx;
using DSERV;
using OnvioAccountsImport;
using OnvioMTDBridge;
using Xunit;
using IncomeItem = COnvioAccountsImport.COnvioAccountsIncomeItem;
using PeriodItem = COnvioAccountsImportPeriodItem;

namespace Marvel.Tests
{
    public class OnvioImportTests
    {
        /// <summary>
        /// Half a second as a fraction of a day; dates 0.8 of it apart count as equal, 1.2 of it
        /// apart do not.
        /// </summary>
        private const double HalfSecond = 0.5 / 86400.0;

        [DllImport("native")]
        private static extern unsafe CArchive* ArchiveCreate(int loading);

        [DllImport("native")]
        private static extern unsafe void ArchiveLoad(CArchive* ar);

        [DllImport("native")]
        private static extern unsafe void ArchiveDestroy(CArchive* ar);

        [DllImport("native")]
        private static extern unsafe CDataList* DataListCreate(int count);

        /// <summary>
        /// Type 5 has no mapping and yields an empty code and description.
        /// </summary>
        [Theory]
        [InlineData(2, "GBFURNISHEDHOLIDAYLETTINGS", "Furnished Holiday Lettings (UK Business)")]
        [InlineData(8, "GBRENTALPROPERTIES", "Rental Properties (UK Business)")]
        [InlineData(5, "", "")]
        public void PropertyTypeGivesItsOnvioCodeAndDescription(short propertyType, string code, string description)
        {
            Assert.Equal(code, Module1.GetOnvioPropertyType(propertyType));
            Assert.Equal(description, Module1.GetOnvioPropertyTypeFullDescription(propertyType));
        }

        [Fact]
        public unsafe void ItemsAreCopiedAndAssignedFieldByField()
        {
            // Copy-construction into a fresh block and assignment over a different item must both
            // give type 7 and the two amounts at offsets 8 and 40.
            var income = NewIncomeItem(7, 120.5, -30.25);
            foreach (var item in new[] { (nint)Module1.CopyConstructIncomeItem((IncomeItem*)Module1.@new(72), income), (nint)Module1.AssignIncomeItem(NewIncomeItem(1, 1.0, 2.0), income) })
            {
                Assert.Equal(7, *(int*)item);
                Assert.Equal(120.5, ((CAmt*)(item + 8))->m_value);
                Assert.Equal(-30.25, ((CAmt*)(item + 40))->m_value);
            }
            var period = NewPeriodItem(45022.0, 45387.0);
            foreach (var item in new[] { Module1.CopyConstructPeriodItem((PeriodItem*)Module1.@new(24), period), Module1.AssignPeriodItem(NewPeriodItem(1.0, 2.0), period) })
            {
                Assert.Equal(45022.0, item->m_dtStart.m_dt);
                Assert.Equal(45387.0, item->m_dtEnd.m_dt);
            }
            var arn = NewArnItem("ARN001", "Agent", "Ref", "Active");
            var arnCopies = new[] { Module1.CopyConstructArnItem((COnvioARNItem*)Module1.@new(16), arn), Module1.AssignArnItem(NewArnItem("a", "b", "c", "d"), arn) };
            // Releases the source's second string after copying; both copies must still read
            // Agent.
            Module1.DestroyString((ai*)arn + 1);
            foreach (var item in arnCopies)
            {
                Assert.Equal(new[] { "ARN001", "Agent", "Ref", "Active" }, Texts(item));
            }
        }

        [Fact]
        public unsafe void CallbackInterfaceCopyGivesTheItemBackUnchanged()
        {
            var source = (COnvioMTDCallbackIntr*)Module1.@new(4);
            source->vfptr = 0x1234;
            var item = (COnvioMTDCallbackIntr*)Module1.@new(4);
            item->vfptr = 0x5678;
            // The copy returns its target but keeps the target's own vfptr, 0x5678, not the
            // source's.
            Assert.True(Module1.CopyCallbackInterface(item, source) == item);
            Assert.Equal(0x5678, item->vfptr);
        }

        [Fact]
        public unsafe void StoredItemArraysLoadBackWithTheirCountsAndElements()
        {
            // Each array is a 20-byte header whose data, after SetSize, holds one 32-bit item
            // pointer per element.
            var income = (IncomeItemArray*)Module1.@new(20);
            Module1.SetSize(income, 2, -1);
            var periods = (PeriodItemArray*)Module1.@new(20);
            Module1.SetSize(periods, 1, -1);
            var arns = (ArnItemArray*)Module1.@new(20);
            Module1.SetSize(arns, 2, -1);
            Marshal.Copy(new[] { (int)(nint)NewIncomeItem(1, 10.0, 0.0), (int)(nint)NewIncomeItem(2, 20.0, 0.0) }, 0, (IntPtr)income->m_pData, 2);
            Marshal.Copy(new[] { (int)(nint)NewPeriodItem(45000.0, 45365.0) }, 0, (IntPtr)periods->m_pData, 1);
            Marshal.Copy(new[] { (int)(nint)NewArnItem("ARN0"), (int)(nint)NewArnItem("ARN1") }, 0, (IntPtr)arns->m_pData, 2);
            // The three arrays are stored, the archive switched to reading, and loaded in the same
            // order they were stored.
            var archive = ArchiveCreate(0);
            Module1.SerializeIncomeItemArray(income, archive);
            Module1.SerializePeriodItemArray(periods, archive);
            Module1.SerializeArnItemArray(arns, archive);
            ArchiveLoad(archive);
            var loadedIncome = (IncomeItemArray*)Module1.@new(20);
            var loadedPeriods = (PeriodItemArray*)Module1.@new(20);
            var loadedArns = (ArnItemArray*)Module1.@new(20);
            Module1.SerializeIncomeItemArray(loadedIncome, archive);
            Module1.SerializePeriodItemArray(loadedPeriods, archive);
            Module1.SerializeArnItemArray(loadedArns, archive);
            ArchiveDestroy(archive);
            // Elements compares raw words, so each loaded array must hold the same count and the
            // same item addresses as the stored one.
            Assert.Equal(Elements(income->m_pData, 2), Elements(loadedIncome->m_pData, loadedIncome->m_nSize));
            Assert.Equal(Elements(periods->m_pData, 1), Elements(loadedPeriods->m_pData, loadedPeriods->m_nSize));
            Assert.Equal(Elements(arns->m_pData, 2), Elements(loadedArns->m_pData, loadedArns->m_nSize));
            // Reads through the loaded second pointer to reach the item holding ARN1.
            Assert.Equal("ARN1", Texts((COnvioARNItem*)((int*)(nint)loadedArns->m_pData)[1])[0]);
        }

        [Fact]
        public unsafe void LoadingMoreItemsThanTheArchiveHoldsRaisesAnArchiveException()
        {
            var archive = ArchiveCreate(0);
            // A count of 3 with no items after it; loading runs out of data and must throw with
            // cause 3.
            Module1.ArchiveWriteCount(archive, 3);
            ArchiveLoad(archive);
            var periods = (PeriodItemArray*)Module1.@new(20);
            var exception = Assert.Throws<CArchiveException>(() => Module1.SerializePeriodItemArray(periods, archive));
            ArchiveDestroy(archive);
            Assert.Equal(3, exception.Cause);
        }

        [Fact]
        public unsafe void StoringACountWithNoElementsRaisesAnInvalidArgument()
        {
            var arns = (ArnItemArray*)Module1.@new(20);
            // The count claims one element while m_pData stays as the fresh block left it; storing
            // must throw CInvalidArgException.
            arns->m_nSize = 1;
            var archive = ArchiveCreate(0);
            Assert.Throws<CInvalidArgException>(() => Module1.SerializeArnItemArray(arns, archive));
            ArchiveDestroy(archive);
        }

        [Theory]
        [InlineData(1.0, 0, 2.0, 0, true, false, false)]
        [InlineData(1.0, 0, 1.0 + 0.8 * HalfSecond, 0, true, true, false)]
        [InlineData(1.0, 0, 1.0 + 1.2 * HalfSecond, 0, true, false, false)]
        [InlineData(-1.25, 0, -1.5, 0, true, false, false)]
        [InlineData(-0.5, 0, 0.25, 0, false, false, true)]
        [InlineData(1.0, 1, 1.0, 1, false, false, false)]
        [InlineData(1.0, 2, 1.0, 2, false, true, false)]
        [InlineData(1.0, 0, 2.0, 2, false, false, false)]
        public unsafe void DatesCompareInTimeOrder(double left, int leftStatus, double right, int rightStatus, bool before, bool equal, bool after)
        {
            // -0.5 lies 12 hours into day 0 and 0.25 six hours in, so -0.5 comes after; both
            // status 1 gives all false, both status 2 compare equal, and a valid date against
            // status 2 gives all false.
            var dates = (COleDateTime*)Module1.@new(24);
            dates[0].m_dt = left;
            dates[0].m_status = leftStatus;
            dates[1].m_dt = right;
            dates[1].m_status = rightStatus;
            Assert.Equal(before, Module1.DateIsBefore(&dates[0], &dates[1]));
            Assert.Equal(equal, Module1.DateEquals(&dates[0], &dates[1]));
            Assert.Equal(after, Module1.DateIsAfter(&dates[0], &dates[1]));
        }

        [Fact]
        public unsafe void DataListIteratorWalksEveryRecordFromTheFirstEachTime()
        {
            var list = DataListCreate(3);
            var iterator = (CDataListItr*)Module1.@new(8);
            for (int pass = 0; pass < 2; pass++)
            {
                // Resetting m_pList and m_bFirst before each pass restarts the walk at the first
                // record, so both passes count all three.
                iterator->m_pList = (int)(nint)list;
                iterator->m_bFirst = 1;
                int records = 0;
                while (Module1.DataListIteratorNext(iterator))
                {
                    records++;
                }
                Assert.Equal(3, records);
            }
        }

        [Fact]
        public unsafe void MtdProcessorHandleGivesTheProcessorUntilFreed()
        {
            var processor = new OnvioMTDBridgeProcessor();
            var root = (MtdProcessorRoot*)Module1.@new(4);
            // Creation stores a GCHandle for the processor in root->handle and returns root.
            Assert.True(Module1.CreateMtdProcessorHandle(root, processor) == root);
            Assert.Same(processor, Module1.GetMtdProcessor(root));
            Assert.Same(processor, Module1.AccessMtdProcessor(root));
            // The handle is copied before freeing, since FreeMtdProcessor zeroes the stored word;
            // the copy's target must then be null.
            var handle = GCHandle.FromIntPtr((IntPtr)root->handle);
            Module1.FreeMtdProcessor(root);
            Assert.Equal(0, root->handle);
            Assert.Null(handle.Target);
        }

        [Fact]
        public unsafe void EveryHandlerHolderGivesItsTargetAndIsFreed()
        {
            object[] targets =
            {
                new PropertyBusinessImportHandler(), new DPTOnvioPropertyListCallbackHandler(),
                new SoleTradeIncomeStatementImportHandler(), new SoleTradeIncomeStatementRequest(),
                new SoleTradeIncomeStatementRequestReferenceCode(), new OnvioAccountsImportProcessor(),
                new AccountingPeriodsImportHandler(), new DPTOnvioAccountsCallbackHandler()
            };
            // Eight 4-byte slots, one GCHandle per target, in the order the getters and frees
            // below use.
            var slots = (int*)Module1.@new(32);
            for (int i = 0; i < targets.Length; i++)
            {
                slots[i] = (int)GCHandle.ToIntPtr(GCHandle.Alloc(targets[i]));
            }
            Assert.Same(targets[0], Module1.GetPropertyHandler((PropertyHandlerRoot*)&slots[0]));
            Assert.Same(targets[0], Module1.AccessPropertyHandler((PropertyHandlerRoot*)&slots[0]));
            Assert.Same(targets[1], Module1.GetPropertyListCallback((PropertyListCallbackRoot*)&slots[1]));
            Assert.Same(targets[2], Module1.GetSoleTradeHandler((SoleTradeHandlerRoot*)&slots[2]));
            Assert.Same(targets[2], Module1.AccessSoleTradeHandler((SoleTradeHandlerRoot*)&slots[2]));
            Assert.Same(targets[3], Module1.GetSoleTradeRequest((SoleTradeRequestRoot*)&slots[3]));
            Assert.Same(targets[4], Module1.GetSoleTradeReferenceCode((SoleTradeReferenceCodeRoot*)&slots[4]));
            Assert.Same(targets[4], Module1.AccessSoleTradeReferenceCode((SoleTradeReferenceCodeRoot*)&slots[4]));
            Assert.Same(targets[5], Module1.GetImportProcessor((ImportProcessorRoot*)&slots[5]));
            Assert.Same(targets[6], Module1.GetAccountingPeriodsHandler((AccountingPeriodsHandlerRoot*)&slots[6]));
            Assert.Same(targets[7], Module1.GetAccountsCallback((AccountsCallbackRoot*)&slots[7]));
            Module1.FreePropertyHandler((PropertyHandlerRoot*)&slots[0]);
            Module1.FreePropertyListCallback((PropertyListCallbackRoot*)&slots[1]);
            Module1.FreeSoleTradeHandler((SoleTradeHandlerRoot*)&slots[2]);
            Module1.FreeSoleTradeRequest((SoleTradeRequestRoot*)&slots[3]);
            Module1.FreeSoleTradeReferenceCode((SoleTradeReferenceCodeRoot*)&slots[4]);
            Module1.FreeImportProcessor((ImportProcessorRoot*)&slots[5]);
            Module1.FreeAccountingPeriodsHandler((AccountingPeriodsHandlerRoot*)&slots[6]);
            Module1.FreeAccountsCallback((AccountsCallbackRoot*)&slots[7]);
            // Every Free call must zero its slot, so all eight words read back as 0.
            Assert.Equal(new int[8], Elements((int)(nint)slots, 8));
        }

        [Fact]
        public unsafe void FreeCharBufferGivesTheBufferBackToTheHeap()
        {
            var buffer = (msclr.interop.details.char_buffer*)Module1.@new(4);
            var text = Module1.NewArray(40);
            buffer->buffer = (int)(nint)text;
            Module1.FreeCharBuffer(buffer);
            // Getting the same 40-byte address back from NewArray is taken as proof that
            // FreeCharBuffer released it.
            var next = Module1.NewArray(40);
            Assert.True(next == text);
            Module1.DeleteArray(next);
        }

        /// <summary>
        /// Income items are 72 bytes: type at offset 0 and two CAmt values at 8 and 40.
        /// </summary>
        private static unsafe IncomeItem* NewIncomeItem(int type, double first, double second)
        {
            var item = (IncomeItem*)Module1.@new(72);
            item->m_nType = type;
            Module1.ConstructAmount((CAmt*)((nint)item + 8), first);
            Module1.ConstructAmount((CAmt*)((nint)item + 40), second);
            return item;
        }

        /// <summary>
        /// Only the two date doubles are set; their status words stay as the block left them.
        /// </summary>
        private static unsafe PeriodItem* NewPeriodItem(double start, double end)
        {
            var item = (PeriodItem*)Module1.@new(24);
            item->m_dtStart.m_dt = start;
            item->m_dtEnd.m_dt = end;
            return item;
        }

        /// <summary>
        /// Each text goes to the next 4-byte CString slot; with fewer than four, as
        /// NewArnItem("ARN0"), the remaining slots are not written.
        /// </summary>
        private static unsafe COnvioARNItem* NewArnItem(params string[] texts)
        {
            var item = (COnvioARNItem*)Module1.@new(16);
            for (int i = 0; i < texts.Length; i++)
            {
                fixed (byte* ansi = Encoding.ASCII.GetBytes(texts[i] + "\0"))
                {
                    Module1.AssignString((ai*)item + i, (sbyte*)ansi);
                }
            }
            return item;
        }

        /// <summary>
        /// Always reads all four slots, whatever the item was built with.
        /// </summary>
        private static unsafe string[] Texts(COnvioARNItem* item)
        {
            var texts = new string[4];
            for (int i = 0; i < 4; i++)
            {
                texts[i] = new string(Module1.GetAnsiBuffer((CSimpleString*)((ai*)item + i)));
            }
            return texts;
        }

        /// <summary>
        /// Copies count 32-bit words starting at the given address.
        /// </summary>
        private static unsafe int[] Elements(int data, int count)
        {
            var elements = new int[count];
            Marshal.Copy((IntPtr)data, elements, 0, count);
            return elements;
        }
    }
}
