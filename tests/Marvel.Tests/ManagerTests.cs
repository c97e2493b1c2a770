/*
 * Tests the native integration manager and its buttons, panels and dialogs by calling Module1
 * exports on raw native blocks. Blocks come from Module1.@new at the sizes those types take.
 * Fields without a named member are written at fixed byte offsets. Window handles stored in a
 * block are ids into StandInWindows, whose recorded state the tests check: enabled, text,
 * invalidation counts and item data. Tests that need the managed framework wrap themselves in
 * TestIntegration, whose SystemConfiguration they change before calling. Stored records are read
 * back through TaxDatabase.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Garrirel.Integration.Client;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base;
using Xunit;

namespace Marvel.Tests
{
    public unsafe class ManagerTests
    {
        /// <summary>
        /// Returns a byte pointer so fields can be addressed at byte offsets.
        /// </summary>
        private static byte* Block(uint size) => (byte*)Module1.@new(size);

        /// <summary>
        /// The appended NUL makes a C string for AssignString. The bytes stay pinned only for that
        /// call.
        /// </summary>
        private static void SetText(byte* slot, string text)
        {
            fixed (byte* ansi = Encoding.ASCII.GetBytes(text + "\0"))
            {
                Module1.AssignString((ATL.ai*)slot, (sbyte*)ansi);
            }
        }

        /// <summary>
        /// Creates a window, writes its id into the block at the offset (32 unless the type keeps
        /// its handle elsewhere) and returns the window so the test can check its state.
        /// </summary>
        private static StandInWindow Window(byte* wnd, int offset = 32)
        {
            *(int*)(wnd + offset) = StandInWindows.Create();
            return StandInWindows.Get(*(int*)(wnd + offset));
        }

        /// <summary>
        /// Builds a 1668-byte manager with the client type and id at offsets 156 and 160, which is
        /// where launching reads the client to load.
        /// </summary>
        private static CIntegrationManager* Manager(MarvelClientType type, int id)
        {
            byte* manager = Block(1668);
            *(int*)(manager + 156) = (int)type;
            *(int*)(manager + 160) = id;
            return (CIntegrationManager*)manager;
        }

        [Fact]
        public void LaunchLoadsTheClientOnlyWhileTheIntegrationIsOn()
        {
            using (TestIntegration integration = new TestIntegration())
            {
                CIntegrationManager* manager = Manager(MarvelClientType.Estate, 42);
                fixed (byte* control = Encoding.ASCII.GetBytes("Summary\0"))
                {
                    // With the integration on, launching loads the client id into m_LoadID, stores
                    // the initial control name and returns 1.
                    Assert.Equal(1, Module1.LaunchWithParent(manager, null, (sbyte*)control));
                }
                Assert.Equal(42, manager->m_LoadID.m_lID);
                Assert.Equal(1, Module1.IsLoadType2(manager));
                Assert.Equal("Summary", new string(Module1.GetAnsiBuffer((ATL.CSimpleString*)&manager->m_strInitialControl)));

                // Once the configuration disables integration, Launch returns 0 and m_LoadID keeps
                // 42 although the client id is now 7.
                integration.Configuration.General.DisableIntegration = true;
                manager->m_ClientID.m_lID = 7;
                Assert.Equal(0, Module1.Launch(manager));
                Assert.Equal(42, manager->m_LoadID.m_lID);
            }
        }

        /// <summary>
        /// Status 0 picks the slot at 1572 and string 6005, and 1 and 9 pick later slots. Status 7,
        /// not among 0, 1 and 9, gives the first slot and 6003.
        /// </summary>
        [Theory]
        [InlineData(0, 1572, 6005u)]
        [InlineData(1, 1580, 6007u)]
        [InlineData(9, 1596, 6011u)]
        [InlineData(7, 1564, 6003u)]
        public void EachStatusHasItsBitmapAndText(int status, int bitmapOffset, uint stringId)
        {
            byte* manager = Block(1668);
            // The five bitmap slots lie 8 bytes apart from 1564 to 1596. Each is marked with
            // 0x5A5A and loaded with its offset as the resource id.
            for (int offset = 1564; offset <= 1596; offset += 8)
            {
                *(int*)(manager + offset) = 0x5A5A;
                Assert.Equal(1, Module1.LoadBitmap((CBitmap*)(manager + offset), (uint)offset));
            }
            // The expected handle is the word 4 bytes into the chosen slot, where LoadBitmap left
            // it.
            Assert.Equal((nint)(*(int*)(manager + bitmapOffset + 4)), (nint)Module1.GetStatusBitmap((CIntegrationManager*)manager, status));
            Assert.Equal(stringId, Module1.GetStatusStringId((CIntegrationManager*)manager, status));
        }

        /// <summary>
        /// Integration needs the module flag clear, the host setting on and the framework not
        /// disabling it. Synchronisation needs the first two plus its own framework flag, so
        /// noIntegration alone gives (0, 1).
        /// </summary>
        [Theory]
        [InlineData(0, 1, false, false, 1, 1)]
        [InlineData(1, 1, false, false, 0, 0)]
        [InlineData(0, 0, false, false, 0, 0)]
        [InlineData(0, 1, true, false, 0, 1)]
        [InlineData(0, 1, false, true, 1, 0)]
        public void TheModuleHostOrFrameworkMaySwitchItOff(int moduleFlag, int hostSetting, bool noIntegration, bool noSynchronization, int integration, int synchronization)
        {
            // The host setting lives 8 bytes into the host settings and is shared by every test,
            // so it is put back to 1 in finally.
            int* setting = (int*)(Module1.GetHostSettings(Module1.GetHostApplication()) + 8);
            using (TestIntegration framework = new TestIntegration())
            {
                framework.Configuration.General.DisableIntegration = noIntegration;
                framework.Configuration.Synchronization.Behaviour.DisableSynchronization = noSynchronization;
                // integrationSwitchedOff is module-wide, so it is reset in finally.
                Module1.integrationSwitchedOff = moduleFlag;
                *setting = hostSetting;
                try
                {
                    Assert.Equal(integration, Module1.IsIntegrationEnabled(null));
                    Assert.Equal(synchronization, Module1.IsSynchronizationEnabled(null));
                }
                finally
                {
                    Module1.integrationSwitchedOff = 0;
                    *setting = 1;
                }
            }
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(0, false)]
        public void BankingProvidersAreCountedOnce(int providers, bool expected)
        {
            using (new TestIntegration())
            {
                for (int i = 0; i < providers; i++)
                {
                    IntegrationManager.Instance.BankingProviders.Add(new ProviderServiceBase());
                }
                CIntegrationManager* manager = Manager(MarvelClientType.Person, 1);
                // -1 makes the manager ask the framework. The count it gets is reused, so the
                // provider added afterwards does not change the answer and only one request is
                // made.
                manager->m_nBankingProviders = -1;
                Assert.Equal(expected, Module1.HasBankingProviders(manager));
                IntegrationManager.Instance.BankingProviders.Add(new ProviderServiceBase());
                Assert.Equal(expected, Module1.HasBankingProviders(manager));
                Assert.Equal(1, IntegrationManager.Instance.ProviderServiceRequests);
            }
        }

        [Fact]
        public void ABalloonClickActivatesItsButtonWhichLaunchesAndAResetDeactivatesIt()
        {
            using (new TestIntegration())
            {
                CIntegrationManager* manager = Manager(MarvelClientType.Trust, 9);
                CIntegrationBalloon* balloon = (CIntegrationBalloon*)Block(132);
                CIntegrationBalloonButton* button = (CIntegrationBalloonButton*)Block(680);
                // The button keeps its window id at offset 504 rather than 32.
                StandInWindow window = Window((byte*)button, 504);
                Module1.ButtonSetManager(button, manager);
                Module1.SetBalloonButton(balloon, (CWnd*)button);
                *(int*)((byte*)balloon + 132) = 0x5A5A;
                // A left click on the balloon activates its button, repaints it once and launches
                // the manager as load type 1.
                Module1.BalloonOnLButtonDown(balloon, 0, default(CPoint));
                Assert.Equal(1, button->m_bActive);
                Assert.Equal(1, window.Invalidated);
                Assert.Equal(1, Module1.IsLoadType1(manager));

                manager->m_pPrimaryButton = (int)(nint)button;
                manager->m_ClientID.m_nType = MarvelClientType.Partnership;
                // Resetting the primary button deactivates it and repaints it again. The load type
                // stays 1 even though the client type changed.
                Module1.ResetPrimaryButton(manager);
                Assert.Equal(0, button->m_bActive);
                Assert.Equal(2, window.Invalidated);
                Assert.Equal(1, Module1.IsLoadType1(manager));
            }
        }

        [Fact]
        public void APanelKeepsItsManagerAndFlagsAndRedrawsOnFocus()
        {
            CIntegrationManager* manager = Manager(MarvelClientType.Person, 1);
            CIntegrationPanel* panel = (CIntegrationPanel*)Block(156);
            StandInWindow window = Window((byte*)panel);
            // The last two arguments set the no-menu and no-left-click flags. Initialising also
            // marks the manager as needing a resync.
            Module1.PanelInitialise(panel, manager, 1, 1);
            Assert.Equal((int)(nint)manager, panel->m_pManager);
            Assert.Equal(1, panel->m_bNoMenu & panel->m_bNoLeftClick);
            Assert.Equal(1, Module1.GetPanelNeedsToReSync(manager));

            // Gaining and losing focus each set m_bFocus and repaint, so two invalidations are
            // counted.
            Module1.PanelOnSetFocus(panel, null);
            Assert.Equal(1, panel->m_bFocus);
            Module1.PanelOnKillFocus(panel, null);
            Assert.Equal(0, panel->m_bFocus);
            Assert.Equal(2, window.Invalidated);
        }

        [Fact]
        public void OkNeedsASelectedBusinessAndSelectingKeepsItsDataAndCloses()
        {
            CSelectBusinessDlg* dialog = (CSelectBusinessDlg*)Block(4644);
            Assert.Equal(1, Module1.CreateDialog((CDialog*)dialog, 6016, null));
            Module1.SelectBusinessDoDataExchange(dialog, null);
            // After creation and data exchange, the ids of the list and OK button windows sit at
            // offsets 4280 and 4536.
            StandInWindow list = StandInWindows.Get(*(int*)((byte*)dialog + 4280));
            StandInWindow ok = StandInWindows.Get(*(int*)((byte*)dialog + 4536));
            list.ItemData.AddRange(new[] { 31, 32 });

            // With no selection, OK is disabled and selecting stores 0.
            Module1.SelectBusinessUpdateOkButton(dialog);
            Assert.False(ok.Enabled);
            Module1.SelectBusinessOnSelect(dialog);
            Assert.Equal(0, dialog->m_nSelectedItem);

            // Selecting the second entry enables OK and stores its item data, 32. It also closes
            // the dialog, so the dialog's window id no longer resolves.
            list.CurrentSelection = 1;
            Module1.SelectBusinessUpdateOkButton(dialog);
            Assert.True(ok.Enabled);
            Module1.SelectBusinessOnSelect(dialog);
            Assert.Equal(32, dialog->m_nSelectedItem);
            Assert.Null(StandInWindows.Get(dialog->m_hWnd));
        }

        [Fact]
        public void TheWarningIsTitledWithTheProductAndTellsWhetherItIsUnchecked()
        {
            CIntegrationWarningDlg* dialog = (CIntegrationWarningDlg*)Block(172);
            Module1.CreateDialog((CDialog*)dialog, 6014, null);
            StandInWindow window = StandInWindows.Get(dialog->m_hWnd);
            // The dialog is titled with the product name and starts unchecked until m_bWarning is
            // set.
            Assert.Equal(1, Module1.WarningDlgOnInitDialog(dialog));
            Assert.Equal("Taxability Pro", window.Text);
            Assert.Equal(1, Module1.IsWarningUnchecked(dialog));
            dialog->m_bWarning = 1;
            Assert.Equal(0, Module1.IsWarningUnchecked(dialog));

            // DisableWnd and EnableWnd act on the dialog's own window.
            Module1.DisableWnd((CWnd*)dialog);
            Assert.False(window.Enabled);
            Module1.EnableWnd((CWnd*)dialog);
            Assert.True(window.Enabled);
        }

        [Fact]
        public void TheBusinessListsMessagesGoToTheDialog()
        {
            int[] entries = new int[19];
            // Copies the first 19 ints of the entry table: three six-int entries, then the first
            // word of the end marker.
            Marshal.Copy((IntPtr)Module1.SelectBusinessGetMessageMap(null)->lpEntries, entries, 0, 19);
            Assert.Equal(new[] { 0x111, 1, 6019, 6019, 0, 0, 0x111, 2, 6019, 6019, 0, 0, 0x111, 0, 1, 1, 0, 0, 0 }, entries);
        }

        [Fact]
        public void APartnershipIsLinkedWhenNewAndAlwaysStored()
        {
            byte* record = Block(8);
            ClientsPartnerships* partnership = (ClientsPartnerships*)Block(148);
            partnership->m_Link = 5;
            SetText((byte*)&partnership->m_CorpRef, "C1");
            Module1.StorePartnership((TPro.CPartnership*)record, partnership);
            // A second store with link 6 keeps the first link, 5, while the record counts two
            // updates and stays linked.
            partnership->m_Link = 6;
            Module1.StorePartnership((TPro.CPartnership*)record, partnership);
            Assert.Equal(5, TaxDatabase.Get(record, "Link"));
            Assert.Equal("C1", TaxDatabase.Get(record, "CorpRef"));
            Assert.Equal(2, TaxDatabase.Get(record, "Updates"));
            Assert.Equal(true, TaxDatabase.Get(record, "Linked"));
        }

        [Theory]
        [InlineData("", "", null, null)]
        [InlineData("M", "D", "M", "D")]
        public void ATrusteesOptionalFieldsAreStoredOnlyWhenGiven(string my, string nd, string storedMy, string storedNd)
        {
            // Empty text leaves ccz and ccy unset (null) and non-empty text is stored. The id at
            // offset 0 and one update are stored either way.
            byte* record = Block(8);
            byte* trustee = Block(128);
            *(int*)trustee = 12;
            SetText(trustee + 52, my);
            SetText(trustee + 72, nd);
            Module1.StoreTrustee((TPro.CTrustee*)record, (MarvelTrusteeEntity*)trustee);
            Assert.Equal(12, TaxDatabase.Get(record, "ID"));
            Assert.Equal(storedMy, TaxDatabase.Get(record, "ccz"));
            Assert.Equal(storedNd, TaxDatabase.Get(record, "ccy"));
            Assert.Equal(1, TaxDatabase.Get(record, "Updates"));
        }

        [Fact]
        public void ASettlorIsStored()
        {
            byte* record = Block(8);
            byte* settlor = Block(96);
            *(int*)settlor = 3;
            SetText(settlor + 64, "Ref");
            // The reference at offset 64 goes to ccr and the id at offset 0 to ID, in one update.
            Module1.StoreSettlor((TPro.CSettlor*)record, (MarvelSettlorEntity*)settlor);
            Assert.Equal("Ref", TaxDatabase.Get(record, "ccr"));
            Assert.Equal(3, TaxDatabase.Get(record, "ID"));
            Assert.Equal(1, TaxDatabase.Get(record, "Updates"));
        }

        [Fact]
        public void PracticeDataIsStoredAndItsDefaultCorrespondentCreatedOnce()
        {
            byte* record = Block(8);
            byte* practice = Block(76);
            SetText(practice + 72, "EMP1");
            Module1.LoadPracticeData((MarvelPracticeEntity*)practice, (TPro.CPracticeAddress*)record);
            // Loading twice still leaves one correspondent, so the default correspondent is
            // created only when missing.
            Module1.LoadPracticeData((MarvelPracticeEntity*)practice, (TPro.CPracticeAddress*)record);
            Assert.Equal(1, TaxDatabase.Get(record, "Integrated"));
            Assert.Equal("EMP1", TaxDatabase.Get(record, "CloudReferenceEMP"));
            Assert.Equal(1, TaxDatabase.Get(record, "Correspondants"));
        }
    }

    // The framework started for a test with this configuration, disposed after.
    internal sealed class TestIntegration : IConfigurationProvider, IUserContextProvider, IDisposable
    {
        /// <summary>
        /// Tests change this after construction. The framework sees each change through
        /// GetSystemConfiguration, which returns this same object.
        /// </summary>
        public readonly SystemConfiguration Configuration = new SystemConfiguration();

        public TestIntegration()
        {
            // Initialize receives this object, which implements both provider interfaces, and it
            // is then wrapped as the configuration provider.
            Integration.Initialize(this);
            Integration.Instance.ConfigurationServiceManager.SetConfigurationProviderAndWrap(this);
        }

        public UserContext CurrentUserContext { get; set; }

        public SystemConfiguration GetSystemConfiguration() => Configuration;

        /// <summary>
        /// Ends the framework instance started in the constructor.
        /// </summary>
        public void Dispose() => Integration.Instance.Dispose();
    }
}
