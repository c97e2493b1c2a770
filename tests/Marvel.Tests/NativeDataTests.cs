using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ATL;
using Xunit;

namespace Marvel.Tests
{
    // Arena blocks, CString slots and archives; deep fill and compare over the entity layouts.
    internal static unsafe class Native
    {
        [DllImport("native")] internal static extern CArchive* ArchiveCreate(int loading);
        [DllImport("native")] internal static extern void ArchiveLoad(CArchive* ar);

        // element size -> { array offset, element size } of the CArrays it holds
        static readonly Dictionary<int, int[]> Arrays = new Dictionary<int, int[]>
        {
            [380] = new[] { 188, 216, 208, 12, 228, 336, 248, 308, 268, 148, 288, 52, 360, 20 },
            [336] = new[] { 164, 96, 184, 128, 204, 380, 224, 148, 244, 52, 316, 20 },
            [308] = new[] { 156, 128, 176, 380, 196, 148, 216, 52, 288, 20 },
            [232] = new[] { 84, 380, 104, 336, 124, 308, 144, 148, 164, 148 },
        };
        static int count;

        internal static byte* Block(int size) => (byte*)Module1.@new((uint)size);
        internal static void Set(void* slot, string text)
        {
            fixed (byte* ansi = Encoding.ASCII.GetBytes(text + "\0")) Module1.AssignString((ai*)slot, (sbyte*)ansi);
        }
        internal static string Text(void* slot) => new string(Module1.GetAnsiBuffer((cg*)slot));
        internal static bool Live(int block) => *(uint*)(block - 4) == 0xA11CA7ED;
        internal static byte* Data(void* array) => (byte*)*((int*)array + 1);
        internal static int Size(void* array) => *((int*)array + 2);
        internal static byte[] Bytes(byte* at, int count)
        {
            var bytes = new byte[count];
            Marshal.Copy((IntPtr)at, bytes, 0, count);
            return bytes;
        }

        static int ArrayAt(int size, int offset)
        {
            int[] arrays;
            if (Arrays.TryGetValue(size, out arrays))
                for (int i = 0; i < arrays.Length; i += 2)
                    if (offset >= arrays[i] && offset < arrays[i] + 20) return i;
            return -1;
        }

        // a distinct string in every slot (dates and ints too), one element in each array
        internal static void Fill(byte* e, int size, int depth = 0)
        {
            for (int offset = 0; offset < size; offset += 4)
            {
                int a = ArrayAt(size, offset);
                if (a >= 0 && depth < 2 && offset == Arrays[size][a])
                {
                    int elementSize = Arrays[size][a + 1];
                    Module1.ArraySetSize(e + offset, 1, -1, elementSize, null);
                    Fill(Data(e + offset), elementSize, depth + 1);
                }
                else if (a < 0)
                {
                    if (size == 12 && offset == 0) *(short*)e = 2019; else Set(e + offset, "t" + ++count);
                }
            }
        }

        // every slot equal, or a string of the same text; arrays element by element; the copy's
        // own strings are collected
        internal static void Compare(byte* copy, byte* source, int size, List<int> strings)
        {
            for (int offset = 0; offset < size; offset += 4)
            {
                int a = ArrayAt(size, offset);
                if (a >= 0)
                {
                    if (offset != Arrays[size][a]) continue;
                    int elementSize = Arrays[size][a + 1];
                    Assert.Equal(Size(source + offset), Size(copy + offset));
                    for (int i = 0; i < Size(source + offset); i++)
                        Compare(Data(copy + offset) + i * elementSize, Data(source + offset) + i * elementSize, elementSize, strings);
                }
                else if (*(int*)(copy + offset) != *(int*)(source + offset))
                {
                    Assert.Equal(Text(source + offset), Text(copy + offset));
                    strings.Add(*(int*)(copy + offset));
                }
            }
        }
    }

    public unsafe class NativeDataTests
    {
        static byte* Block(int size) => Native.Block(size);

        [Theory]
        [InlineData(380)] [InlineData(336)] [InlineData(308)] [InlineData(232)] [InlineData(76)]
        public void AnEntityCopiesDeepAndItsDestructorFreesAll(int size)
        {
            byte* source = Block(size), copy = Block(size);
            Native.Fill(source, size);
            switch (size)
            {
                case 380: Module1.CopyPersonEntity((MarvelPersonEntity*)copy, (MarvelPersonEntity*)source); break;
                case 336: Module1.CopyTrustEntity((MarvelTrustEntity*)copy, (MarvelTrustEntity*)source); break;
                case 308: Module1.AssignEstateEntity((MarvelEstateEntity*)copy, (MarvelEstateEntity*)source); break;
                case 232: Module1.AssignPartnershipEntity((MarvelPartnershipEntity*)copy, (MarvelPartnershipEntity*)source); break;
                default: Module1.CopyPracticeEntity((MarvelPracticeEntity*)copy, (MarvelPracticeEntity*)source); break;
            }
            var strings = new List<int>();
            Native.Compare(copy, source, size, strings);
            Assert.NotEmpty(strings);
            switch (size)
            {
                case 380: Module1.ani((MarvelPersonEntity*)copy); break;
                case 336: Module1.anj((MarvelTrustEntity*)copy); break;
                case 308: Module1.ank((MarvelEstateEntity*)copy); break;
                case 232: Module1.anl((MarvelPartnershipEntity*)copy); break;
                default: Module1.atj((MarvelPracticeEntity*)copy); break;
            }
            Assert.All(strings, s => Assert.False(Native.Live(s)));
        }

