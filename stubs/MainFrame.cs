// Stand-in for the host's main frame (CMainFrame) and security sheet (CSecuritySheet): the members
// the synchronisation handlers call. Each records what the window was told; Meanwhile is what the
// host does while it handles it (its import or edit may make the integration ask again).
using System;
using System.Collections.Generic;

internal static class HostWindows
{
    internal static readonly List<string> Told = new List<string>();

    internal static Action Meanwhile;

    internal unsafe static void Tell(void* window, string request, ATL.ai* entityId, int entityType)
    {
        string id = entityId != null ? new string(Module1.GetAnsiBuffer((av*)entityId)) : "";
        Told.Add(string.Format("{0} {1} {2} {3}", (int)(nint)window, request, id, entityType));
        Meanwhile?.Invoke();
    }
}

internal partial class Module1
{
    // CMainFrame / CSecuritySheet::OnSynchronisationMessage: a message waits in the synchronisation queue
    internal unsafe static void OnSynchronisationMessage(CMainFrame* frame, int result) => HostWindows.Tell(frame, "Message", null, result);
    internal unsafe static void OnSynchronisationMessage(CSecuritySheet* sheet, int result) => HostWindows.Tell(sheet, "Message", null, result);

    // CMainFrame / CSecuritySheet::ReImportClient
    internal unsafe static void ReImportClient(CMainFrame* frame, ATL.ai* entityId, int entityType) => HostWindows.Tell(frame, "ReImport", entityId, entityType);
    internal unsafe static void ReImportClient(CSecuritySheet* sheet, ATL.ai* entityId, int entityType) => HostWindows.Tell(sheet, "ReImport", entityId, entityType);

    // CMainFrame / CSecuritySheet::EditExceptionClient
    internal unsafe static void EditExceptionClient(CMainFrame* frame, ATL.ai* entityId, int entityType) => HostWindows.Tell(frame, "Edit", entityId, entityType);
    internal unsafe static void EditExceptionClient(CSecuritySheet* sheet, ATL.ai* entityId, int entityType) => HostWindows.Tell(sheet, "Edit", entityId, entityType);
}
