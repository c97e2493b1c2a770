// Stand-in for the MFC, Win32, CtrlEx, BCG, DSERV, TPro, STL and boost functions that the module
// calls with no declaration of its own: the host's windows are a table of stand-in windows that
// records enable, invalidate, text and list-box state.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ATL;
using CtrlEx;
using DSERV;

internal class StandInWindow
{
    public bool Enabled = true;
    public int Invalidated;
    public string Text = "";
    public int CurrentSelection = -1;
    public List<int> ItemData = new List<int>();
}

internal static class StandInWindows
{
    private static readonly Dictionary<int, StandInWindow> windows = new Dictionary<int, StandInWindow>();
    private static int next = 0x100;

    internal static int Create()
    {
        int handle = next += 4;
        windows[handle] = new StandInWindow();
        return handle;
    }

    internal static StandInWindow Get(int handle)
    {
        StandInWindow window;
        return windows.TryGetValue(handle, out window) ? window : null;
    }

    internal static void Destroy(int handle)
    {
        windows.Remove(handle);
    }
}

internal partial class Module1
{
    [DllImport("native")]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    internal unsafe static void AfxThrowArchiveException(int cause, int fileName)
    {
        AfxThrowArchiveException(cause, (sbyte*)fileName);
    }

    internal unsafe static int AfxMessageBox(uint nIDPrompt, uint nType, uint nIDHelp)
    {
        return AfxMessageBox((sbyte*)null, nType, nIDHelp);
    }

    [DllImport("native", EntryPoint = "native_memmove")]
    internal unsafe static extern void* memmove(void* destination, void* source, uint count);

    // std::_Xbad_alloc
    internal static void ThrowBadAlloc()
    {
        throw new OutOfMemoryException("bad allocation");
    }

    // ---- Win32 over the stand-in windows ----

    internal static int EnableWindow(int hWnd, int bEnable)
    {
        StandInWindow window = StandInWindows.Get(hWnd);
        if (window == null)
        {
            return 0;
        }
        bool wasDisabled = !window.Enabled;
        window.Enabled = bEnable != 0;
        return wasDisabled ? 1 : 0;
    }

    internal static int InvalidateRect(int hWnd, int lpRect, int bErase)
    {
        // lpRect and bErase are ignored in this stub, which only counts the call. Win32
        // InvalidateRect adds just the given rectangle to the update region, or the whole client
        // area when lpRect is null, and marks it for erasing when bErase is nonzero.
        StandInWindow window = StandInWindows.Get(hWnd);
        if (window == null)
        {
            return 0;
        }
        window.Invalidated++;
        return 1;
    }

    internal static int IsWindow(int hWnd)
    {
        return StandInWindows.Get(hWnd) != null ? 1 : 0;
    }