        [Theory]
        [InlineData(216)] [InlineData(336)] [InlineData(308)] [InlineData(148)]
        [InlineData(52)] [InlineData(96)] [InlineData(128)] [InlineData(380)]
        public void AddElementAppendsACopyAndRefusesANegativeSize(int size)
        {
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
            Assert.Equal(0, add());
            Assert.Equal(1, add());
            Native.Compare(Native.Data(array) + size, element, size, new List<int>());
            *((int*)array + 2) = -1;
            Assert.Throws<CInvalidArgException>(() => add());
        }

        [Fact]
        public void StringArraysGrowSetAndRemove()
        {
            byte* strings = Block(20), text = Block(4), values = Block(20);
            Native.Set(text, "a");
            Assert.Equal(0, Module1.AddString((er*)strings, (ai*)text));
            Native.Set(text, "b");
            Assert.Equal(1, Module1.AddString((er*)strings, (ai*)text));
            int b = *((int*)Native.Data(strings) + 1);
            Native.Set(text, "e");
            Module1.SetStringAtGrow((er*)strings, 4, (ai*)text);
            Module1.RemoveStringsAt((er*)strings, 1, 2);
            Assert.Equal(3, Native.Size(strings));
            Assert.Equal("a||e", Native.Text(Native.Data(strings)) + "|" + Native.Text(Native.Data(strings) + 4) + "|" + Native.Text(Native.Data(strings) + 8));
            Assert.False(Native.Live(b));
            Assert.Equal(1, Module1.AddStringElement((fe*)values, (sbyte*)*(int*)text) + Module1.AddStringElement((fe*)values, (sbyte*)*(int*)text));
            Assert.Equal("e", Native.Text(Native.Data(values) + 4));
        }

        [Fact]
        public void EntitlementsExclusionsAndAppendGrowToTheIndex()
        {
            byte* entitlements = Block(20), entitlement = Block(20), excluded = Block(20), entity = Block(8);
            *(double*)entitlement = 43000;
            Native.Set(entitlement + 12, "share");
            *(int*)(entitlement + 16) = 9;
            Module1.SetEntitlementAtGrow((dy*)entitlements, 2, (MarvelEntitlement*)entitlement);
            Native.Compare(Native.Data(entitlements) + 40, entitlement, 20, new List<int>());
            Native.Set(entity, "id");
            Native.Set(entity + 4, "type");
            Module1.SetExcludedEntityAtGrow((eo*)excluded, 1, (ExludedEntities*)entity);
            Assert.Equal(2, Native.Size(excluded));
            Assert.Equal("idtype", Native.Text(Native.Data(excluded) + 8) + Native.Text(Native.Data(excluded) + 12));
            byte* target = Block(20), source = Block(20);
            Module1.ArraySetSize(target, 2, -1, 4, null);
            Module1.ArraySetSize(source, 1, -1, 4, null);
            *(int*)Native.Data(source) = 7;
            Assert.Equal(2, Module1.AppendArray((ff*)target, (ff*)source));
            Assert.Equal(7, *((int*)Native.Data(target) + 2));
        }

        [Fact]
        public void BadIndexesRangesAndSelfAppendAreInvalidArguments()
        {
            byte* strings = Block(20), element = Block(20);
            Module1.ArraySetSize(strings, 3, -1, 4, null);
            var calls = new Action[]
            {
                () => Module1.SetStringAtGrow((er*)strings, -1, (ai*)element),
                () => Module1.SetEntitlementAtGrow((dy*)strings, -1, (MarvelEntitlement*)element),
                () => Module1.SetExcludedEntityAtGrow((eo*)strings, -1, (ExludedEntities*)element),
                () => Module1.RemoveStringsAt((er*)strings, -1, 1),
                () => Module1.RemoveStringsAt((er*)strings, 0, -1),
                () => Module1.RemoveStringsAt((er*)strings, 2, 2),
                () => Module1.AppendArray((ff*)strings, (ff*)strings),
            };
            Assert.All(calls, call => Assert.Throws<CInvalidArgException>(call));
        }

