/*
 * Adapts a shared background progress object to the report engine's progress feedback interface.
 * Description and percent updates pass straight through to it, while non-fatal report exceptions
 * are kept in a local list.
 */
using System;
using Garrirel.Reporting.Engine;
using Garrirel.SharedNET.Common;
using System.Collections;

namespace ReportBridge {
public class ProgressBridge : IProgressFeedback {

	/// <summary>
	/// Gains one entry per OnNonFatalError call and is never cleared.
	/// </summary>
	ArrayList nonFatalExceptions;  //Throwables
	BackgroundProgress sharedNetProgress;

	public ProgressBridge(BackgroundProgress sharedNetProgress) {
  		this.sharedNetProgress = sharedNetProgress;
		nonFatalExceptions = new ArrayList();
	}

#region IProgressFeedback Members

  public virtual String CurrentDescription {
  	set { sharedNetProgress.CurrentDescription = value; }
  }

  public virtual void SetPercent(int p) {
  	sharedNetProgress.Percent = p;
  }

  public virtual void	OnNonFatalError(ReportException e) {
    nonFatalExceptions.Add(e);
  }
#endregion

}

}
