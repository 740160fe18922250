/*
 * Contract for an install step whose Main runs it and returns an Adapter.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    /// <summary>
    /// 在运行安装操作时，需要实现的接口
    /// </summary>
    public interface IActionInstall
    {
        Adapter Main();
    }
}
