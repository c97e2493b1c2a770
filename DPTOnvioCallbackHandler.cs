using System;
using System.Collections.Generic;
using Garrirel.TaxabilityPro.OnvioTaxQuestionnaire;

/**
 * Callback Error handler.
 */
public class DPTOnvioTaxQuestionnaireCallbackErrorHandler : IOnvioTaxQuestionnaireCallbackErrorHandler, IDisposable
{
	/// <summary>
	/// Entries are formatted "type: name: reason"; nothing is deduplicated, so repeated reports
	/// each count.
	/// </summary>
	private List<string> _listErrors;	/*!< list of string errors. */
	private List<string> _listWarnings;	/*!< list of string warnings.*/

	/**
	 * ctor.
	 */
	public DPTOnvioTaxQuestionnaireCallbackErrorHandler()
	{
		_listErrors = new List<string>();
		_listWarnings = new List<string>();
	}

	/// <summary>
	/// After this runs, Add, Count and Get calls on this handler throw NullReferenceException, so
	/// it must not be used after Dispose.
	/// </summary>
	private void ReleaseLists()
	{
		if (_listErrors != null)
		{
			_listErrors = null;
		}
		if (_listWarnings != null)
		{
			_listWarnings = null;
		}
	}

	/**
	 * see interface doc.
	 */
	public virtual void AddError(string scheduleType, string scheduleName, string reason)
	{
		_listErrors.Add(string.Format("{0}: {1}: {2}", scheduleType, scheduleName, reason));
	}

	/**
	 * See Interface Doc.
	 */
	public virtual void AddWarning(string scheduleType, string scheduleName, string reason)
	{
		_listWarnings.Add(string.Format("{0}: {1}: {2}", scheduleType, scheduleName, reason));
	}

	/**
	 * See doc i/f.
	 */
	public virtual int ErrorsCount()
	{
		return _listErrors.Count;
	}

	/**
	 * See doc i/f.
	 */
	public virtual int WarningsCount()
	{
		return _listWarnings.Count;
	}

	/**
	 * See doc i/f.
	 */
	public virtual List<string> GetErrors()
	{
		// Returns the live list, not a copy; callers that add or remove entries change ErrorsCount
		// and WasImportSuccessful.
		return _listErrors;
	}

	/**
	 * see doc i/f.
	 */
	public virtual List<string> GetWarnings()
	{
		return _listWarnings;
	}