        delegate void Serializer(byte* array, CArchive* ar);

        static readonly Dictionary<string, Serializer> ArraySerializers = new Dictionary<string, Serializer>
        {
            ["ant"] = (a, ar) => Module1.ant((dr*)a, ar), ["anv"] = (a, ar) => Module1.anv((ds*)a, ar),
            ["anx"] = (a, ar) => Module1.anx((du*)a, ar), ["anz"] = (a, ar) => Module1.anz((dv*)a, ar),
            ["aob"] = (a, ar) => Module1.aob((dw*)a, ar), ["aod"] = (a, ar) => Module1.aod((dx*)a, ar),
            ["aof"] = (a, ar) => Module1.aof((dy*)a, ar), ["aoh"] = (a, ar) => Module1.aoh((dz*)a, ar),
            ["aoj"] = (a, ar) => Module1.aoj((ea*)a, ar), ["aol"] = (a, ar) => Module1.aol((eb*)a, ar),
            ["go"] = (a, ar) => Module1.SerializeArray((go*)a, ar), ["dq"] = (a, ar) => Module1.SerializeArray((dq*)a, ar),
            ["ff"] = (a, ar) => Module1.SerializeArray((ff*)a, ar),
            ["excluded"] = (a, ar) => Module1.SerializeExcludedEntities((eo*)a, ar),
            ["values"] = (a, ar) => Module1.SerializeValueArray((fe*)a, ar),
            ["strings"] = (a, ar) => Module1.SerializeStringArray((er*)a, ar),
        };

        [Theory]
        [InlineData("ant", 216)] [InlineData("anv", 12)] [InlineData("anx", 336)] [InlineData("anz", 308)]
        [InlineData("aob", 148)] [InlineData("aod", 52)] [InlineData("aof", 20)] [InlineData("aoh", 96)]
        [InlineData("aoj", 128)] [InlineData("aol", 380)] [InlineData("go", 4)] [InlineData("dq", 4)]
        [InlineData("ff", 4)] [InlineData("excluded", 8)] [InlineData("values", 4)] [InlineData("strings", 4)]
        public void AnArrayStoredThenLoadedIsTheSameAndAShortReadThrows(string name, int size)
        {
            bool text = name == "values" || name == "strings";
            byte* source = Block(20), target = Block(20);
            Module1.ArraySetSize(source, 2, -1, size, null);
            for (int i = 0; i < 2 * size; i++)
                if (text) Native.Set(Native.Data(source) + i / 4 * 4, "s" + i / 4); else Native.Data(source)[i] = (byte)(i % 251 + 1);
            CArchive* ar = Native.ArchiveCreate(0);
            ArraySerializers[name](source, ar);
            Native.ArchiveLoad(ar);
            ArraySerializers[name](target, ar);
            Assert.Equal(2, Native.Size(target));
            for (int i = 0; i < 2 * size; i += text ? 4 : 1)
                Assert.Equal(text ? (object)Native.Text(Native.Data(source) + i) : Native.Data(source)[i], text ? (object)Native.Text(Native.Data(target) + i) : Native.Data(target)[i]);
            CArchive* shortArchive = Native.ArchiveCreate(0);
            Module1.ArchiveWriteCount(shortArchive, 2);
            Module1.ArchiveWrite(shortArchive, source + 4, 1);
            Native.ArchiveLoad(shortArchive);
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => ArraySerializers[name](Block(20), shortArchive)).Cause);
        }

        [Theory]
        [InlineData("aqf", 2)] [InlineData("bool", 1)] [InlineData("int", 4)] [InlineData("id", 8)] [InlineData("type", 4)]
        public void ElementsStoredThenLoadedAreTheSameAndAShortReadThrows(string name, int size)
        {
            Serializer serialize = (e, ar) =>
            {
                if (name == "aqf") Module1.aqf(ar, (short*)e, 3);
                else if (name == "bool") Module1.SerializeBoolElements(ar, (bool*)e, 3);
                else if (name == "int") Module1.SerializeIntElements(ar, (int*)e, 3);
                else if (name == "id") Module1.SerializeElements(ar, (CMarvelTaxyID*)e, 3);
                else Module1.SerializeElements(ar, (MarvelClientType*)e, 3);
            };
            byte* source = Block(3 * size), target = Block(3 * size);
            for (int i = 0; i < 3 * size; i++) source[i] = (byte)(i + 1);
            CArchive* archive = Native.ArchiveCreate(0);
            serialize(source, archive);
            Native.ArchiveLoad(archive);
            serialize(target, archive);
            Assert.Equal(Native.Bytes(source, 3 * size), Native.Bytes(target, 3 * size));
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => serialize(target, archive)).Cause);
        }
    }
}
