/*
 * Drives the integration's lifecycle, notification and dialog entry points exported by Module1,
 * reading back what the framework, host windows and client database recorded. xUnit makes a fresh
 * instance per test. The constructor starts the integration for a 4-byte frame block with a
 * connection string and a user name. Dispose shuts the integration down and clears the shared
 * static records, so no test sees another's notifications. Results are queued on the entity
 * service manager before a call and checked afterwards in its Shown list or in HostWindows.Told.
 * Native message-box answers are set and counted through two imports.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Garrirel.Integration.Client.ImportLog;
using Garrirel.Integration.Common.Messages;
using Garrirel.Integration.Common.Metadata;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Implementation;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Interfaces;
using Xunit;

namespace Marvel.Tests
{
    public unsafe class LifecycleTests : IDisposable
    {
        /// <summary>
        /// Sets the answer the native message box returns. Dispose puts it back to 1 after each
        /// test.
        /// </summary>
        [DllImport("native")] private static extern void SetMessageBoxAnswer(int answer);
        [DllImport("native")] private static extern int MessageBoxCalls();

        /// <summary>
        /// The frame block serves only as an identity: its address is the first field of each
        /// notification string the host records.
        /// </summary>
        private readonly CMainFrame* frame = (CMainFrame*)Module1.@new(4);

        public LifecycleTests()
        {
            // Runs before every test because xUnit constructs a new instance per test.
            Module1.InitialiseTaxiIntegration(frame, Text("Server=tax;Database=practice"), Text("anne"));
        }

        public void Dispose()
        {
            // Called even when a test has already shut the integration down, since a second
            // DisposeIntegration is tolerated, as the first test checks.
            Module1.DisposeIntegration();
            // Told, Meanwhile and Records are static, so they are reset here to keep notifications
            // and records from leaking into the next test.
            HostWindows.Told.Clear();
            HostWindows.Meanwhile = null;
            ClientDatabase.Records.Clear();
            SetMessageBoxAnswer(1);
        }

        /// <summary>
        /// Copies the text into a native block one byte longer than the text, narrowing each char
        /// to a signed byte, which leaves ASCII text unchanged.
        /// </summary>
        private static sbyte* Text(string text)
        {
            sbyte* result = (sbyte*)Module1.@new((uint)text.Length + 1);
            for (int i = 0; i < text.Length; i++)
            {
                result[i] = (sbyte)text[i];
            }
            return result;
        }

        /// <summary>
        /// Always reads the current Integration.Instance, so it follows whichever integration the
        /// constructor started.
        /// </summary>
        private static EntityServiceManager Entities => Integration.Instance.EntityServiceManager;

        /// <summary>
        /// Reads an ATL string field of a native struct back as a managed string through its ANSI
        /// buffer.
        /// </summary>
        private static string String(ATL.ai* text) => new string(Module1.GetAnsiBuffer((ATL.CSimpleString*)text));

        [Fact]
        public void TheIntegrationStartsChangesUserAndStops()
        {
            var users = (TaxiIntegration.TaxablityProUserContextProvider)IntegrationManager.Instance.GetUserContextProvider();
            var configuration = (TaxiIntegration.TaxablityProConfigurationProvider)Integration.Instance.ConfigurationServiceManager.GetConfigurationProvider();
            // The user context reports the product name and the user name passed to the
            // constructor.
            Assert.Equal(("Taxability Pro", "anne"), (users.ProductName, users.CurrentUserContext.UserName));
            Assert.Equal("Server=tax;Database=practice", configuration.ConnectionString);
            Assert.Equal(1, Module1.IsIntegrationEnabled(null));
            // A queued synchronisation message reaches the frame as a Message notification
            // carrying the numeric result.
            Entities.SynchronizationQueue.Add(new EntityUpdateMessage { Result = MessageResult.Warning });
            Assert.Equal(new[] { $"{(int)frame} Message  {(int)MessageResult.Warning}" }, HostWindows.Told);

            Module1.UpdateIntegrationUser(Text("bob"));
            Assert.Equal("bob", users.CurrentUserContext.UserName);

            Module1.DisposeIntegration();
            Assert.Null(Integration.Instance);
            // A second shutdown after the instance is gone must not throw.
            Module1.DisposeIntegration();
        }

        [Fact]
        public void OptionsLogViewerAndErrorSummaryAreShown()
        {
            Module1.ShowOptions();
            // The window handle passed in becomes the owner of the log viewer.
            Module1.ShowExceptionLogViewer((HWND__*)0x1234);
            Assert.Equal((IntPtr)0x1234, Entities.LastOwner.Handle);
            // Only one report and one summary end up in Shown, so the null log shows nothing.
            Module1.ReportErrors(null);
            Module1.ReportErrors(new ImportExceptionLog());
            Assert.Equal(1, Integration.Instance.ConfigurationServiceManager.ShowOptionsCalls);
            Assert.Equal(new[] { "ImportExceptionReport", "ImportExceptionSummary" }, Entities.Shown);
        }

        [Fact]
        public void ReImportAndEditAreToldOnceWhileTheHostHandlesThem()
        {
            // Meanwhile runs while the host handles each notification. It raises both events again
            // from inside that handling, and the count guard keeps this from looping for ever.
            HostWindows.Meanwhile = () =>
            {
                if (HostWindows.Told.Count < 8)
                {
                    Entities.RaiseReImport("12", EntityType.Client_Person);
                    Entities.RaiseEditClient("12", EntityType.Client_Person);
                }
            };
            Entities.RaiseReImport("12", EntityType.Client_Person);
            Entities.RaiseEditClient("7", EntityType.Client_Trust);
            // An event raised while one of the same kind is being handled is dropped, but the
            // other kind still goes through. So the outer ReImport for 12 nests an Edit for 12,
            // and the outer Edit for 7 nests a ReImport for 12.
            Assert.Equal(new[]
            {
                $"{(int)frame} ReImport 12 {(int)EntityType.Client_Person}",
                $"{(int)frame} Edit 12 {(int)EntityType.Client_Person}",
                $"{(int)frame} Edit 7 {(int)EntityType.Client_Trust}",
                $"{(int)frame} ReImport 12 {(int)EntityType.Client_Person}",
            }, HostWindows.Told);
        }

        [Fact]
        public void TheSecuritySheetIsToldWhenItOwnsTheHandler()
        {
            CSecuritySheet* sheet = (CSecuritySheet*)Module1.@new(4);
            // A handler built for a security sheet addresses its notifications to the sheet, not
            // the main frame.
            new SynchronisationResponseHandler(sheet).OnReImport("3", EntityType.Client_Estate);
            Assert.Equal(new[] { $"{(int)sheet} ReImport 3 {(int)EntityType.Client_Estate}" }, HostWindows.Told);
        }

        [Fact]
        public void ABrokerMessageIsEditedAndResubmittedUntilOk()
        {
            var message = new CommonEntityBrokerMessage();
            // A Resubmit result sends the message back for another edit, and the Ok result ends
            // the loop, giving two Edit and ProcessMessage rounds.
            Entities.EditResults.Enqueue(new CommonEntityBrokerMessage { Result = MessageResult.Resubmit });
            Entities.EditResults.Enqueue(new EntitySynchronizationData { Result = MessageResult.Ok });
            Assert.NotNull(Module1.EditBrokerMessage(message, new Win32Window(null)));
            Assert.Equal(new[] { "Edit", "ProcessMessage", "Edit", "ProcessMessage" }, Entities.Shown);
            // Cancelling the process dialog makes the edit return null.
            Entities.ProcessResults.Enqueue(DialogResult.Cancel);
            Assert.Null(Module1.EditBrokerMessage(message, null));
        }

        [Theory]
        [InlineData(MessageResult.Reference, MessageResult.Ok, DialogResult.OK, 1)]
        [InlineData(MessageResult.Warning, MessageResult.Ok, DialogResult.OK, 0)]
        [InlineData(MessageResult.Failure, MessageResult.Ok, DialogResult.Cancel, 0)]
        [InlineData(MessageResult.Resubmit, MessageResult.Ok, DialogResult.OK, 1)]
        [InlineData(MessageResult.Resubmit, MessageResult.Rejected, DialogResult.OK, 0)]
        public void AVersionUpdateIsSubmitted(MessageResult first, MessageResult second, DialogResult processed, int expected)
        {
            // Two results and two dialog answers are queued so a Resubmit can go round a second
            // time. Resubmit then Ok gives 1, Resubmit then Rejected gives 0, and a Warning gives
            // 0 even when processed OK.
            Entities.UpdateResults.Enqueue(new EntityUpdateMessage { Result = first });
            Entities.UpdateResults.Enqueue(new EntityUpdateMessage { Result = second });
            Entities.ProcessResults.Enqueue(processed);
            Entities.ProcessResults.Enqueue(DialogResult.OK);
            Assert.Equal(expected, Module1.SubmitVersionUpdate(null, new EntityUpdateMessage()));
        }

        [Theory]
        [InlineData(false, DialogResult.Cancel, 1)]
        [InlineData(true, DialogResult.OK, 1)]
        [InlineData(true, DialogResult.Cancel, 0)]
        public void AChangeListIsConfirmed(bool resolveItems, DialogResult answer, int expected)
        {
            // Without resolve items the change list is accepted whatever the dialog answer; with
            // them the answer decides.
            var data = new EntitySynchronizationData();
            data.ChangeList.HasResolveItems = resolveItems;
            Entities.ChangeListResult = answer;
            Assert.Equal(expected, Module1.ConfirmChangeList(data));
        }

        [Theory]
        [InlineData(SynchronizationBehaviour.NoPromptThenSynchronize, true, 1)]
        [InlineData(SynchronizationBehaviour.PromptForSynchronizeSelectionOnly, false, 0)]
        [InlineData(SynchronizationBehaviour.PromptForAll, true, 0)]
        public void ChangesToSynchronizeFollowTheBehaviour(SynchronizationBehaviour behaviour, bool changes, int expected)
        {
            // The behaviour is passed by pointer. In these cases only NoPromptThenSynchronize with
            // changes yields 1, and the prompting behaviours yield 0 even when there are changes.
            Assert.Equal(expected, Module1.HasChangesToSynchronize(new EntitySynchronizationData { HasChanges = changes }, &behaviour));
        }

        [Theory]
        [InlineData(true, 0, "1 Trade St\r\nLeeds", "LS1 1AA")]
        [InlineData(false, 0, "9 Home Rd\r\nYork", "YO1 1AA")]
        [InlineData(true, 3, "1 Trade St\r\nLeeds\r\nWest", "LS1 1")]
        public void ASoleTradeAddressComesFromItsTradeElseItsContacts(bool tradeAddress, int logged, string address, string postcode)
        {
            // The sole trade has one trade, which may have its own address, and a contact address
            // to fall back on.
            var soleTrade = new ActivityEntity(DomainEntityType.SoleTrade) { EntityID = "ST1" };
            var trade = new Trade { EntityID = "T1" };
            soleTrade.Trades.Add(trade);
            if (tradeAddress)
            {
                // In the three-line set the blank middle line is dropped when the lines are
                // joined. The six-line set exceeds the limits passed below, so it is cut and
                // logged.
                string[] lines = logged > 0 ? new[] { "1 Trade St", "Leeds", "West", "Yorkshire", "England", "UK" } : new[] { "1 Trade St", "", "Leeds" };
                trade.TradeAddress = new PostalContact { AddressLines = lines, PostCode = "LS1 1AA " };
            }
            // Initialising the ActivityContact with the activity is enough to attach it; the
            // object itself is not kept.
            new ActivityContact { Activity = soleTrade, Contact = new PostalContact { AddressLines = new[] { "9 Home Rd", "York" }, PostCode = "YO1 1AA" } };
            var log = new ImportExceptionLog();
            var metadata = new Metadata();
            MarvelSoleTrade* native = (MarvelSoleTrade*)Module1.@new(52);
            // The last two arguments are the address and postcode length limits. With 23 and 5,
            // the address keeps three lines of 10, 5 and 4 characters joined by CRLF (23 in all)
            // and the postcode keeps its first 5. Each cut is logged, giving three entries.
            Module1.ValidateSoleTradeAddress(log, native, soleTrade, "C1", DomainEntityType.Person, metadata, logged > 0 ? 23 : 40, logged > 0 ? 5 : 8);
            Assert.Equal((address, postcode), (String(&native->m_Address), String(&native->m_Postcode)));
            Assert.Equal(logged, log.Entries.Count);
            Assert.All(log.Entries, entry => Assert.StartsWith("SoleTrade ST1: ", entry));
            // Three significant relationships are recorded either way. The relevance list differs
            // with the address that was used.
            Assert.Equal(3, metadata.SignificantRelationships.Count);
            Assert.Equal(tradeAddress ? new[] { Relevance.High, Relevance.High, Relevance.Low } : new[] { Relevance.Low, Relevance.Medium },
                metadata.Items.Select(item => item.Relevance).ToArray());
        }

        [Fact]
        public void FrameworkEntityTypesAndDatesResolve()
        {
            // Codes 1, 2, 4 and 5 map to their own types, while 0, 3 and the unlisted 9 all give
            // Client.
            Assert.Equal(
                new[] { EntityType.Client, EntityType.Agent, EntityType.Certificate, EntityType.Client, EntityType.New, EntityType.SubsidiaryCertificate, EntityType.Client },
                new[] { 0, 1, 2, 3, 4, 5, 9 }.Select(Module1.ResolveFrameWorkEntityType).ToArray());
            Assert.True(Module1.ValidDate(new DateTime(2026, 12, 31)));
        }

        [Theory]
        [InlineData(DialogResult.OK, 0, 1, 1, "Smith & Co")]
        [InlineData(DialogResult.OK, 44, 7, 0, "")]
        [InlineData(DialogResult.OK, 44, 6, 1, "Smith & Co")]
        [InlineData(DialogResult.Cancel, 0, 1, 0, "")]
        public void ThePracticeTheUserSelectsIsImported(DialogResult selection, int linkedClient, int answer, int expected, string name)
        {
            // The practice is what the entity selection dialog returns. Client record 44 is linked
            // to it only when linkedClient is non-zero.
            var practice = new ActivityEntity(DomainEntityType.Practice) { EntityID = "P1", Name = "Smith & Co", ReferenceCompany = "SC" };
            var data = new EntitySynchronizationData();
            data.SubjectEntity.SelectedEntity = practice;
            (Entities.SelectionResult, Entities.Selection) = (selection, data);
            ClientDatabase.Records[44] = new ClientRecord { ID = 44, LinkedEntityType = DomainEntityType.Practice, LinkedEntityID = linkedClient != 0 ? "P1" : null };
            // The answer the message box returns: in these cases 6 lets the import go on and 7
            // stops it with an empty name.
            SetMessageBoxAnswer(answer);
            int asked = MessageBoxCalls();
            MarvelPracticeEntity* native = (MarvelPracticeEntity*)Module1.@new(76);
            Assert.Equal(expected, Module1.ImportMarvelPracticeData(native));
            Assert.Equal((name, expected == 1 ? "SC" : ""), (String(&native->m_Name), String(&native->m_ReferenceCompany)));
            // The box is shown only when a client record is already linked to the practice.
            Assert.Equal(linkedClient != 0 ? 1 : 0, MessageBoxCalls() - asked);
            // The entity selection dialog is the first entry shown in every case.
            Assert.Equal("EntitySelection 2", Entities.Shown[0]);
        }
    }
}
