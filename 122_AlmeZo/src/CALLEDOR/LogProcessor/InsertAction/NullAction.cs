/*
 * A shared do-nothing command: Instance returns the single object, and the private constructor
 * blocks creating others.
 */
namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class NullAction : ICommand
    {
        NullAction()
        {
        }

        public static NullAction Instance
        {
            get { return s_instance; }
        }

        public void Execute(ICommandArgs args)
        {
            // do nothing
        }

        static NullAction s_instance = new NullAction();
    }
}
