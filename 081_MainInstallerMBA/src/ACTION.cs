// The wizard's start state (runtime.State = (int)ACTION.INIT in MainInstaller.cs), written from its callers.
namespace MainInstallerMBA
{
    public enum ACTION
    {
        INIT = ActionState.Initializing
    }
}