	protected virtual void Dispose(bool disposing)
	{
		// With disposing false nothing is released; the lists only go away on an explicit Dispose.
		if (disposing)
		{
			ReleaseLists();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}

/**
 *	Managed version of the otq callback.
 */
public class DPTOnvioTaxQuestionnaireCallbackHandler : IOnvioTaxQuestionnaireCallbackHandler, IDisposable
{
	public short UnknownType;

	protected DPTOnvioTaxQuestionnaireCallbackErrorHandler ErrorHandler;

	private unsafe COTQCallbackABC* _otqCallback;		/*!< the native callback object.*/

	/**
	 * ctor
	 * \param otqCallback the native callback. Must always be NON-NULL as the caller decides this.
	 */
	public unsafe DPTOnvioTaxQuestionnaireCallbackHandler(COTQCallbackABC* otqCallback)
	{
		UnknownType = -1;
		_otqCallback = otqCallback;
		this.ErrorHandler = new DPTOnvioTaxQuestionnaireCallbackErrorHandler();
	}

	/// <summary>
	/// The field is cleared after disposing, so a second Dispose finds null and does nothing.
	/// </summary>
	private void ReleaseErrorHandler()
	{
		DPTOnvioTaxQuestionnaireCallbackErrorHandler handler = ErrorHandler;
		if (handler != null)
		{
			((IDisposable)handler).Dispose();
			ErrorHandler = null;
		}
	}

	/**
	 * See i/f Doc,
	 */
	public virtual void ShowHelpForImport(object a, System.ComponentModel.CancelEventArgs e)
	{
		HostSupport.ShowNewDialogHelp(40009u, (uint)HostSupport.GetCurrentRealTaxYear());
	}

	/**
	 * See i/f Doc,
	 */
	public virtual void ShowHelpForSentStatus(object a, System.ComponentModel.CancelEventArgs e)
	{
		HostSupport.ShowNewDialogHelp(40010u, (uint)HostSupport.GetCurrentRealTaxYear());
	}

	/**
	 * See i/f doc.
	 */
	public virtual bool WasImportSuccessful()
	{
		// Any warning counts as failure, not only errors.
		return (this.ErrorHandler.ErrorsCount() == 0 && this.ErrorHandler.WarningsCount() == 0);
	}

	/**
	 * See i/f doc.
	 */
	public virtual IOnvioTaxQuestionnaireCallbackErrorHandler GetErrorHandler()
	{
		return this.ErrorHandler;
	}

	/**
	 * Property address and reason handler for import warnings and errors.
	 * \param address the propery address.
	 * \param reason the cause of warning (reason).
	 * \param isError true if this is error, otherwise warning.
	 */
	protected void HandlePropertyImportWarningAndError(string address, string reason, int isError)
	{
		// "\r\n" is replaced before a lone "\r", so a Windows line break becomes one "\n" rather
		// than two.
		string normalized = address.Replace("\r\n", "\n").Replace("\n\r", "\n").Replace("\r", "\n");
		// Trimming before the split keeps leading blank lines from producing an empty first part;
		// " \r\n12 High St\r\nTown" gives "12 High St".
		normalized = normalized.Trim();
		string[] separators = new string[] { "\n" };
		// Any nonzero value is treated as an error, zero as a warning.
		if (isError != 0)
		{
			ErrorHandler.AddError("Income From Property", normalized.Split(separators, StringSplitOptions.None)[0], reason);
		}
		else
		{
			ErrorHandler.AddWarning("Income From Property", normalized.Split(separators, StringSplitOptions.None)[0], reason);
		}
	}

	/**
	 * Property address and reason handler for import warnings.
	 * \param address the propery address.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePropertyImportWarning(string address, string reason)
	{
		HandlePropertyImportWarningAndError(address, reason, 0);
	}

	/**
	 * Property address and reason handler for import errors.
	 * \param address the propery address.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePropertyImportError(string address, string reason)
	{
		HandlePropertyImportWarningAndError(address, reason, 1);
	}

	/**
	 * Interest name and reason handler for import warnings.
	 * \param name the interest name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandleInterestImportWarning(string name, string reason)
	{
		ErrorHandler.AddWarning("Interest Received", name, reason);
	}

	/**
	 * Interest name and reason handler for import errors.
	 * \param name the interest name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandleInterestImportError(string name, string reason)
	{
		ErrorHandler.AddError("Interest Received", name, reason);
	}

	/**
	 * Pension State Benefits name and reason handler for import warnings.
	 * \param name the Pension State Benefits name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePensionStateBenefitsImportWarning(string name, string reason)
	{
		ErrorHandler.AddWarning("Pensions and State Benefits", name, reason);
	}

	/**
	 * Pension State Benefits name and reason handler for import errors.
	 * \param name the Pension State Benefits name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePensionStateBenefitsImportError(string name, string reason)
	{
		ErrorHandler.AddError("Pensions and State Benefits", name, reason);
	}

	/**
	 * Pension Contributions name and reason handler for import warnings.
	 * \param name the Pension Contributions name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePensionContributionsImportWarning(string name, string reason)
	{
		ErrorHandler.AddWarning("Pension Contributions", name, reason);
	}

	/**
	 * Pension Contributions name and reason handler for import errors.
	 * \param name the Pension Contributions name.
	 * \param reason the cause of warning (reason).
	 */
	protected void HandlePensionContributionsImportError(string name, string reason)
	{
		ErrorHandler.AddError("Pension Contributions", name, reason);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseErrorHandler();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
