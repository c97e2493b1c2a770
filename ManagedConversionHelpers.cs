/*
 * Declares an empty public class with no members or behaviour.
 */
using Garrirel.TaxabilityPro.ReportHelper;

public class ManagedConversionHelpers
{
}
