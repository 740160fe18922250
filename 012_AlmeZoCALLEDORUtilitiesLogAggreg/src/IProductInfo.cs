/*
 * Declares the COM contract of a rule's product entry, which holds one integer productType and a
 * typed Equals.
 */
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("C18C6782-BB2F-4721-86AF-F772690F9E7B"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface IProductInfo
    {
        int productType { get; set; }
        bool Equals(IProductInfo obj);
    }
}
