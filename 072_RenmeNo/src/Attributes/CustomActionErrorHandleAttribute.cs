/*
 * When the proxied action reports an exception, its return value is set to a new Adapter instance
 * through the exception context.
 */
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Attributes
{
    public class CustomActionErrorHandleAttribute : ExceptionProxyAttribute
    {
        public CustomActionErrorHandleAttribute() : base(false) { }

        public override void OnException(IActionException actionException)
        {
            actionException.SetReturnValue(new Adapter());
        }
    }
}
