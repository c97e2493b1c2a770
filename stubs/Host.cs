// Stand-in for the host: the native tax application that loads this module (its main frame,
// security sheet, help, settings and the tax questionnaire's native callback).
using System.Runtime.InteropServices;

internal struct CMainFrame
{
}

internal struct CSecuritySheet
{
}

public struct COTQCallbackABC
{
}

internal static class HostSupport
{
    // The tax year the host is working in.
    internal static int CurrentRealTaxYear = 2026;

    internal static void ShowNewDialogHelp(uint topic, uint year)
    {
        Module1.ShowNewDialogHelp(topic, year);
    }

    internal static int GetCurrentRealTaxYear()
    {
        return CurrentRealTaxYear;
    }
}
