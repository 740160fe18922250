// Declared in no part: written from their callers (022 ImportSOFromCSV, 146 CommonDataResource): the inventory web
// API's error codes.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public enum InventoryDBError { NO_ERROR = 0, DB_ERROR = 1 }
    public enum InventoryGenericError { NO_ERROR = 0, CSV_HEADER = 1, CSV_FORMAT = 2, IncorrectParameter = 3 }
}
