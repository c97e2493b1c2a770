/*
 * Converts managed strings into native CStrings for the import. Address and postcode text is
 * trimmed and cut to the limits the caller passes, and each cut is written to an optional import
 * log. The response handler forwards framework events to native host code, preferring the main
 * frame to the security sheet. For re-import and edit requests it builds a native copy of the
 * entity ID and frees it in finally.
 */
using System.Collections.Generic;
using Garrirel.Integration.Client.ImportLog;
using Garrirel.Integration.Common.Xps.DomainModel;
using Garrirel.Integration.Common.Xps.DomainModel.Contacts;

// Copying an imported address or postcode into a native CString, logging what does not fit.
internal partial class Module1
{
    // CString = String^
    internal unsafe static void AssignString(ATL.ai* dest, string text)
    {
        // fixed pins the string so its characters stay put while the native assignment reads them;
        // for a null string the pointer is null.
        fixed (char* buffer = text)
        {
            AssignString(dest, buffer);
        }
    }

    // new CString(String^) and its delete
    internal unsafe static ATL.ai* NewString(string text)
    {
        // The 4-byte block holds only the CString's data pointer, zeroed so AssignString does not
        // start from whatever @new left there.
        ATL.ai* result = (ATL.ai*)@new(4);
        result->m_pszData = 0;
        AssignString(result, text);
        return result;
    }

    internal unsafe static void DeleteString(ATL.ai* text)
    {
        // The string's data is released first and the block second; the reverse order would touch
        // freed memory.
        DestroyString(text);
        delete(text);
    }

    private static void LogImportException(ImportExceptionLog log, object owner, string message)
    {
        // A null log drops the message; otherwise an owner that is an IDomainEntity gets its type
        // and ID put in front, as in "Client 12: ...".
        if (log != null)
        {
            IDomainEntity entity = owner as IDomainEntity;
            log.Add(entity != null ? string.Format("{0} {1}: {2}", entity.DomainEntityType, entity.EntityID, message) : message);
        }
    }

    // The address lines joined by "\r\n": lines past maxLines and text past maxLength are left
    // out and logged. p4 and p5 are false at every call.
    internal unsafe static void AssignAddress(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, bool p4, bool p5, int maxLines, int maxLength)
    {
        List<string> lines = new List<string>();
        // A null AddressLines counts as empty, and blank or null lines are skipped before the line
        // limit is checked.
        foreach (string line in contact.AddressLines ?? new string[0])
        {
            if (line != null && line.Trim().Length != 0)
            {
                lines.Add(line.Trim());
            }
        }
        if (lines.Count > maxLines)
        {
            LogImportException(log, owner, string.Format("the address has {0} lines, only the first {1} are imported", lines.Count, maxLines));
            lines.RemoveRange(maxLines, lines.Count - maxLines);
        }
        string address = string.Join("\r\n", lines);
        // The length is measured after joining, so each "\r\n" counts 2; three 10-character lines
        // make 34.
        if (address.Length > maxLength)
        {
            LogImportException(log, owner, string.Format("the address is longer than {0} characters: \"{1}\"", maxLength, address));
            address = address.Substring(0, maxLength);
        }
        AssignString(dest, address);
    }

    internal unsafe static void AssignPostcode(ImportExceptionLog log, ATL.ai* dest, IPostalContact contact, object owner, int maxLength)
    {
        // A null postcode becomes empty, and the trim comes before the length check, so
        // surrounding spaces never cause a cut.
        string postcode = (contact.PostCode ?? "").Trim();
        if (postcode.Length > maxLength)
        {
            LogImportException(log, owner, string.Format("the postcode is longer than {0} characters: \"{1}\"", maxLength, postcode));
            postcode = postcode.Substring(0, maxLength);
        }
        AssignString(dest, postcode);
    }
}

// Tells the host's main frame (or security sheet) what the integration asks; a request that comes
// again while the host handles the same kind is ignored.
internal partial class SynchronisationResponseHandler
{
    public unsafe void OnMessageAdded(Garrirel.Integration.Framework.Interfaces.IEntityData message)
    {
        // The main frame wins when both are set; with neither set the message is dropped.
        if (this.m_pMainFrame != null)
        {
            Module1.OnSynchronisationMessage(this.m_pMainFrame, (int)message.Result);
        }
        else if (this.m_pSecuritySheet != null)
        {
            Module1.OnSynchronisationMessage(this.m_pSecuritySheet, (int)message.Result);
        }
    }

    public unsafe void OnReImport(string entityId, Garrirel.Integration.Framework.EntityType entityType)
    {
        // A request that arrives while one is running returns at once instead of re-entering the
        // native call.
        if (importing)
        {
            return;
        }
        importing = true;
        ATL.ai* id = Module1.NewString(entityId);
        try
        {
            if (this.m_pMainFrame != null)
            {
                Module1.ReImportClient(this.m_pMainFrame, id, (int)entityType);
            }
            else if (this.m_pSecuritySheet != null)
            {
                Module1.ReImportClient(this.m_pSecuritySheet, id, (int)entityType);
            }
        }
        finally
        {
            // Runs even when the native call throws, so the ID copy is freed and the flag is
            // cleared for the next request.
            Module1.DeleteString(id);
            importing = false;
        }
    }

    public unsafe void OnEditExceptionClient(string entityId, Garrirel.Integration.Framework.EntityType entityType)
    {
        if (editing)
        {
            return;
        }
        editing = true;
        ATL.ai* id = Module1.NewString(entityId);
        try
        {
            if (this.m_pMainFrame != null)
            {
                Module1.EditExceptionClient(this.m_pMainFrame, id, (int)entityType);
            }
            else if (this.m_pSecuritySheet != null)
            {
                Module1.EditExceptionClient(this.m_pSecuritySheet, id, (int)entityType);
            }
        }
        finally
        {
            Module1.DeleteString(id);
            editing = false;
        }
    }
}
