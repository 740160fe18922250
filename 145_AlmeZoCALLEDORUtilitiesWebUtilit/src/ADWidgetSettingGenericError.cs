// Written from its callers in this part (ADWidgetSettingDatabaseUtility, RESP_ADServiceSetting): no part defines these types.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility
{
    /// <summary>Result of an AD widget setting call; only Success is zero (as the sibling *GenericError enums).</summary>
    public enum ADWidgetSettingGenericError { Success = 0, UnknownError = 2, IncorrectParameter = 7 }

    /// <summary>Compliance indicator passed to sp_ADWidgetSetting_QueryExceptions as @Inticator (an int).</summary>
    public enum Indicator { }

    /// <summary>Passed to sp_ADWidgetSetting_QueryExceptions as @IsGlobal (an int).</summary>
    public enum IsGlobalException { No = 0, Yes = 1 }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    /// <summary>The AD service settings object RESP_ADServiceSetting.Data carries (its fields are read by no code here).</summary>
    public class ADServiceSettings { }
}
