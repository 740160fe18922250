/*
 * When the proxied method throws, sets that method's return value to a newly constructed
 * AdapterBase.
 */
using RenmeNo.Extension;
using RenmeNo.Modules;

namespace RenmeNo.Attributes
{
    public class AdapterBaseErrorHandleAttribute : ExceptionProxyAttribute
    {
        public AdapterBaseErrorHandleAttribute() : base(false)
        {
        }

        public override void OnException(IActionException actionException)
        {
            // Each exception gets its own new AdapterBase instance.
            actionException.SetReturnValue(new AdapterBase());
        }
    }
}
