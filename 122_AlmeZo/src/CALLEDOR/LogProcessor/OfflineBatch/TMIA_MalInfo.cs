/*
 * Holds one string value, read and written through the Family property, which is backed by a
 * private field with no checks.
 */
namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{

    class TMIA_MalInfo
    {
        private string strFamily;

        public string Family
        {
            get
            {
                return strFamily;
            }
            set
            {
                strFamily = value;
            }
        }


    }
}
