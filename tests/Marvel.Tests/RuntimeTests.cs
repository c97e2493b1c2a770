/*
 * Drives the module's runtime start and exit code through Module1's statics and checks the state
 * it leaves. The areas covered are the process and app-domain exit lists, the reference-counted
 * lock, module load exceptions, the message handle, GUID and method-token conversion, the
 * start-state flags, and freeing a view style's colours, font names and marker images. Test
 * callbacks append their names to the shared calls list, so the order of that list shows the order
 * in which the exit lists ran. Tests that change Module1's statics first take a RuntimeState
 * snapshot and restore it in finally, so later tests still see the state the module had after it
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CrtImplementationDetails;
using Scintilla;
using Xunit;

namespace Marvel.Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// Counter kept by the native library; tests read it before and after an exit to see
        /// whether the native exit ran.
        /// </summary>
        [DllImport("native")]
        private static extern int CExitCalls();

        /// <summary>
        /// Static and shared by every test that registers callbacks, so those tests clear it before
        /// registering anything.
        /// </summary>
        private static readonly List<string> calls = new List<string>();

        /// <summary>
        /// The callbacks below are registered as unmanaged function pointers; each one records a
        /// fixed name so the run order can be asserted.
        /// </summary>
        private static void First() => calls.Add("first");
        private static void Second() => calls.Add("second");
        private static void Process() => calls.Add("process");
        private static void Count() => calls.Add("count");
        /// <summary>
        /// Throws so that the cleanup code must report a failure that happens while it is already
        /// handling a failed start.
        /// </summary>
        private static void Fail() => throw new InvalidOperationException("exit failed");

        // An arena block is live while the word before it holds the arena's mark.
        private static unsafe bool IsLive(void* p) => ((uint*)p)[-1] == 0xA11CA7EDu;

        /// <summary>
        /// Cases: (false, 1) is a process exit in the last domain, (false, 2) is the same exit with
        /// another domain still alive, and (true, 1) reaches the exit through Cleanup instead.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public unsafe void ExitRunsTheDomainListNewestFirstOnceAndTheNativeExitForTheLastDomain(bool cleanup, int domains)
        {
            // Taken before anything changes, because the assertions compare the lock count against
            // this snapshot.
            var saved = new RuntimeState();
            try
            {
                calls.Clear();
                // Both lists are reinitialised so that only this test's registrations are in them.
                Module1._initatexit_m();
                Module1._initatexit_app_domain();
                // First is registered before Second, so running the list newest first should
                // record "second" before "first"; Process goes on the process-wide list.
                Module1._atexit_m_appdomain(&First);
                Module1._atexit_m_appdomain(&Second);
                Module1._atexit_m(&Process);
                // A count of 1 marks this domain as the last one, which is the only case that runs
                // the process list and the native exit.
                Module1.allDomainsCount = domains;
                int cexit = CExitCalls();
                // An 8-byte block from Module1's allocator that stands as the LanguageSupport
                // argument Cleanup expects.
                var support = (LanguageSupport*)Module1.@new(8);
                // The exit is delivered twice; the second pass must add nothing, which shows each
                // list runs only once.
                for (int i = 0; i < 2; i++)
                {
                    if (cleanup)
                    {
                        // A null exception takes Cleanup's normal path, with no failed start to
                        // report.
                        Module1.Cleanup(support, null);
                    }
                    else
                    {
                        // the process exit as ModuleUninitializer delivers it
                        typeof(ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(ModuleUninitializer._ModuleUninitializer, new object[] { null, EventArgs.Empty });
                    }
                }
                // Example with domains = 2: last is false, so calls must be ["second", "first"],
                // the native exit count is unchanged, the start state stays initialized and the
                // lock count is one above the snapshot.
                bool last = domains == 1;
                Assert.Equal(last ? new[] { "second", "first", "process" } : new[] { "second", "first" }, calls);
                Assert.Equal(cexit + (last ? 1 : 0), CExitCalls());
                Assert.Equal(!last, Module1.nativeInitializedFromCctor);
                Assert.Equal(last ? __scrt_native_startup_state.uninitialized : __scrt_native_startup_state.initialized, Module1.__scrt_current_native_startup_state);
                Assert.Equal(saved.locks + (last ? 0 : 1), Module1.lockReferenceCount);
                if (!last)
                {
                    // With another domain remaining, the process list and the extra lock reference
                    // are still outstanding, so the test calls _exit_callback itself before
                    // restoring.
                    Module1._exit_callback();
                }
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// Cleanup is given a primary exception and an app-domain exit function that throws; it
        /// must raise one ModuleLoadExceptionHandlerException carrying the primary exception as
        /// InnerException and the exit failure as NestedException.
        /// </summary>
        [Fact]
        public unsafe void AFailingExitFunctionAfterAFailedStartIsReportedNested()
        {
            var saved = new RuntimeState();
            try
            {
                var primary = new Exception("start failed");
                var support = (LanguageSupport*)Module1.@new(8);
                Module1._initatexit_app_domain();
                Module1._atexit_m_appdomain(&Fail);
                var nested = Assert.Throws<ModuleLoadExceptionHandlerException>(() => Module1.Cleanup(support, primary));
                Assert.Same(primary, nested.InnerException);
                Assert.Equal("exit failed", nested.NestedException.Message);
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// After RegisterExitCallback the process list holds DestroyNativeStatic; the test then
        /// adds First, 38 Count entries and Second, which is 41 entries in all, enough to make the
        /// list grow.
        /// </summary>
        [Fact]
        public unsafe void RegisteredFunctionsGrowTheListAndEachRunsOnceNewestFirst()
        {
            var saved = new RuntimeState();
            try
            {
                calls.Clear();
                Module1._initatexit_m();
                Module1.RegisterExitCallback();
                // The list's begin pointer is stored encoded, so it is decoded before its first
                // slot is read.
                Assert.True(*(void**)Module1.DecodePointer(Module1.__onexitbegin_m) == (void*)(delegate*<void>)&Module1.DestroyNativeStatic);
                Assert.Equal(0, Module1._atexit_m(&First));
                for (int i = 0; i < 38; i++)
                {
                    Assert.Equal(0, Module1._atexit_m(&Count));
                }
                Assert.Equal(0, Module1._atexit_m(&Second));
                // A null function is refused with -1 and does not take up a slot.
                Assert.Equal(-1, Module1._atexit_m(null));
                // the size counts 4-byte units (64 for 41 entries on 32-bit, 128 on 64-bit)
                Assert.Equal((uint)(sizeof(void*) * 16), Module1.__exit_list_size);
                // Runs the process list; the 40 recorded calls are the test's own functions, with
                // Second first and First last because the list runs newest first.
                Module1.NativeExitCallback(null);
                Assert.Equal(40, calls.Count);
                Assert.Equal("second", calls[0]);
                Assert.Equal(38, calls.FindAll(c => c == "count").Count);
                Assert.Equal("first", calls[39]);
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// Walks the lock's reference count: creating the lock gives one reference, avd adds a
        /// second, ReleaseLock drops back to one while the lock still exists, and ave drops the
        /// last one and frees it.
        /// </summary>
        [Fact]
        public unsafe void TheLockIsCreatedByItsFirstReferenceAndFreedWithItsLast()
        {
            var saved = new RuntimeState();
            try
            {
                Module1.lockHandle = null;
                // With no lock handle, neither entry call can succeed; the || needs both to return
                // false.
                Assert.False(Module1.TryEnterLock() || Module1.avb());
                Assert.True(Module1.InitializeLock());
                Assert.True(Module1.avd());
                Assert.Equal(2, Module1.lockReferenceCount);
                Assert.True(Module1.avb());
                // Entering the lock holds the monitor of the object that the GC handle points to.
                Assert.True(Monitor.IsEntered(((GCHandle)Module1.GetLockHandle()).Target));
                Assert.True(Module1.TryExitLock());
                Assert.False(Monitor.IsEntered(((GCHandle)Module1.aur()).Target));
                Module1.aus(new object());
                Module1.ReleaseLock();
                Assert.True(Module1.IsLockCreated());
                Module1.ave();
                Assert.False(Module1.IsLockCreated());
                // Once the lock is freed, the exit calls fail as well.
                Assert.False(Module1.TryExitLock() || Module1.avc());
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// ThrowModuleLoadException and atg are checked side by side, with and without an inner
        /// exception. The nested exception's ToString output is compared in full, and its nested
        /// part must survive a BinaryFormatter round trip.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALoadFailureIsThrownAndANestedOneShowsBothExceptionsAndSerialisesTheNested(bool withNested)
        {
            var primary = new InvalidOperationException("primary");
            Assert.Same(primary, Assert.Throws<ModuleLoadException>(() => Module1.ThrowModuleLoadException("failed", primary)).InnerException);
            Assert.Same(primary, Assert.Throws<ModuleLoadException>(() => Module1.atg("failed", primary)).InnerException);
            Assert.Equal("failed", Assert.Throws<ModuleLoadException>(() => Module1.ThrowModuleLoadException("failed")).Message);
            Assert.Equal("failed", Assert.Throws<ModuleLoadException>(() => Module1.atg("failed")).Message);
            var nested = withNested ? new ArgumentException("nested") : null;
            var exception = Assert.Throws<ModuleLoadExceptionHandlerException>(() => Module1.ThrowNestedModuleLoadException(primary, nested));
            // Expected layout: the type and the Nested message, then the primary and nested
            // exceptions each between start and end markers. When nested is null, nothing appears
            // between its markers.
            Assert.Equal("\n" + typeof(ModuleLoadExceptionHandlerException) + ": " + ModuleLoadException.Nested
                + "\n--- Start of primary exception ---\n" + primary + "\n--- End of primary exception ---\n\n--- Start of nested exception ---\n"
                + (withNested ? nested.ToString() : "") + "\n--- End of nested exception ---\n", exception.ToString());

            exception = Assert.Throws<ModuleLoadExceptionHandlerException>(() => Module1.atf(primary, nested));
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, exception);
            stream.Position = 0;
            var copy = (ModuleLoadExceptionHandlerException)new BinaryFormatter().Deserialize(stream);
            // A null nested exception must stay null after deserialisation.
            Assert.Equal(withNested ? "nested" : null, copy.NestedException?.Message);
            Assert.Equal("primary", copy.InnerException.Message);
        }

        /// <summary>
        /// The message handle sits in the slot's first word, and text written through one pair of
        /// names can be read back through the other.
        /// </summary>
        [Fact]
        public unsafe void TheMessageHandleHoldsTheTextUnderBothNames()
        {
            var slot = (MessageRoot*)Module1.@new(8);
            Module1.AllocMessageHandle(slot);
            Module1.SetMessageText(slot, "load");
            Assert.Equal("load", Module1.aun((dx*)slot));
            Module1.auo((dx*)slot, "unload");
            Assert.Equal("unload", Module1.GetMessageText(slot));
            Module1.aup((dx*)slot);
            // After aup the slot's first word is zero.
            Assert.Equal(0, *(int*)slot);
            Module1.auq((dx*)slot);
            Assert.Null(Module1.GetMessageText(slot));
            Module1.FreeMessageHandle(slot);
            // Freeing leaves the slot's first word at zero.
            Assert.Equal(0, *(int*)slot);
        }

        /// <summary>
        /// The GUID's 16 bytes are written in ToByteArray's order; ToGuid and ati must both rebuild
        /// the same Guid from them.
        /// </summary>
        [Fact]
        public unsafe void ANativeGuidBecomesAGuidAndAMethodTokenACallableFunctionPointer()
        {
            var expected = new Guid("00112233-4455-6677-8899-aabbccddeeff");
            var guid = (_GUID*)Module1.@new(16);
            Marshal.Copy(expected.ToByteArray(), 0, (IntPtr)guid, 16);
            Assert.Equal(expected, Module1.ToGuid(guid));
            Assert.Equal(expected, Module1.ati(guid));

            Assert.Equal(typeof(Module1).Module.ModuleHandle, Module1.avf());
            // GetLockObject's metadata token is passed where a function pointer is expected; both
            // resolvers must turn it into a pointer that can be called and returns the same lock
            // object.
            var token = (delegate*<void*>)(nint)typeof(Module1).GetMethod(nameof(Module1.GetLockObject), BindingFlags.Static | BindingFlags.NonPublic).MetadataToken;
            Assert.Same(Module1.GetLockObject(), ((delegate*<object>)Module1.ResolveMethodPointer(token))());
            Assert.Same(Module1.GetLockObject(), ((delegate*<object>)Module1.avg(token))());
        }

        /// <summary>
        /// From the cases: when per-process start has not run, native initialization is always
        /// needed. When it has run and native start has not, it is needed with startup state 0 but
        /// not with state 1.
        /// </summary>
        [Theory]
        [InlineData(true, true, 2, false)]
        [InlineData(false, true, 2, true)]
        [InlineData(true, false, 0, true)]
        [InlineData(true, false, 1, false)]
        public void NativeInitializationIsNeededUntilPerProcessOrNativeStartHasRun(bool perProcess, bool native, int state, bool expected)
        {
            var saved = new RuntimeState();
            try
            {
                Module1.defaultDomainInitializedPerProcess = perProcess;
                Module1.defaultDomainInitializedNative = native;
                Module1.__scrt_current_native_startup_state = (__scrt_native_startup_state)state;
                Assert.Equal(expected, Module1.NeedsNativeInitialization());
                Assert.Equal(expected, Module1.ato());
            }
            finally
            {
                saved.Restore();
            }
        }

        [Fact]
        public void TheResetFunctionsClearTheStartState()
        {
            var saved = new RuntimeState();
            try
            {
                // True because the module's start has already run by the time the tests execute.
                Assert.True(Module1.GetInitializedFlag());
                Module1.ResetDomainInitialized();
                Module1.ResetDomainUnloadStarted();
                Module1.ResetDefaultDomainInitialized();
                Module1.ResetPerAppDomainProgress();
                Module1.ResetPerProcessProgress();
                Module1.ResetVtablesProgress();
                Module1.ResetNativeProgress();
                // The reset calls bring every progress field back to zero and the default-domain
                // flag back to false.
                Assert.Equal(new object[] { 0, 0, false, 0, 0, 0, 0 }, new object[] { Module1.domainInitialized, Module1.domainUnloadStarted, Module1.defaultDomainInitialized,
                    (int)Module1.initializedPerAppDomain, (int)Module1.initializedPerProcess, (int)Module1.initializedVtables, (int)Module1.initializedNative });
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// Every 4-byte word of the style holds its own offset, so each value the palette receives
        /// names the field it was read from.
        /// </summary>
        [Fact]
        public unsafe void TheViewStyleAsksThePaletteForEveryColour()
        {
            var style = (ViewStyle*)Module1.@new(12336);
            var palette = (Palette*)Module1.@new(4);
            for (int offset = 0; offset < 12336; offset += 4)
            {
                *(int*)((byte*)style + offset) = offset;
            }
            var expected = new List<int>();
            // Two colours from each of 128 styles spaced 84 bytes apart; for example, style 1
            // gives 600 and 608.
            for (int i = 0; i < 128; i++) { expected.Add(516 + i * 84); expected.Add(524 + i * 84); }
            for (int i = 0; i < 8; i++) { expected.Add(12040 + i * 12); }
            // Two colours from each of 32 line markers spaced 24 bytes apart, starting at 11272.
            for (int i = 0; i < 32; i++) { expected.Add(11272 + i * 24); expected.Add(11280 + i * 24); }
            expected.AddRange(new[] { 12156, 12168, 12176, 12188, 12200, 12208, 12216, 12308, 12320, 12328 });
            Module1.RefreshViewStyleColourPalette(style, palette, false);
            Assert.Equal(expected, Module1.PaletteRequests[(int)(nint)palette]);
            // The palette's recorded requests are removed so they do not linger in the shared map.
            Module1.PaletteRequests.Remove((int)(nint)palette);
        }

        /// <summary>
        /// Font names are saved as shared copies: the same name for two styles is stored once, and
        /// freeing the list frees every saved copy.
        /// </summary>
        [Fact]
        public unsafe void StyleFontNamesAreSavedOnceAndFreedAndMarkerImagesDeleted()
        {
            var style = (ViewStyle*)Module1.@new(12336);
            var names = (sbyte*)Module1.@new(16);
            Marshal.Copy(new byte[] { (byte)'A', (byte)'b', 0, (byte)'C', (byte)'d' }, 0, (IntPtr)names, 5);
            Module1.SetStyleFontName(style, 5, names);
            Module1.SetStyleFontName(style, 7, names);
            Module1.SetStyleFontName(style, 9, names + 3);
            // Each style's font name pointer is held as a 32-bit value at 540 plus 84 bytes per
            // style; for style 5 that is offset 960.
            int saved = *(int*)((byte*)style + 540 + 5 * 84);
            Assert.Equal(saved, *(int*)((byte*)style + 540 + 7 * 84));
            Assert.Equal("Ab", new string((sbyte*)(nint)saved));
            Assert.Equal("Cd", new string((sbyte*)(nint)(*(int*)((byte*)style + 540 + 9 * 84))));
            // Two distinct names were saved, "Ab" for styles 5 and 7 and "Cd" for style 9.
            Assert.Equal(2, style->fontNames.max);
            Module1.DestroyFontNames(&style->fontNames);
            Assert.Equal(0, style->fontNames.max);
            // The saved copy no longer carries the allocator's live mark after DestroyFontNames.
            Assert.False(IsLive((void*)(nint)saved));

            // marker 3 holds an image; marker 4 beside it has a type
            var marker = (LineMarker*)((byte*)style + 11268 + 3 * 24);
            var xpm = (XPM*)Module1.@new(28);
            void* data = Module1.NewArray(40);
            xpm->data = (int)(nint)data;
            marker->pxpm = (int)(nint)xpm;
            marker[1].markType = 1;
            Module1.DestroyLineMarker(marker);
            // Destroying the marker frees both its XPM and the XPM's data array.
            Assert.False(IsLive(xpm) || IsLive(data));
        }
    }

    // The runtime's start state, saved before a test changes it and put back after.
    internal unsafe class RuntimeState
    {
        /// <summary>
        /// Each field captures its Module1 value when the snapshot is constructed; these are the
        /// begin and end pointers of the process and app-domain exit lists.
        /// </summary>
        private readonly void** __onexitbegin_m = Module1.__onexitbegin_m, __onexitend_m = Module1.__onexitend_m, appBegin = Module1.__onexitbegin_app_domain, appEnd = Module1.__onexitend_app_domain;
        private readonly uint __exit_list_size = Module1.__exit_list_size, appSize = Module1.__exit_list_size_app_domain;
        private readonly int domainInitialized = Module1.domainInitialized, unloadStarted = Module1.domainUnloadStarted, allDomainsCount = Module1.allDomainsCount;
        /// <summary>
        /// Internal because the exit test compares the current lock count with it.
        /// </summary>
        internal readonly int locks = Module1.lockReferenceCount;
        private readonly bool defaultDomainInitializedPerProcess = Module1.defaultDomainInitializedPerProcess, nativeInitializedFromCctor = Module1.nativeInitializedFromCctor, defaultDomainInitializedNative = Module1.defaultDomainInitializedNative, defaultDomain = Module1.defaultDomainInitialized;
        private readonly __scrt_native_startup_state state = Module1.__scrt_current_native_startup_state;
        private readonly Progress perAppDomain = Module1.initializedPerAppDomain, perProcess = Module1.initializedPerProcess, vtables = Module1.initializedVtables, native = Module1.initializedNative;
        private readonly void* lockHandle = Module1.lockHandle;

        /// <summary>
        /// Writes back every captured field, including the exit-list pointers and the lock handle.
        /// Tests call it from finally so a failed assertion cannot leave changed state for later
        /// tests.
        /// </summary>
        internal void Restore()
        {
            Module1.__onexitbegin_m = __onexitbegin_m; Module1.__onexitend_m = __onexitend_m; Module1.__exit_list_size = __exit_list_size;
            Module1.__onexitbegin_app_domain = appBegin; Module1.__onexitend_app_domain = appEnd; Module1.__exit_list_size_app_domain = appSize;
            Module1.domainInitialized = domainInitialized; Module1.domainUnloadStarted = unloadStarted; Module1.allDomainsCount = allDomainsCount; Module1.lockReferenceCount = locks;
            Module1.defaultDomainInitializedPerProcess = defaultDomainInitializedPerProcess; Module1.nativeInitializedFromCctor = nativeInitializedFromCctor; Module1.defaultDomainInitializedNative = defaultDomainInitializedNative; Module1.defaultDomainInitialized = defaultDomain;
            Module1.__scrt_current_native_startup_state = state;
            Module1.initializedPerAppDomain = perAppDomain; Module1.initializedPerProcess = perProcess; Module1.initializedVtables = vtables; Module1.initializedNative = native;
            Module1.lockHandle = lockHandle;
        }
    }
}
