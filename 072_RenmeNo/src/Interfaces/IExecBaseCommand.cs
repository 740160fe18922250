/*
 * Result of an IExecCommand call, whose Exec property yields an Adapter.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IExecBaseCommand
    {
        Adapter Exec { get; }
    }
}
