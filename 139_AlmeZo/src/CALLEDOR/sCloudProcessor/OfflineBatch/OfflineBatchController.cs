/*
 * Declares a delegate type that takes an ID name, a language and a display name.
 */
using log4net;

namespace AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch
{
    delegate void StringItemHandler(string idName, string lang, string displayName);
}
