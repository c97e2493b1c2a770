using System;
using System.Text;
using Garrirel.Integration.Client;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base;
using Garrirel.Integration.Framework.Interfaces;
using Xunit;

namespace Marvel.Tests
{
    public unsafe class ManagerTests
    {
        private static byte* Block(uint size) => (byte*)Module1.@new(size);

        private static void SetText(byte* slot, string text)
        {
            fixed (byte* ansi = Encoding.ASCII.GetBytes(text + "\0"))
            {
                Module1.AssignString((ATL.ai*)slot, (sbyte*)ansi);
            }
        }

        private static string Text(byte* slot) => new string(Module1.GetAnsiBuffer((ATL.cg*)slot));

        private static StandInWindow Window(byte* wnd, int offset = 32)
        {
            *(int*)(wnd + offset) = StandInWindows.Create();
            return StandInWindows.Get(*(int*)(wnd + offset));
        }

        private static CIntegrationManager* Manager(MarvelClientType type, int id)
        {
            byte* manager = Block(1668);
            *(int*)(manager + 156) = (int)type;
            *(int*)(manager + 160) = id;
            return (CIntegrationManager*)manager;
        }

        [Fact]
        public void LaunchLoadsTheManagersClientOnlyWhileTheIntegrationIsOn()
        {
            using (TestIntegration integration = new TestIntegration())
            {
                CIntegrationManager* manager = Manager(MarvelClientType.Estate, 42);
                fixed (byte* control = Encoding.ASCII.GetBytes("Summary\0"))
                {
                    Assert.Equal(1, Module1.LaunchWithParent(manager, null, (sbyte*)control));
                }
                CMarvelTaxyID loaded;
                Module1.GetLoadID(manager, &loaded);
                Assert.Equal(42, loaded.m_lID);
                Assert.Equal(1, Module1.IsLoadType2(manager));
                Assert.Equal("Summary", Text((byte*)manager + 164));

                integration.Configuration.General.DisableIntegration = true;
                *(int*)((byte*)manager + 160) = 7;
                Assert.Equal(0, Module1.Launch(manager));
                Assert.Equal(42, Module1.GetLoadID(manager, &loaded)->m_lID);
            }
        }

        [Theory]
        [InlineData(0, 1572, 6005u)]
        [InlineData(1, 1580, 6007u)]
        [InlineData(4, 1588, 6008u)]
        [InlineData(9, 1596, 6011u)]
        [InlineData(11, 1564, 6003u)]
        [InlineData(7, 1564, 6003u)]
        public void EachStatusHasItsBitmapAndText(int status, int bitmapOffset, uint stringId)
        {
            byte* manager = Block(1668);
            for (int offset = 1564; offset <= 1596; offset += 8)
            {
                *(int*)(manager + offset) = 0x5A5A;
                Assert.Equal(1, Module1.LoadBitmap((CBitmap*)(manager + offset), (uint)offset));
            }
            Assert.Equal(*(int*)(manager + bitmapOffset + 4), (int)(nint)Module1.GetStatusBitmap((CIntegrationManager*)manager, status));
            Assert.Equal(stringId, Module1.GetStatusStringId((CIntegrationManager*)manager, status));
        }

