/*
 * Exercises the managed side of the report-progress, import-callback and string-marshalling
 * interop code. Progress and import problems go in through ProgressBridge and a derived
 * ImportCallback. They are read back through the shared progress object and the questionnaire
 * error handler, and reflection reaches the private fields. Native memory comes from Module1.@new
 * and goes back through Module1.delete. The pointer tests detect a free by asking for a block of
 * the same size and expecting the just-freed address back. The native side counts help requests,
 * so those tests compare the count before and after each call.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Garrirel.Reporting.Engine;
using Garrirel.SharedNET.Common;
using Garrirel.TaxabilityPro.OnvioTaxQuestionnaire;
using msclr.interop;
using ReportBridge;
using Xunit;

namespace Marvel.Tests
{
    public class InteropTests
    {
        /// <summary>
        /// Returns how many help requests the native library has seen and writes the last topic and
        /// year through the two pointers.
        /// </summary>
        [DllImport("native")]
        private static extern unsafe int HelpCalls(uint* topic, uint* year);

        [Fact]
        public void TheReportEngineProgressReachesTheSharedProgressAndKeepsEachError()
        {
            var progress = new BackgroundProgress();
            // The test only talks to the engine-side interface, and ProgressBridge forwards each
            // call onto the BackgroundProgress it wraps.
            IProgressFeedback feedback = new ProgressBridge(progress);
            var first = new ReportException("first");
            var second = new ReportException("second");

            feedback.CurrentDescription = "Printing the return";
            feedback.SetPercent(40);
            feedback.OnNonFatalError(first);
            feedback.OnNonFatalError(second);

            Assert.Equal("Printing the return", progress.CurrentDescription);
            Assert.Equal(40, progress.Percent);
            // The bridge does not expose its non-fatal errors, so the private ArrayList is read by
            // reflection. Both errors must be kept in the order reported, not just the last one.
            var kept = (ArrayList)typeof(ProgressBridge).GetField("nonFatalExceptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(feedback);
            Assert.Equal(new object[] { first, second }, kept.ToArray());
        }

        [Fact]
        public void AnImportRecordsItsProblemsUnderTheirSchedulesAndIsThenUnsuccessful()
        {
            // Disposing the callback releases its error handler, so each import test wraps the
            // callback in using.
            using (var callback = new ImportCallback())
            {
                // The address has leading spaces and CRLF breaks. Only its first line, without the
                // leading spaces, names the property in the message checked below.
                callback.Report("Property", true, "  12 High Street\r\nLeeds\r\nLS1 1AA", "no rent");
                callback.Report("Contributions", false, "Aviva", "no amount");

                IOnvioTaxQuestionnaireCallbackErrorHandler handler = callback.GetErrorHandler();
                // Any reported problem makes the import unsuccessful, and a warning alone is
                // enough, as the theory below shows.
                Assert.False(callback.WasImportSuccessful());
                Assert.Equal(1, handler.ErrorsCount());
                Assert.Equal(1, handler.WarningsCount());
                // Each message is the schedule title, the name and the reason joined by ": ".
                Assert.Equal(new[] { "Income From Property: 12 High Street: no rent" }, handler.GetErrors());
                Assert.Equal(new[] { "Pension Contributions: Aviva: no amount" }, handler.GetWarnings());
            }
        }

        /// <summary>
        /// Each schedule is tried both as an error and as a warning, so a message landing in the
        /// other list fails the case.
        /// </summary>
        [Theory]
        [InlineData("Interest", true, "Interest Received")]
        [InlineData("Interest", false, "Interest Received")]
        [InlineData("Pensions", true, "Pensions and State Benefits")]
        [InlineData("Pensions", false, "Pensions and State Benefits")]
        [InlineData("Contributions", true, "Pension Contributions")]
        [InlineData("Contributions", false, "Pension Contributions")]
        public void EachProblemGoesToItsScheduleAsAnErrorOrAWarning(string schedule, bool isError, string scheduleType)
        {
            using (var callback = new ImportCallback())
            {
                callback.Report(schedule, isError, "Halifax", "not found");

                IOnvioTaxQuestionnaireCallbackErrorHandler handler = callback.GetErrorHandler();
                string expected = scheduleType + ": Halifax: not found";
                // The unused list must be empty rather than null, which is why new string[0] is
                // expected.
                Assert.Equal(isError ? new[] { expected } : new string[0], handler.GetErrors());
                Assert.Equal(isError ? new string[0] : new[] { expected }, handler.GetWarnings());
                Assert.False(callback.WasImportSuccessful());
            }
        }

        /// <summary>
        /// Line breaks may be CRLF, a bare CR or a bare LF. Leading whitespace and blank lines are
        /// dropped, but trailing spaces on the first line are kept, as the third case shows.
        /// </summary>
        [Theory]
        [InlineData("1 Mill Lane\r\nYork", "1 Mill Lane")]
        [InlineData("2 Mill Lane\rYork", "2 Mill Lane")]
        [InlineData(" \r\n 3 Mill Lane \nYork\n", "3 Mill Lane ")]
        [InlineData("4 Mill Lane", "4 Mill Lane")]
        public void APropertyIsNamedByTheFirstLineOfItsNormalisedAddress(string address, string name)
        {
            using (var callback = new ImportCallback())
            {
                callback.Report("Property", false, address, "late");

                Assert.Equal(new[] { "Income From Property: " + name + ": late" }, callback.GetErrorHandler().GetWarnings());
            }
        }

        [Fact]
        public void AnImportWithNoProblemIsSuccessful()
        {
            using (var callback = new ImportCallback())
            {
                // With nothing reported the import counts as successful.
                Assert.True(callback.WasImportSuccessful());
            }
        }

        [Fact]
        public unsafe void TheHelpButtonsShowTheirTopicsForTheCurrentTaxYear()
        {
            // The tax year is global host state, so it is saved here and restored in finally to
            // keep other tests unaffected.
            int saved = HostSupport.CurrentRealTaxYear;
            HostSupport.CurrentRealTaxYear = 2019;
            try
            {
                using (var callback = new ImportCallback())
                {
                    uint topic, year;
                    // The count is read first because native state persists across tests in the
                    // same process.
                    int calls = HelpCalls(&topic, &year);

                    callback.ShowHelpForImport(null, null);
                    Assert.Equal(calls + 1, HelpCalls(&topic, &year));
                    // Each help button passes its own topic number together with the tax year set
                    // above.
                    Assert.Equal(40009u, topic);
                    Assert.Equal(2019u, year);

                    callback.ShowHelpForSentStatus(null, null);
                    Assert.Equal(calls + 2, HelpCalls(&topic, &year));
                    Assert.Equal(40010u, topic);
                    Assert.Equal(2019u, year);
                }
            }
            finally
            {
                HostSupport.CurrentRealTaxYear = saved;
            }
        }

        [Fact]
        public void DisposingTheCallbackReleasesItsErrorHandler()
        {
            // Not in a using block, because the test disposes by hand and then inspects the
            // released state.
            var callback = new ImportCallback();
            IOnvioTaxQuestionnaireCallbackErrorHandler handler = callback.GetErrorHandler();

            callback.Dispose();

            // After disposal the callback hands out null. A handler fetched beforehand returns
            // null lists rather than empty ones.
            Assert.Null(callback.GetErrorHandler());
            Assert.Null(handler.GetErrors());
            Assert.Null(handler.GetWarnings());
        }

        [Fact]
        public unsafe void TheNativeSideGetsAUtf16CopyOfTheString()
        {
            // An 8-byte native block holds the char* slot that the marshaller fills with its copy.
            char** text = (char**)Module1.@new(8);
            // The non-ASCII characters show that the copy keeps UTF-16 code units.
            string value = "Zoë pays £12 €";

            using (new UnicodeStringMarshaller(text, value))
            {
                Assert.Equal(value, new string(*text));
                // The last code unit is read raw at byte offset 2 × (Length − 1). For this
                // 14-character string that is offset 26, which must hold 0x20AC, the euro sign.
                Assert.Equal((ushort)0x20AC, *(ushort*)((byte*)*text + 2 * (value.Length - 1)));
                // The copy is NUL-terminated just past its last character.
                Assert.Equal('\0', (*text)[value.Length]);
            }
            // The slot block was allocated by the test, so the test frees it.
            Module1.delete(text);
        }

        [Fact]
        public unsafe void DisposingTheContextFreesEachDisposableOnItsCleanUpList()
        {
            char** text = (char**)Module1.@new(8);
            void* block = Module1.@new(24);
            var context = new marshal_context();
            // The list mixes a marshaller, a plain object and a pointer handle. Disposal must
            // dispose the disposable items and pass over the plain object.
            context._clean_up_list.AddLast(new UnicodeStringMarshaller(text, "Leeds"));
            context._clean_up_list.AddLast(new object());
            context._clean_up_list.AddLast(PointerHandle(block));

            context.Dispose();
            // Disposing a second time checks that repeated disposal is tolerated.
            context.Dispose();

            // The test knows the handle freed its block when a fresh 24-byte allocation returns
            // the same address.
            Assert.True(block == Module1.@new(24));
            Module1.delete(block);
            Module1.delete(text);
        }

        [Fact]
        public unsafe void AFinalisedPointerHandleFreesItsBlockThroughTheModulesDelete()
        {
            void* block = Module1.@new(24);
            UnmanagedPointerHandle handle = PointerHandle(block);

            // Dispose(false) is invoked directly so the test need not wait for a finaliser.
            // SuppressFinalize then keeps the finaliser from running it again.
            typeof(UnmanagedPointerHandle).GetMethod("Dispose", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handle, new object[] { false });
            GC.SuppressFinalize(handle);

            Assert.True(block == Module1.@new(24));
            Module1.delete(block);
        }

        // Nothing in the module constructs an UnmanagedPointerHandle or sets its pointer, and Mono
        // reflection cannot set a pointer field: a small method stores it.
        private static unsafe UnmanagedPointerHandle PointerHandle(void* block)
        {
            // The dynamic method is owned by UnmanagedPointerHandle, which lets its IL store into
            // the private _ptr field.
            var setPointer = new DynamicMethod("SetPointer", null, new[] { typeof(UnmanagedPointerHandle), typeof(IntPtr) }, typeof(UnmanagedPointerHandle));
            ILGenerator il = setPointer.GetILGenerator();
            // The emitted body is just handle._ptr = pointer; return.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, typeof(UnmanagedPointerHandle).GetField("_ptr", BindingFlags.NonPublic | BindingFlags.Instance));
            il.Emit(OpCodes.Ret);
            var handle = new UnmanagedPointerHandle();
            ((Action<UnmanagedPointerHandle, IntPtr>)setPointer.CreateDelegate(typeof(Action<UnmanagedPointerHandle, IntPtr>)))(handle, new IntPtr(block));
            return handle;
        }

        // Nothing in the module calls the protected Handle* methods: the native callback's managed
        // side is reached through this derived class.
        private sealed class ImportCallback : DPTOnvioTaxQuestionnaireCallbackHandler
        {
            /// <summary>
            /// The base class takes a native callback pointer, and a fresh 4-byte native block is
            /// passed as that object.
            /// </summary>
            public unsafe ImportCallback() : base((COTQCallbackABC*)Module1.@new(4))
            {
            }

            /// <summary>
            /// Maps a schedule name and severity onto the matching protected handler. Any
            /// combination not listed falls through the switch and is ignored.
            /// </summary>
            public void Report(string schedule, bool isError, string name, string reason)
            {
                // For example, ("Pensions", false) gives "Pensions warning" and reaches
                // HandlePensionStateBenefitsImportWarning.
                switch (schedule + (isError ? " error" : " warning"))
                {
                    case "Property error": HandlePropertyImportError(name, reason); break;
                    case "Property warning": HandlePropertyImportWarning(name, reason); break;
                    case "Interest error": HandleInterestImportError(name, reason); break;
                    case "Interest warning": HandleInterestImportWarning(name, reason); break;
                    case "Pensions error": HandlePensionStateBenefitsImportError(name, reason); break;
                    case "Pensions warning": HandlePensionStateBenefitsImportWarning(name, reason); break;
                    case "Contributions error": HandlePensionContributionsImportError(name, reason); break;
                    case "Contributions warning": HandlePensionContributionsImportWarning(name, reason); break;
                }
            }
        }
    }
}
