/*
 * Contract for an uninstall step whose Main runs it and returns an Adapter.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    /// <summary>
    /// 在运行卸载操作时，需要实现的接口
    /// </summary>
    public interface IActionUnInstall
    {
        Adapter Main();
    }
}
