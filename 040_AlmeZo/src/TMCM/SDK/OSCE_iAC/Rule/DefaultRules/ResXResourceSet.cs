/*
 * Keeps only the file name passed to its constructor in a private field.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DefaultRules
{
    internal class ResXResourceSet
    {
        private string _fileName;

        public ResXResourceSet(string fileName)
        {
            _fileName = fileName;
        }
    }
}
