// The integration manager's own functions: its module flag, product name, launch, buttons, panel,
// message maps and default practice correspondents.
internal partial class Module1
{
    // Set when the integration is switched off for this module.
    internal static int integrationSwitchedOff;

    /// <summary>
    /// The address of the name, built once in native memory and kept. Every call returns the same
    /// pointer.
    /// </summary>
    private static int productName;

    internal unsafe static sbyte* GetProductName()
    {
        if (productName == 0)
        {
            const string name = "Taxability Pro";
            sbyte* text = (sbyte*)@new((uint)name.Length + 1);
            for (int i = 0; i < name.Length; i++)
            {
                text[i] = (sbyte)name[i];
            }
            // The zero terminates the string.
            text[name.Length] = 0;
            productName = (int)(nint)text;
        }
        return (sbyte*)(nint)productName;
    }

    // The message maps of the module's windows: an AFX_MSGMAP whose entries (AFX_MSGMAP_ENTRY, 24
    // bytes: message, notification code, first and last control id, signature, handler) name the
    // messages the class's own handlers answer, ended by an empty entry. The base map, signature and
    // handler slots stay 0: MFC's dispatch is not here. Each is built once in native memory and kept.
    private static int balloonMessageMap;
    private static int balloonButtonMessageMap;
    private static int panelMessageMap;
    private static int accountsDataUpdatesMessageMap;
    private static int entityExclusionMessageMap;
    private static int selectBusinessMessageMap;

    // entries: message, notification code and control id of each handled message
    private unsafe static AFX_MSGMAP* MessageMap(ref int messageMap, params int[] entries)
    {
        if (messageMap == 0)
        {
            // Example: three triples give four entries, 96 bytes, with the last left empty as the
            // end marker.
            int count = entries.Length / 3;
            int* entry = (int*)@new((uint)(count + 1) * 24u);
            // Zeroing leaves the end entry empty and the signature and handler slots at 0.
            for (int i = 0; i < (count + 1) * 6; i++)
            {
                entry[i] = 0;
            }
            for (int i = 0; i < count; i++)
            {
                entry[i * 6] = entries[i * 3];
                entry[i * 6 + 1] = entries[i * 3 + 1];
                entry[i * 6 + 2] = entries[i * 3 + 2];
                // First and last control id are the same, so each entry covers one control.
                entry[i * 6 + 3] = entries[i * 3 + 2];
            }
            AFX_MSGMAP* map = (AFX_MSGMAP*)@new(8);
            map->pfnGetBaseMap = 0;
            map->lpEntries = (int)(nint)entry;
            messageMap = (int)(nint)map;
        }
        return (AFX_MSGMAP*)(nint)messageMap;
    }

    // CIntegrationBalloon: WM_NCHITTEST, WM_LBUTTONDOWN
    internal unsafe static AFX_MSGMAP* GetBalloonThisMessageMap() => MessageMap(ref balloonMessageMap, 0x84, 0, 0, 0x201, 0, 0);

    // CIntegrationBalloonButton: WM_CREATE, WM_NCHITTEST, WM_LBUTTONDOWN
    internal unsafe static AFX_MSGMAP* GetBalloonButtonThisMessageMap() => MessageMap(ref balloonButtonMessageMap, 0x1, 0, 0, 0x84, 0, 0, 0x201, 0, 0);

    // CIntegrationPanel: WM_ERASEBKGND, WM_SETFOCUS, WM_KILLFOCUS, WM_NCHITTEST
    internal unsafe static AFX_MSGMAP* GetPanelThisMessageMap() => MessageMap(ref panelMessageMap, 0x14, 0, 0, 0x7, 0, 0, 0x8, 0, 0, 0x84, 0, 0);

    // CAccountsDataUpdatesDlg: no messages of its own
    internal unsafe static AFX_MSGMAP* GetAccountsDataUpdatesThisMessageMap() => MessageMap(ref accountsDataUpdatesMessageMap);

    // CEntityExclusionDlg: no messages of its own
    internal unsafe static AFX_MSGMAP* GetEntityExclusionThisMessageMap() => MessageMap(ref entityExclusionMessageMap);

    // CSelectBusinessDlg: LBN_SELCHANGE and LBN_DBLCLK of the business list, BN_CLICKED of OK
    internal unsafe static AFX_MSGMAP* GetSelectBusinessThisMessageMap() => MessageMap(ref selectBusinessMessageMap, 0x111, 1, 6019, 0x111, 2, 6019, 0x111, 0, 1);

    // Redraws a balloon button that has its window.
    internal unsafe static void RedrawButtonWindow(CIntegrationBalloonButton* p)
    {
        if (ButtonIsWindow(p) != 0)
        {
            // A null rectangle with erase set repaints the whole client area with its background.
            InvalidateRect(*(int*)((nint)p + 504), 0, 1);
        }
    }

    // Activates or resets a balloon button; an activated button launches its manager's integration.
    internal unsafe static void ActivateButton(CIntegrationBalloonButton* p, int bActive)
    {
        // The state is set and redrawn before the launch. A reset (0) never launches.
        ButtonSetActive(p, bActive);
        CIntegrationManager* manager = (CIntegrationManager*)(nint)(*(int*)((nint)p + 656));
        if (bActive != 0 && manager != null)
        {
            Launch(manager);
        }
    }

    internal unsafe static void ActivateButton(uint p, int bActive)
    {
        ActivateButton((CIntegrationBalloonButton*)(nint)p, bActive);
    }

    // Launches the integration for a client: not while the integration is off; otherwise the client
    // becomes the manager's load and the control to open at is kept.
    internal unsafe static int LaunchIntegration(CIntegrationManager* p, MarvelClientType clientType, int clientId, HWND__* hWndParent, sbyte* pcszInitialControl)
    {
        if (IsIntegrationEnabled(p) == 0)
        {
            return 0;
        }
        CMarvelTaxyID client;
        // client is a local. SetLoadID copies its two ints, so nothing refers to it afterwards.
        SetLoadID(p, ConstructTaxyID(&client, clientType, clientId));
        AssignString((ATL.ai*)((nint)p + 164), pcszInitialControl);
        return 1;
    }

    // A panel has attached to the manager: it shows the manager's state once it has re-synchronised.
    internal unsafe static void AttachPanel(CIntegrationManager* p)
    {
        SetPanelNeedsToReSync(p, 1);
    }

    // A practice address read from Marvel gets the host's default correspondent (the practice
    // itself) when it has none yet.
    internal unsafe static void CreateDefaultPracticeCorrespondants(TPro.CPracticeAddress* pa)
    {
        // Only when there are none, so reading the same address again adds no second one.
        if (GetCorrespondantCount(pa) == 0)
        {
            AddCorrespondant(pa);
        }
    }
}
