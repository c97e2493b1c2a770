// Stand-in for the maker's Garrirel.Reporting.Engine, Garrirel.SharedNET.Common and
// Garrirel.TaxabilityPro libraries: the members the module calls.
using System;
using System.Collections.Generic;

namespace Garrirel.Reporting.Engine
{
    public class ReportException : Exception
    {
        public ReportException(string message) : base(message)
        {
        }
    }

    public interface IProgressFeedback
    {
        string CurrentDescription { set; }

        void SetPercent(int p);

        void OnNonFatalError(ReportException e);
    }
}

namespace Garrirel.SharedNET.Common
{
    public class BackgroundProgress
    {
        public string CurrentDescription { get; set; }

        public int Percent { get; set; }
    }
}

namespace Garrirel.TaxabilityPro.OnvioTaxQuestionnaire
{
    public interface IOnvioTaxQuestionnaireCallbackErrorHandler
    {
        void AddError(string scheduleType, string scheduleName, string reason);

        void AddWarning(string scheduleType, string scheduleName, string reason);

        int ErrorsCount();

        int WarningsCount();

        List<string> GetErrors();

        List<string> GetWarnings();
    }

    public interface IOnvioTaxQuestionnaireCallbackHandler
    {
        void ShowHelpForImport(object a, System.ComponentModel.CancelEventArgs e);

        void ShowHelpForSentStatus(object a, System.ComponentModel.CancelEventArgs e);

        bool WasImportSuccessful();

        IOnvioTaxQuestionnaireCallbackErrorHandler GetErrorHandler();
    }
}

namespace Garrirel.TaxabilityPro.ReportHelper
{
}