        [Theory]
        [InlineData(0, 1, false, false, 1, 1)]
        [InlineData(1, 1, false, false, 0, 0)]
        [InlineData(0, 0, false, false, 0, 0)]
        [InlineData(0, 1, true, false, 0, 1)]
        [InlineData(0, 1, false, true, 1, 0)]
        public void TheModuleTheHostAndTheFrameworkMaySwitchTheIntegrationOff(int moduleFlag, int hostSetting, bool disableIntegration, bool disableSynchronization, int integrationEnabled, int synchronizationEnabled)
        {
            int* setting = (int*)(Module1.bzl(Module1.bzk()) + 8);
            using (TestIntegration integration = new TestIntegration())
            {
                integration.Configuration.General.DisableIntegration = disableIntegration;
                integration.Configuration.Synchronization.Behaviour.DisableSynchronization = disableSynchronization;
                Module1.xd = moduleFlag;
                *setting = hostSetting;
                try
                {
                    CIntegrationManager* manager = Manager(MarvelClientType.Person, 1);
                    Assert.Equal(integrationEnabled, Module1.IsIntegrationEnabled(manager));
                    Assert.Equal(synchronizationEnabled, Module1.IsSynchronizationEnabled(manager));
                }
                finally
                {
                    Module1.xd = 0;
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
                *(int*)((byte*)manager + 1664) = -1;
                Assert.Equal(expected, Module1.HasBankingProviders(manager));
                IntegrationManager.Instance.BankingProviders.Add(new ProviderServiceBase());
                Assert.Equal(expected, Module1.HasBankingProviders(manager));
                Assert.Equal(1, IntegrationManager.Instance.ProviderServiceRequests);
            }
        }

        [Fact]
        public void AClickOnTheBalloonActivatesItsButtonWhichLaunchesAndAResetDeactivatesIt()
        {
            using (new TestIntegration())
            {
                CIntegrationManager* manager = Manager(MarvelClientType.Trust, 9);
                byte* balloon = Block(132);
                byte* button = Block(680);
                StandInWindow buttonWindow = Window(button, 504);
                Module1.arj((CIntegrationBalloonButton*)button, manager);
                Module1.SetBalloonButton((CIntegrationBalloon*)balloon, (CWnd*)button);
                *(int*)(balloon + 132) = 0x5A5A;
                Module1.BalloonOnLButtonDown((CIntegrationBalloon*)balloon, 0, default(CPoint));
                Assert.Equal(1, *(int*)(button + 672));
                Assert.Equal(1, buttonWindow.Invalidated);
                Assert.Equal(1, Module1.IsLoadType1(manager));

                *(int*)((byte*)manager + 1636) = (int)(nint)button;
                *(int*)((byte*)manager + 156) = (int)MarvelClientType.Partnership;
                Module1.ResetPrimaryButton(manager);
                Assert.Equal(0, *(int*)(button + 672));
                Assert.Equal(2, buttonWindow.Invalidated);
                Assert.Equal(1, Module1.IsLoadType1(manager));
            }
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(-1, -1)]
        public void AButtonIsCreatedUnlessItsWindowFails(int defaultResult, int expected)
        {
            byte* button = Block(680);
            Window(button).DefaultResult = defaultResult;
            Assert.Equal(expected, Module1.ButtonOnCreate((CIntegrationBalloonButton*)button, null));
        }

        [Fact]
        public void APanelKeepsItsManagerAndFlagsAndRedrawsOnFocus()
        {
            CIntegrationManager* manager = Manager(MarvelClientType.Person, 1);
            byte* panel = Block(156);
            StandInWindow window = Window(panel);
            Module1.PanelInitialise((CIntegrationPanel*)panel, manager, 1, 1);
            Assert.Equal((int)(nint)manager, *(int*)(panel + 144));
            Assert.Equal(1, *(int*)(panel + 148));
            Assert.Equal(1, *(int*)(panel + 152));
            Assert.Equal(1, Module1.GetPanelNeedsToReSync(manager));

            Module1.PanelOnSetFocus((CIntegrationPanel*)panel, null);
            Assert.Equal(1, *(int*)(panel + 132));
            Module1.PanelOnKillFocus((CIntegrationPanel*)panel, null);
            Assert.Equal(0, *(int*)(panel + 132));
            Assert.Equal(2, window.Invalidated);

            CMenu* menu = (CMenu*)Block(8);
            Assert.Equal(1, Module1.LoadMenu(menu, 6001));
            Assert.NotEqual(0, menu->m_hMenu);
        }

        [Fact]
        public void TheBusinessListEnablesOkOnlyWithASelectionAndSelectingKeepsTheLinesDataAndCloses()
        {
            byte* dialog = Block(4644);
            Assert.Equal(1, Module1.CreateDialog((CDialog*)dialog, 6016, null));
            Module1.SelectBusinessDoDataExchange((CSelectBusinessDlg*)dialog, null);
            StandInWindow list = StandInWindows.Get(*(int*)(dialog + 4280));
            StandInWindow ok = StandInWindows.Get(*(int*)(dialog + 4536));
            list.ItemData.AddRange(new[] { 31, 32 });

            Module1.SelectBusinessUpdateOkButton((CSelectBusinessDlg*)dialog);
            Assert.False(ok.Enabled);
            Module1.SelectBusinessOnSelect((CSelectBusinessDlg*)dialog);
            Assert.Equal(0, *(int*)(dialog + 4640));

            list.CurrentSelection = 1;
            Module1.SelectBusinessUpdateOkButton((CSelectBusinessDlg*)dialog);
            Assert.True(ok.Enabled);
            Module1.SelectBusinessOnSelect((CSelectBusinessDlg*)dialog);
            Assert.Equal(32, *(int*)(dialog + 4640));
            Assert.Null(StandInWindows.Get(*(int*)(dialog + 32)));
        }

        [Fact]
        public void TheWarningIsTitledWithTheProductAndTellsWhetherItIsUnchecked()
        {
            byte* dialog = Block(172);
            Module1.CreateDialog((CDialog*)dialog, 6014, null);
            StandInWindow window = StandInWindows.Get(*(int*)(dialog + 32));
            Assert.Equal(1, Module1.WarningDlgOnInitDialog((CIntegrationWarningDlg*)dialog));
            Assert.Equal("Taxability Pro", window.Text);
            Assert.Equal(1, Module1.IsWarningUnchecked((CIntegrationWarningDlg*)dialog));
            *(int*)(dialog + 168) = 1;
            Assert.Equal(0, Module1.IsWarningUnchecked((CIntegrationWarningDlg*)dialog));

            Module1.ami((CWnd*)dialog);
            Assert.False(window.Enabled);
            Module1.amh((CWnd*)dialog);
            Assert.True(window.Enabled);
        }

        [Fact]
        public void TheDialogsExchangeTheirControlsAndLayThemOut()
        {
            byte* updates = Block(4528);
            Module1.alt((CAccountsDataUpdatesDlg*)updates, null);
            Assert.NotNull(StandInWindows.Get(*(int*)(updates + 4248 + 32)));
            Assert.NotNull(StandInWindows.Get(*(int*)(updates + 4400 + 32)));
            Assert.Equal(6, Module1.alw((CAccountsDataUpdatesDlg*)updates, 6024));

            byte* exclusion = Block(4384);
            Module1.aqw((CEntityExclusionDlg*)exclusion, null);
            Assert.NotNull(StandInWindows.Get(*(int*)(exclusion + 4248 + 32)));
            Assert.Equal(16, Module1.arb((CEntityExclusionDlg*)exclusion, 6023));
            Assert.Equal(6, Module1.SelectBusinessGetControlLayout(null, 6019));
        }

        public static TheoryData<int, int[]> MessageMaps => new TheoryData<int, int[]>
        {
            { 0, new[] { 0x84, 0x201 } },
            { 1, new[] { 0x1, 0x84, 0x201 } },
            { 2, new[] { 0x14, 0x7, 0x8, 0x84 } },
            { 3, new int[0] },
            { 4, new int[0] },
            { 5, new[] { 0x111, 0x111, 0x111 } },
        };

        [Theory]
        [MemberData(nameof(MessageMaps))]
        public void EachWindowsMessageMapNamesTheMessagesItsHandlersAnswer(int window, int[] messages)
        {
            AFX_MSGMAP* map = window == 0 ? Module1.GetBalloonMessageMap(null)
                : window == 1 ? Module1.GetBalloonButtonMessageMap(null)
                : window == 2 ? Module1.GetPanelMessageMap(null)
                : window == 3 ? Module1.ama(null)
                : window == 4 ? Module1.aqx(null)
                : Module1.SelectBusinessGetMessageMap(null);
            int* entry = (int*)(nint)map->lpEntries;
            for (int i = 0; i < messages.Length; i++, entry += 6)
            {
                Assert.Equal(messages[i], entry[0]);
            }
            Assert.Equal(0, entry[0]);
        }

        [Fact]
        public void ARestoredResourceHandleIsTheOneResourcesComeFrom()
        {
            int* handle = (int*)((byte*)Module1.AfxGetModuleState() + 12);
            int saved = *handle;
            CResourceHandleTrack track = new CResourceHandleTrack { m_hOld = saved, m_hNew = saved + 8 };
            Module1.aqp(&track);
            Assert.Equal(saved + 8, (int)(nint)Module1.AfxFindResourceHandle(1, 2));
            *handle = saved;
        }

        [Fact]
        public void APartnershipIsLinkedWhenNewAndAlwaysStored()
        {
            byte* record = Block(8);
            byte* partnership = Block(148);
            *(int*)partnership = 5;
            SetText(partnership + 4, "C1");
            SetText(partnership + 8, "R1");
            Module1.StorePartnership((TPro.CPartnership*)record, (ClientsPartnerships*)partnership);
            *(int*)partnership = 6;
            Module1.StorePartnership((TPro.CPartnership*)record, (ClientsPartnerships*)partnership);
            Assert.Equal(5, TaxDatabase.Get(record, "Link"));
            Assert.Equal("C1", TaxDatabase.Get(record, "CorpRef"));
            Assert.Equal("R1", TaxDatabase.Get(record, "ClientRef"));
            Assert.Equal(2, TaxDatabase.Get(record, "Updates"));
            Assert.Equal(true, TaxDatabase.Get(record, "Linked"));
        }

        [Theory]
        [InlineData("", "", null, null)]
        [InlineData("M", "D", "M", "D")]
        public void ATrusteeIsStoredWithItsOptionalFieldsOnlyWhenGiven(string my, string nd, string storedMy, string storedNd)
        {
            byte* record = Block(8);
            byte* trustee = Block(128);
            *(int*)trustee = 12;
            SetText(trustee + 4, "Name");
            SetText(trustee + 52, my);
            SetText(trustee + 72, nd);
            Module1.StoreTrustee((TPro.CTrustee*)record, (MarvelTrusteeEntity*)trustee);
            Assert.Equal("Name", TaxDatabase.Get(record, "cds"));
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
            SetText(settlor + 4, "Name");
            SetText(settlor + 64, "Ref");
            Module1.StoreSettlor((TPro.CSettlor*)record, (MarvelSettlorEntity*)settlor);
            Assert.Equal("Name", TaxDatabase.Get(record, "ccx"));
            Assert.Equal("Ref", TaxDatabase.Get(record, "ccr"));
            Assert.Equal(3, TaxDatabase.Get(record, "ID"));
            Assert.Equal(1, TaxDatabase.Get(record, "Updates"));
        }

        [Fact]
        public void PracticeDataIsStoredAndTheDefaultCorrespondentIsCreatedOnce()
        {
            byte* record = Block(8);
            byte* practice = Block(76);
            SetText(practice + 8, "logo.bmp");
            SetText(practice + 72, "EMP1");
            Module1.LoadPracticeData((MarvelPracticeEntity*)practice, (TPro.CPracticeAddress*)record);
            Module1.LoadPracticeData((MarvelPracticeEntity*)practice, (TPro.CPracticeAddress*)record);
            Assert.Equal(1, TaxDatabase.Get(record, "Integrated"));
            Assert.Equal("logo.bmp", TaxDatabase.Get(record, "LogoFileSpec"));
            Assert.Equal("EMP1", TaxDatabase.Get(record, "CloudReferenceEMP"));
            Assert.Equal(1, TaxDatabase.Get(record, "Correspondants"));
        }
    }

    // The framework started for a test with this configuration, disposed after.
    internal sealed class TestIntegration : IConfigurationProvider, IUserContextProvider, IDisposable
    {
        public readonly SystemConfiguration Configuration = new SystemConfiguration();

        public TestIntegration()
        {
            Integration.Initialize(this);
            Integration.Instance.ConfigurationServiceManager.SetConfigurationProviderAndWrap(this);
        }

        public UserContext CurrentUserContext { get; set; }

        public SystemConfiguration GetSystemConfiguration() => Configuration;

        public void Dispose() => Integration.Instance.Dispose();
    }
}
