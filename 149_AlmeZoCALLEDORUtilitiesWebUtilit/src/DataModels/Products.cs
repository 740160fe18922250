/*
 * Wrapper classes, each holding its items in a public Data list that starts empty rather than null
 * after construction.
 */
using System.Collections.Generic;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIProductDirectoryUtility.DataModels
{
    public class ProductLicenseInfo
    {
        public List<ProductLicenseItem> Data = new List<ProductLicenseItem>();
    }

    public class ProductTypes
    {
        public List<ProductTypeItem> Data = new List<ProductTypeItem>();
    }
}