    // LB_GETCURSEL (392) and LB_GETITEMDATA (409) on a stand-in list box
    internal unsafe static int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam)
    {
        StandInWindow window = StandInWindows.Get((int)(nint)hWnd);
        if (window == null)
        {
            return 0;
        }
        // In this stub any message other than these two gives 0. Win32 SendMessage passes every
        // message to the window procedure.
        switch (msg)
        {
            case 392u:
                return window.CurrentSelection;
            case 409u:
                return wParam < (uint)window.ItemData.Count ? window.ItemData[(int)wParam] : -1;
        }
        return 0;
    }

    internal unsafe static HINSTANCE__* AfxFindResourceHandle(ushort lpszName, int lpszType)
    {
        return (HINSTANCE__*)(nint)(*(int*)((byte*)AfxGetModuleState() + 12));
    }

    private static int moduleState;

    // AFX_MODULE_STATE: the application at 4, the resource handle at 12
    internal unsafe static void* AfxGetModuleState()
    {
        if (moduleState == 0)
        {
            moduleState = (int)(nint)@new(64);
        }
        return (void*)(nint)moduleState;
    }

    private static int nextResource = 0x7000;

    internal unsafe static HBITMAP__* LoadBitmapW(HINSTANCE__* hInstance, ushort lpBitmapName)
    {
        // The instance and name are ignored here, as LoadMenuW below does for menus. Each call
        // gives a new made-up handle and never fails, whereas Win32 LoadBitmap loads the named
        // resource and gives null when it is missing.
        return (HBITMAP__*)(nint)(nextResource += 4);
    }

    internal unsafe static HMENU__* LoadMenuW(HINSTANCE__* hInstance, ushort lpMenuName)
    {
        return (HMENU__*)(nint)(nextResource += 4);
    }

    // ---- MFC ----

    // CGdiObject::Attach
    internal unsafe static int GdiObjectAttach(CGdiObject* p, void* hObject)
    {
        if (hObject == null)
        {
            return 0;
        }
        *(int*)((byte*)p + 4) = (int)(nint)hObject;
        return 1;
    }

    // CMenu::Attach
    internal unsafe static int MenuAttach(CMenu* p, HMENU__* hMenu)
    {
        if (hMenu == null)
        {
            return 0;
        }
        *(int*)((byte*)p + 4) = (int)(nint)hMenu;
        return 1;
    }

    // CWnd::Default
    internal unsafe static int WndDefault(CWnd* p)
    {
        // This stub returns 0 and does nothing else. CWnd::Default passes the current message to
        // the default window procedure and returns what that gives.
        return 0;
    }

    // CWnd::ShowWindow of the button window
    internal unsafe static void WndShowWindow(CWnd* p, int nCmdShow)
    {
    }

    // CWnd::SetWindowText
    internal unsafe static void WndSetWindowText(CWnd* p, sbyte* lpszString)
    {
        StandInWindow window = StandInWindows.Get(*(int*)((byte*)p + 32));
        if (window != null)
        {
            window.Text = new string(lpszString);
        }
    }

    // CWnd::EnableWindow
    internal unsafe static int WndEnableWindow(CWnd* p, int bEnable)
    {
        return EnableWindow(*(int*)((byte*)p + 32), bEnable);
    }

    // CDialog::OnInitDialog
    internal unsafe static int DialogOnInitDialog(CDialog* p)
    {
        // This stub returns TRUE and does nothing else. MFC's CDialog::OnInitDialog also calls
        // UpdateData(FALSE), so here DoDataExchange and its DDX_Control calls are not run from
        // this point.
        return 1;
    }

    // CDialog::Create: the dialog gets a stand-in window
    internal unsafe static int DialogCreate(CDialog* p, ushort nIDTemplate, CWnd* pParentWnd)
    {
        *(int*)((byte*)p + 32) = StandInWindows.Create();
        return 1;
    }

    private static int runtimeClass;

    // CObject::GetThisClass
    internal unsafe static CRuntimeClass* ObjectGetThisClass()
    {
        if (runtimeClass == 0)
        {
            runtimeClass = (int)(nint)@new(24);
        }
        return (CRuntimeClass*)(nint)runtimeClass;
    }

    // DDX_Control: the control gets a stand-in window when the dialog's data is exchanged
    internal unsafe static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        if (*(int*)((byte*)rControl + 32) == 0)
        {
            *(int*)((byte*)rControl + 32) = StandInWindows.Create();
        }
    }

    /// <summary>
    /// This stub is empty. MFC's DDX_Check moves the check box state into or out of value,
    /// depending on the direction of the exchange.
    /// </summary>
    internal unsafe static void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
    {
    }

    // CtrlEx CExDialog::DoDataExchange
    internal unsafe static void ExDialogDoDataExchange(CExDialog* p, CDataExchange* pDX)
    {
    }

    // CtrlEx CDialogMixin DDX of a check box
    internal unsafe static void DialogMixinDDXCheck(CDialogMixin* p, CDataExchange* pDX, int nIDC, int* value)
    {
    }

    // BCG CBCGPDialog::OnOK
    internal unsafe static void BCGPDialogOnOK(CBCGPDialog* p)
    {
        StandInWindows.Destroy(*(int*)((byte*)p + 32));
    }
}
