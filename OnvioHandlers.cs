// The managed handlers and processors that the native Onvio import and MTD bridge hold by GCHandle.
namespace OnvioAccountsImport
{
    public class PropertyBusinessImportHandler
    {
    }

    public class SoleTradeIncomeStatementImportHandler
    {
    }

    public class SoleTradeIncomeStatementRequest
    {
    }

    public class SoleTradeIncomeStatementRequestReferenceCode
    {
    }

    public class OnvioAccountsImportProcessor
    {
    }

    public class AccountingPeriodsImportHandler
    {
    }
}

namespace OnvioMTDBridge
{
    public class OnvioMTDBridgeProcessor
    {
    }
}

/// <summary>
/// These two handler types sit outside the namespaces. GetAccountsCallback and
/// GetPropertyListCallback cast GCHandle targets to them.
/// </summary>
public class DPTOnvioAccountsCallbackHandler
{
}

public class DPTOnvioPropertyListCallbackHandler
{
}

namespace OnvioAccounts.Repository.Dtos.Onvio
{
}
