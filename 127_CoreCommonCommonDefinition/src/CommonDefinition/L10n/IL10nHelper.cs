/*
 * Contract for fetching a localized string by key, with an optional array of dynamic values.
 */
namespace CommonDefinition.L10n
{
    public interface IL10nHelper
    {
        string GetString(string l10nKey, string[] dynamicValues = null);
    }
}
