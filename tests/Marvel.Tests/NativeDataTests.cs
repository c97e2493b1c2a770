/*
 * Exercises native entity, array, archive, date, allocator and string routines directly on raw
 * memory. Native hands out blocks from the native allocator, writes CString slots and walks the
 * entity layouts, and the tests drive Module1 calls against those blocks. Fill and Compare share
 * the Arrays and Dates tables and the static count, so every string and date Fill writes is
 * distinct and Compare can tell a deep copy from a shared one. Archive tests store first, call
 * ArchiveLoad, then read the same archive back in the same order. Addresses are held as int
 * throughout, which only fits a 32-bit process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ATL;
using Xunit;

namespace Marvel.Tests
{
    // Arena blocks, CString slots, archives; a deep fill and compare over the entity layouts
    internal static unsafe class Native
    {
        /// <summary>
        /// Every caller passes 0 here and stores into the archive; ArchiveLoad then makes the
        /// following Serialize calls read back what was stored.
        /// </summary>
        [DllImport("native")] internal static extern CArchive* ArchiveCreate(int loading);
        [DllImport("native")] internal static extern void ArchiveLoad(CArchive* ar);

        // element size -> pairs { offset, element size } of the CArrays it holds
        static readonly Dictionary<int, int[]> Arrays = new Dictionary<int, int[]>
        {
            [380] = new[] { 188, 216, 208, 12, 228, 336, 248, 308, 268, 148, 288, 52, 360, 20 },
            [336] = new[] { 164, 96, 184, 128, 204, 380, 224, 148, 244, 52, 316, 20 },
            [308] = new[] { 156, 128, 176, 380, 196, 148, 216, 52, 288, 20 },
            [232] = new[] { 84, 380, 104, 336, 124, 308, 144, 148, 164, 148 },
        };
        // element size -> offsets of the CDates it holds
        static readonly Dictionary<int, int[]> Dates = new Dictionary<int, int[]>
        {
            [148] = new[] { 76, 88, 104, 116 },
            [232] = new[] { 184, 196 },
        };
        /// <summary>
        /// Feeds every text and date Fill writes; it only grows, so values stay distinct across
        /// nested elements and across tests in the same run.
        /// </summary>
        static int count;

        /// <summary>
        /// Memory comes from Module1.@new, so the address is native memory that never moves and
        /// needs no pinning; the size is reinterpreted as uint.
        /// </summary>
        internal static byte* Block(int size) => (byte*)Module1.@new((uint)size);
        /// <summary>
        /// The text is encoded as ASCII with an explicit terminating NUL and pinned only for the
        /// AssignString call; characters outside ASCII become '?'.
        /// </summary>
        internal static void Set(void* slot, string text)
        {
            fixed (byte* ansi = Encoding.ASCII.GetBytes(text + "\0")) Module1.AssignString((ai*)slot, (sbyte*)ansi);
        }
        internal static string Text(void* slot) => new string(Module1.GetAnsiBuffer((CSimpleString*)slot));
        /// <summary>
        /// Takes an address as int and compares the word just before it with a fixed marker; the
        /// tests read a false result as proof that native code released the block.
        /// </summary>
        internal static bool Live(int block) => *(uint*)(block - 4) == 0xA11CA7ED;
        /// <summary>
        /// An array header is read as ints: its second word is the data pointer and its third the
        /// element count, while ArrayAt treats the whole header as 20 bytes.
        /// </summary>
        internal static byte* Data(void* array) => (byte*)*((int*)array + 1);
        internal static int Size(void* array) => *((int*)array + 2);

        /// <summary>
        /// Returns the index of the {offset, element size} pair whose 20-byte header covers offset,
        /// or -1 when size has no arrays or none covers it; for size 380, offset 196 falls in
        /// 188..207 and gives 0, so Arrays[380][1] = 216 is the element size.
        /// </summary>
        static int ArrayAt(int size, int offset)
        {
            int[] arrays;
            for (int i = 0; Arrays.TryGetValue(size, out arrays) && i < arrays.Length; i += 2)
                if (offset >= arrays[i] && offset < arrays[i] + 20) return i;
            return -1;
        }

        // a distinct date in each partnership date (a day in 2017: its low word, read as a CString, points at
        // page 0), a distinct string in every other slot (ints too), one element in each array
        internal static void Fill(byte* e, int size, int depth = 0)
        {
            for (int offset = 0, a; offset < size; offset += 4)
                if (Dates.ContainsKey(size) && Array.IndexOf(Dates[size], offset) >= 0)
                {
                    *(long*)(e + offset) = 0x40E5000000000000 + ++count;
                    // Together with the loop's own step this moves 12 bytes past the date, so the
                    // word after the double is left as the block had it.
                    offset += 8;
                }
                else if ((a = ArrayAt(size, offset)) < 0)
                    if (size == 12 && offset == 0) *(short*)e = 2019; else Set(e + offset, "t" + ++count);
                else if (depth < 2 && offset == Arrays[size][a])
                {
                    // Only the header's first word reaches this branch; its other 16 bytes are
                    // skipped. The depth limit stops the recursion, since a 380 element holds 336
                    // elements that hold 380 elements again, and at depth 2 arrays stay as
                    // allocated.
                    Module1.ArraySetSize(e + offset, 1, -1, Arrays[size][a + 1], null);
                    Fill(Data(e + offset), Arrays[size][a + 1], depth + 1);
                }
        }

        // each slot equal or a string of the same text, arrays element by element; collects the copy's strings
        internal static List<int> Compare(byte* copy, byte* source, int size, List<int> strings = null)
        {
            // One list is threaded through the recursion, so strings found in nested elements land
            // in the caller's list.
            strings = strings ?? new List<int>();
            // Header words other than the first are skipped, and matching words are accepted as
            // they are; a word that differs is taken as a string that must hold the same text, so
            // a pointer shared with the source is never recorded.
            for (int offset = 0, a; offset < size; offset += 4)
                if ((a = ArrayAt(size, offset)) >= 0 && offset == Arrays[size][a])
                {
                    // Counts must match before elements are compared at the pair's stride, e.g.
                    // 216 bytes apart for the spouses in a 380 entity.
                    Assert.Equal(Size(source + offset), Size(copy + offset));
                    for (int i = 0, s = Arrays[size][a + 1]; i < Size(source + offset); i++)
                        Compare(Data(copy + offset) + i * s, Data(source + offset) + i * s, s, strings);
                }
                else if (a < 0 && *(int*)(copy + offset) != *(int*)(source + offset))
                {
                    Assert.Equal(Text(source + offset), Text(copy + offset));
                    // Recorded so the caller can check, after destroying the copy, that this
                    // buffer is no longer live.
                    strings.Add(*(int*)(copy + offset));
                }
            return strings;
        }
    }

    public unsafe class NativeDataTests
    {
        static byte* Block(int size) => Native.Block(size);

        /// <summary>
        /// The size picks the copy and destroy calls; the copy target is never filled, so Compare
        /// passes only if the copy writes every slot and nested array. Size 76 has no table entry
        /// and gets strings alone.
        /// </summary>
        [Theory]
        [InlineData(380)] [InlineData(336)] [InlineData(308)] [InlineData(232)] [InlineData(76)]
        public void AnEntityCopiesDeepAndItsDestructorFreesAll(int size)
        {
            byte* source = Block(size), copy = Block(size);
            Native.Fill(source, size);
            if (size == 380) Module1.CopyPersonEntity((MarvelPersonEntity*)copy, (MarvelPersonEntity*)source);
            if (size == 336) Module1.CopyTrustEntity((MarvelTrustEntity*)copy, (MarvelTrustEntity*)source);
            if (size == 308) Module1.AssignEstateEntity((MarvelEstateEntity*)copy, (MarvelEstateEntity*)source);
            if (size == 232) Module1.AssignPartnershipEntity((MarvelPartnershipEntity*)copy, (MarvelPartnershipEntity*)source);
            if (size == 76) Module1.CopyPracticeEntity((MarvelPracticeEntity*)copy, (MarvelPracticeEntity*)source);
            // Compare has to run before the destructor because it reads the copy's strings and
            // arrays.
            List<int> strings = Native.Compare(copy, source, size);
            if (size == 380) Module1.DestroyPersonEntity((MarvelPersonEntity*)copy);
            if (size == 336) Module1.DestroyTrustEntity((MarvelTrustEntity*)copy);
            if (size == 308) Module1.DestroyEstateEntity((MarvelEstateEntity*)copy);
            if (size == 232) Module1.DestroyPartnershipEntity((MarvelPartnershipEntity*)copy);
            if (size == 76) Module1.DestroyPracticeEntity((MarvelPracticeEntity*)copy);
            Assert.All(strings, s => Assert.False(Native.Live(s)));
        }

        [Theory]
        [InlineData(216)] [InlineData(336)] [InlineData(308)] [InlineData(148)]
        [InlineData(52)] [InlineData(96)] [InlineData(128)] [InlineData(380)]
        public void AddElementAppendsACopyAndRefusesANegativeSize(int size)
        {
            // The element is filled at depth 1, so its own arrays get one element each, but those
            // elements' arrays stay empty.
            byte* array = Block(20), element = Block(size);
            Native.Fill(element, size, 1);
            Func<int> add = () => size switch
            {
                216 => Module1.AddElement((dr*)array, (MarvelSpouse*)element),
                336 => Module1.AddElement((du*)array, (MarvelTrustEntity*)element),
                308 => Module1.AddElement((dv*)array, (MarvelEstateEntity*)element),
                148 => Module1.AddElement((dw*)array, (ClientsPartnerships*)element),
                52 => Module1.AddElement((dx*)array, (MarvelSoleTrade*)element),
                96 => Module1.AddElement((dz*)array, (MarvelSettlorEntity*)element),
                128 => Module1.AddElement((ea*)array, (MarvelTrusteeEntity*)element),
                _ => Module1.AddElement((eb*)array, (MarvelPersonEntity*)element),
            };
            // C# evaluates left to right, so the first add returns index 0, the second 1, and
            // their sum is 1.
            Assert.Equal(1, add() + add());
            // The second element starts size bytes into the data and must match the source
            // element.
            Native.Compare(Native.Data(array) + size, element, size);
            *((int*)array + 2) = -1;
            // With the count word forced to -1 just above, the add must throw instead of
            // appending.
            Assert.Throws<CInvalidArgException>(() => add());
        }

        [Fact]
        public void ArraysGrowToAnIndexRemoveAndAppend()
        {
            byte* strings = Block(20), text = Block(4), entitlements = Block(20), entitlement = Block(20), excluded = Block(20);
            Native.Set(text, "a");
            Module1.AddString((er*)strings, (ai*)text);
            Native.Set(text, "b");
            Assert.Equal(1, Module1.AddString((er*)strings, (ai*)text));
            // The raw buffer pointer of element 1, the first "b", kept to check it is released
            // once removed.
            int b = *((int*)Native.Data(strings) + 1);
            Module1.SetStringAtGrow((er*)strings, 4, (ai*)text);
            // SetStringAtGrow made the array a, b, empty, empty, b; removing two from index 1
            // leaves a, empty, b, joined as "a||b".
            Module1.RemoveStringsAt((er*)strings, 1, 2);
            Assert.Equal("a||b", string.Join("|", Native.Text(Native.Data(strings)), Native.Text(Native.Data(strings) + 4), Native.Text(Native.Data(strings) + 8)));
            Assert.False(Native.Live(b));
            byte* values = Block(20), numbers = Block(20);
            // The slot's buffer word is passed as a plain char pointer; the two adds return 0 and
            // 1.
            Assert.Equal(1, Module1.AddStringElement((fe*)values, (sbyte*)*(int*)text) + Module1.AddStringElement((fe*)values, (sbyte*)*(int*)text));
            // Size 20 has no table entries, so all five words get strings.
            Native.Fill(entitlement, 20);
            // Index 2 puts the 20-byte element 40 bytes into the data; below, the 8-byte excluded
            // entry at index 1 sits 8 bytes in and matches the first 8 bytes of the same source.
            Module1.SetEntitlementAtGrow((dy*)entitlements, 2, (MarvelEntitlement*)entitlement);
            Native.Compare(Native.Data(entitlements) + 40, entitlement, 20);
            Module1.SetExcludedEntityAtGrow((eo*)excluded, 1, (ExludedEntities*)entitlement);
            Native.Compare(Native.Data(excluded) + 8, entitlement, 8);
            // numbers already holds two elements, so AppendArray returns 2, where the three string
            // words start, and element 2 must equal strings[0].
            Module1.ArraySetSize(numbers, 2, -1, 4, null);
            Assert.Equal(2, Module1.AppendArray((ff*)numbers, (ff*)strings));
            Assert.Equal(*(int*)Native.Data(strings), *((int*)Native.Data(numbers) + 2));
            // strings holds three elements, so index 2 with count 2 runs past the end; negative
            // indexes, that overrun and appending an array to itself must each throw
            // CInvalidArgException.
            Assert.All(new Action[]
            {
                () => Module1.SetStringAtGrow((er*)strings, -1, (ai*)text), () => Module1.SetEntitlementAtGrow((dy*)strings, -1, null),
                () => Module1.SetExcludedEntityAtGrow((eo*)strings, -1, null), () => Module1.RemoveStringsAt((er*)strings, -1, 1),
                () => Module1.RemoveStringsAt((er*)strings, 2, 2), () => Module1.AppendArray((ff*)strings, (ff*)strings),
            }, call => Assert.Throws<CInvalidArgException>(call));
        }

        delegate void Serializer(byte* array, CArchive* ar);

        /// <summary>
        /// The last five entries serialize exactly two elements stored at the block itself, with no
        /// array header.
        /// </summary>
        static readonly Dictionary<string, Serializer> Serializers = new Dictionary<string, Serializer>
        {
            ["spouses"] = (a, ar) => Module1.SerializeArray((dr*)a, ar), ["taxYearSpouses"] = (a, ar) => Module1.SerializeArray((ds*)a, ar),
            ["trusts"] = (a, ar) => Module1.SerializeArray((du*)a, ar), ["estates"] = (a, ar) => Module1.SerializeArray((dv*)a, ar),
            ["partnerships"] = (a, ar) => Module1.SerializeArray((dw*)a, ar), ["soleTrades"] = (a, ar) => Module1.SerializeArray((dx*)a, ar),
            ["entitlements"] = (a, ar) => Module1.SerializeArray((dy*)a, ar), ["settlors"] = (a, ar) => Module1.SerializeArray((dz*)a, ar),
            ["trustees"] = (a, ar) => Module1.SerializeArray((ea*)a, ar), ["persons"] = (a, ar) => Module1.SerializeArray((eb*)a, ar),
            ["go"] = (a, ar) => Module1.SerializeArray((go*)a, ar), ["dq"] = (a, ar) => Module1.SerializeArray((dq*)a, ar),
            ["ff"] = (a, ar) => Module1.SerializeArray((ff*)a, ar), ["eo"] = (a, ar) => Module1.SerializeExcludedEntities((eo*)a, ar),
            ["fe"] = (a, ar) => Module1.SerializeValueArray((fe*)a, ar), ["er"] = (a, ar) => Module1.SerializeStringArray((er*)a, ar),
            ["short"] = (e, ar) => Module1.SerializeElements(ar, (short*)e, 2), ["bool"] = (e, ar) => Module1.SerializeBoolElements(ar, (bool*)e, 2),
            ["int"] = (e, ar) => Module1.SerializeIntElements(ar, (int*)e, 2),
            ["id"] = (e, ar) => Module1.SerializeElements(ar, (CMarvelTaxyID*)e, 2),
            ["type"] = (e, ar) => Module1.SerializeElements(ar, (MarvelClientType*)e, 2),
        };

        // an array (element size) or 2 bare elements (-element size); CString arrays compare by text
        [Theory]
        [InlineData("spouses", 216)] [InlineData("taxYearSpouses", 12)] [InlineData("trusts", 336)] [InlineData("estates", 308)]
        [InlineData("partnerships", 148)] [InlineData("soleTrades", 52)] [InlineData("entitlements", 20)] [InlineData("settlors", 96)]
        [InlineData("trustees", 128)] [InlineData("persons", 380)] [InlineData("go", 4)] [InlineData("dq", 4)]
        [InlineData("ff", 4)] [InlineData("eo", 8)] [InlineData("fe", 4)] [InlineData("er", 4)] [InlineData("short", -2)]
        [InlineData("bool", -1)] [InlineData("int", -4)] [InlineData("id", -8)] [InlineData("type", -4)]
        public void StoredThenLoadedIsTheSameAndAShortReadThrows(string name, int size)
        {
            // A positive size means an array with that element size, a negative one two bare
            // elements; fe and er hold CString slots and are compared by text.
            bool text = name == "fe" || name == "er", array = size > 0;
            size = Math.Abs(size);
            // 2 * size + 20 bytes fits either two bare elements or a 20-byte header.
            byte* source = Block(2 * size + 20), target = Block(2 * size + 20);
            if (array) Module1.ArraySetSize(source, 2, -1, size, null);
            byte* data = array ? Native.Data(source) : source;
            // Bytes run 1 to 251 and are never 0, so a load that leaves zeroes cannot pass; text
            // slots get s0 and s1, each written four times.
            for (int i = 0; i < 2 * size; i++)
                if (text) Native.Set(data + i / 4 * 4, "s" + i / 4); else data[i] = (byte)(i % 251 + 1);
            CArchive* archive = Native.ArchiveCreate(0);
            Serializers[name](source, archive);
            Native.ArchiveLoad(archive);
            Serializers[name](target, archive);
            byte* loaded = array ? Native.Data(target) : target;
            for (int i = 0; i < 2 * size; i += text ? 4 : 1)
                Assert.Equal(text ? Native.Text(data + i) : data[i].ToString(), text ? Native.Text(loaded + i) : loaded[i].ToString());
            // The second archive holds only a count of 2 for arrays, or nothing for bare elements,
            // so reading runs out and must throw with cause 3.
            CArchive* shortArchive = Native.ArchiveCreate(0);
            if (array) Module1.ArchiveWriteCount(shortArchive, 2);
            Native.ArchiveLoad(shortArchive);
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => Serializers[name](Block(2 * size + 20), shortArchive)).Cause);
        }

        [Theory]
        [InlineData(0, "10000")] [InlineData(4, "01000")] [InlineData(5, "00100")]
        [InlineData(1, "00010")] [InlineData(2, "00001")] [InlineData(6, "00000")]
        public void ATaxyIdIsBuiltCopiedComparedAndTellsItsType(int type, string expected)
        {
            CMarvelTaxyID* id = Module1.ConstructTaxyID((CMarvelTaxyID*)Block(8)), other = (CMarvelTaxyID*)Block(8);
            Assert.Equal(MarvelClientType.None, Module1.GetTaxyIDType(id));
            Module1.ConstructTaxyID(other, (MarvelClientType)type, 42);
            // The difference is 1 when NotEquals gives 1 and Equals gives 0.
            Assert.Equal(1, Module1.TaxyIDNotEquals(id, other) - Module1.TaxyIDEquals(id, other));
            Module1.ConstructTaxyID(id, other);
            Assert.Equal(1, Module1.TaxyIDEquals(id, other) - Module1.TaxyIDNotEquals(id, other));
            Module1.SetTaxyIDNumber(other, 43);
            Module1.AssignTaxyID(id, other);
            // Changing other after the assignment must not reach id, so the checks below still see
            // the theory's type: 0 person, 4 partnership, 5 practice, 1 trust, 2 estate, 6 none.
            Module1.SetTaxyIDType(other, MarvelClientType.Estate);
            Assert.Equal(43, Module1.GetTaxyIDNumber(id));
            Assert.Equal(expected, $"{Module1.IsPerson(id)}{Module1.IsPartnership(id)}{Module1.IsPractice(id)}{Module1.IsTrust(id)}{Module1.IsEstate(id)}");
        }

        [Theory]
        [InlineData(100, "a", 100, "b", 1)] [InlineData(100, "b", 100, "a", 0)]
        [InlineData(99, "b", 100, "a", 1)] [InlineData(101, "a", 100, "b", 0)]
        public void EntitlementsSortByDateThenTextAndKeepAnIndex(double date1, string text1, double date2, string text2, int expected)
        {
            // An entitlement is read here as a date double at offset 0, a CString slot at 12 and
            // an index int at 16.
            byte* first = Block(20), second = Block(20);
            *(double*)first = date1;
            *(double*)second = date2;
            Native.Set(first + 12, text1);
            Native.Set(second + 12, text2);
            // 1 means the first sorts first: the earlier date wins, and on equal dates "a" comes
            // before "b".
            Assert.Equal(expected, Module1.CompareEntitlements((MarvelEntitlement*)first, (MarvelEntitlement*)second));
            *(int*)(first + 16) = 9;
            Module1.SetIndex(null, (TPro.CIntegrationEntitlement*)second, 5);
            // 9 written directly plus 5 set through SetIndex gives 14, so both GetIndex overloads
            // read offset 16.
            Assert.Equal(14, Module1.GetIndex(null, (TPro.CIntegrationEntitlement*)second) + Module1.GetIndex(null, (MarvelEntitlement*)first));
        }

        // before, later, equal; status 0 valid, 1 invalid, 2 null; a negative date's time counts forward
        [Theory]
        [InlineData(1.0, 0, 2.0, 0, "100")] [InlineData(2.0, 0, 1.0, 0, "010")] [InlineData(1.0, 0, 1.000001, 0, "101")]
        [InlineData(-1.25, 0, -1.5, 0, "100")] [InlineData(1.0, 1, 2.0, 0, "000")] [InlineData(1.0, 2, 2.0, 2, "001")]
        public void DatesCompare(double date1, int status1, double date2, int status2, string expected)
        {
            var dates = (COleDateTime*)Block(24);
            dates[0] = new COleDateTime { m_dt = date1, m_status = status1 };
            dates[1] = new COleDateTime { m_dt = date2, m_status = status2 };
            Func<bool, int> bit = b => b ? 1 : 0;
            // The third bit is aqm's result. 1.0 and 1.000001 differ by about 0.09 seconds and
            // count as before and equal; -1.25 is 6 hours into day -1 and -1.5 is 12 hours in, so
            // the larger number comes first.
            Assert.Equal(expected, $"{bit(Module1.IsDateBefore(dates, dates + 1))}{bit(Module1.IsLaterDate(dates, dates + 1))}{bit(Module1.aqm(dates, dates + 1))}");
        }

        [Fact]
        public void AccountingPeriodsGrowInTheVectorAndAreFreed()
        {
            // A vector header of three pointers: first, last and end.
            var periods = (std.ci*)Block(12);
            var period = (CAccountingPeriodWithUpdates*)Block(292);
            Assert.True(Module1.HasRecord(period));
            // Each push carries i in the first word and action i % 4; one block is reused, so the
            // vector must hold copies.
            for (int i = 0; i < 20; i++)
            {
                *(int*)period = i;
                Module1.SetAction(period, (CAccountingPeriodWithUpdates.Action)(i % 4));
                Module1.AddAccountingPeriod(periods, period);
            }
            Assert.Equal(20 * 292, periods->_Mylast - periods->_Myfirst);
            // Capacity 28 fits growth by half: 1, 2, 3, 4, 6, 9, 13, 19, then 28 on the twentieth
            // push.
            Assert.Equal(28 * 292, periods->_Myend - periods->_Myfirst);
            // i * 5 + action folds both values into one number; with the action below 5, one match
            // checks both.
            for (int i = 0; i < 20; i++)
                Assert.Equal(i * 5 + i % 4, *(int*)(periods->_Myfirst + i * 292) * 5 + (int)Module1.GetAction((CAccountingPeriodWithUpdates*)(periods->_Myfirst + i * 292)));
            // At 28 * 292 bytes the buffer passes 4096, so it is aligned and the word before it
            // holds the underlying block.
            int block = *(int*)(periods->_Myfirst - 4);
            Module1.DestroyAccountingPeriods(periods);
            Assert.False(periods->_Myfirst != 0 || Native.Live(block));
        }

        // none, a plain block, a 32-byte aligned one from 4096 bytes, or bad_alloc past the maximum
        [Theory]
        [InlineData(292, 0)] [InlineData(292, 2)] [InlineData(292, 15)] [InlineData(292, 14708793)]
        [InlineData(4, 1024)] [InlineData(4, 1073741824)] [InlineData(28, 147)] [InlineData(28, 153391690)]
        public void AllocationsAreSmallAlignedOrRefused(int size, uint count)
        {
            // size picks the allocator: 292 accounting periods, 4 entitlement pointers, 28 tree
            // nodes.
            Func<IntPtr> allocate = () => size == 292 ? (IntPtr)Module1.AllocateAccountingPeriods(null, count)
                : size == 4 ? (IntPtr)Module1.AllocateEntitlementPointers(null, count) : (IntPtr)Module1.AllocateTreeNodes(null, count);
            // Computed in long so the check cannot wrap; 292 * 14708793 = 4294967556 would wrap to
            // 260 in 32 bits.
            if ((long)count * size > int.MaxValue)
            {
                Assert.Throws<OutOfMemoryException>(() => allocate());
                return;
            }
            // Zero count gives null; under 4096 bytes the block itself is live; from 4096, as 4 *
            // 1024 and 28 * 147 = 4116, the address is 32-aligned and the word before it is a live
            // block.
            int memory = (int)allocate();
            Assert.True(count == 0 ? memory == 0 : count * size < 4096 ? Native.Live(memory) : memory % 32 == 0 && Native.Live(*(int*)(memory - 4)));
        }

        [Fact]
        public void TreesAndPointerVectorsAreMadeAndFreedAndStringElementsCompare()
        {
            std.gj* head = Module1.CreateHeadNode(null);
            Assert.True(head->left == head && head->parent == head && head->right == head && head->_Isnil == 1 && head->_Color == 1);
            // The root gets two leaves whose links point at head; EraseTree must free all three.
            std.gj* root = Module1.AllocateTreeNodes(null, 1), left = Module1.AllocateTreeNodes(null, 1), right = Module1.AllocateTreeNodes(null, 1);
            root->left = left;
            root->right = right;
            left->left = left->right = right->left = right->right = head;
            Module1.EraseTree(null, null, root);
            Assert.False(Native.Live((int)root) || Native.Live((int)left) || Native.Live((int)right));
            var iterator = new std.gl();
            Assert.True(Module1.InitTreeIterator(&iterator, head, null)->_Ptr == head);
            var temp = new std.gr { _Node = (int)Module1.AllocateTreeNodes(null, 1) };
            Module1.FreeTempNode((std.gq*)&temp);
            // Four pointer slots take 16 bytes; the vector marks two in use and all 16 as
            // capacity.
            int first = (int)Module1.AllocateEntitlementPointers(null, 4);
            var pointers = new std.gb { first = first, last = first + 8, end = first + 16 };
            Module1.DestroyVector(&pointers);
            Assert.False(Native.Live(temp._Node) || Native.Live(first) || pointers.first != 0);
            byte* same = Block(4);
            Native.Set(same, "same");
            // The slot's word read as a char pointer is the same text and gives 1; pointers.first
            // is 0 after DestroyVector and gives 0.
            Assert.Equal(1, Module1.CompareStringElements((ai*)same, (sbyte**)same) - Module1.CompareStringElements((ai*)same, (sbyte**)&pointers.first));
            Assert.Throws<CInvalidArgException>(() => Module1.CompareStringElements(null, (sbyte**)same));
        }

        [Theory]
        [InlineData("hello", 2, "he")] [InlineData("he", 20, "he------------------")] [InlineData("a long string on the heap", 6, "a long")]
        public void AStringIsResizedWithAFill(string text, uint newSize, string expected)
        {
            // Texts under 16 characters sit inline at the start with capacity 15; longer ones go
            // in a separate 32-byte block with capacity 31.
            var s = (std.aj*)Block(24);
            byte* buffer = text.Length < 16 ? (byte*)s : Block(32);
            Marshal.Copy(Encoding.ASCII.GetBytes(text), 0, (IntPtr)buffer, text.Length);
            s->_Ptr = text.Length < 16 ? s->_Ptr : (int)buffer;
            s->_Mysize = text.Length;
            s->_Myres = text.Length < 16 ? 15 : 31;
            // Growing "he" to 20 passes the inline 15, so the text moves to the heap with 18 '-'
            // after it; the read below picks the buffer by capacity.
            Module1.ResizeString(s, newSize, (sbyte)'-');
            Assert.Equal(expected, new string((sbyte*)(s->_Myres >= 16 ? s->_Ptr : (int)s)));
        }

        [Theory]
        [InlineData(true, true, 8, 8, 0)] [InlineData(true, true, 8, 0, 0)] [InlineData(false, true, 8, 8, 22)]
        [InlineData(true, false, 8, 8, 22)] [InlineData(true, true, 4, 8, 34)]
        public void AMemoryCopyChecksItsArguments(bool destination, bool source, uint destinationSize, uint sourceSize, int expected)
        {
            byte* to = destination ? Block(8) : null, from = source ? Block(8) : null;
            if (source) *(long*)from = 0x0102030405060708;
            *Module1._errno() = 0;
            // Per the data: 0 on success, 22 for a null pointer, 34 when destination size 4 is
            // below source size 8.
            Assert.Equal(expected, Module1.CheckedMemmove(to, destinationSize, from, sourceSize));
            // The errno term is read before SafeMemoryCopy runs, so this checks CheckedMemmove's
            // errno together with SafeMemoryCopy's result.
            Assert.Equal(expected, *Module1._errno() + Module1.SafeMemoryCopy(to, destinationSize, from, sourceSize) - expected);
            // Success with source size 0 copies nothing, so the pattern appears only on success
            // with a nonzero size.
            Assert.Equal(expected == 0 && sourceSize != 0, destination && *(long*)to == 0x0102030405060708);
        }

        [Fact]
        public void AnOverlappingCopyMovesAsMemmoveDoes()
        {
            byte* text = Block(9);
            Marshal.Copy(Encoding.ASCII.GetBytes("12345678"), 0, (IntPtr)text, 8);
            // Seven bytes move one place right over themselves without repeating the first byte,
            // giving 11234567.
            Assert.Equal(0, Module1.SafeMemoryCopy(text + 1, 7, text, 7));
            Assert.Equal("11234567", new string((sbyte*)text));
        }
    }
}
