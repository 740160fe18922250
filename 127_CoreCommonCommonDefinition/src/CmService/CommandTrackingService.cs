/*
 * Defines the command-tracking operations the rest of the code depends on, plus a default
 * implementation that forwards each one to a single SDK CommandTrackingService held per wrapper.
 * Each forwarded call runs inside IlogExtensions.TryCatchException, so what callers receive when
 * the SDK throws is decided by that helper rather than by this class. Instances come from
 * CmServiceFactory, which can swap in another ICommandTrackingService.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Collections.Generic;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface ICommandTrackingService
    {
        CommandTrackingEntity AddCommandTracking(CommandTrackingEntity commandTracking);

        CommandTrackingEntity GetCommandTrackingByCommandTrackingID(string commandTrackingID);
        CommandTrackingEntity UpdateCommandTracking(CommandTrackingEntity commandTracking);

        bool UpdateCommendItemTrackingByEntityID(string commandTrackingID, List<CommandItemTrackingEntity> commandItemTracingEntityList);
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal; code outside this assembly reaches
    /// it only through CmServiceFactory.
    /// </summary>
    class MyCommandTrackingService : ICommandTrackingService
    {
        /// <summary>
        /// Built once with the wrapper and reused by all four methods.
        /// </summary>
        private readonly AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services.CommandTrackingService commandTrackingService = new AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services.CommandTrackingService();

        public CommandTrackingEntity AddCommandTracking(CommandTrackingEntity commandTracking)
        {
            return IlogExtensions.TryCatchException(() => { return commandTrackingService.AddCommandTracking(commandTracking); });
        }

        public CommandTrackingEntity GetCommandTrackingByCommandTrackingID(string commandTrackingID)
        {
            return IlogExtensions.TryCatchException(() => { return commandTrackingService.GetCommandTrackingByCommandTrackingID(commandTrackingID); });
        }

        public CommandTrackingEntity UpdateCommandTracking(CommandTrackingEntity commandTracking)
        {
            return IlogExtensions.TryCatchException(() => { return commandTrackingService.UpdateCommandTracking(commandTracking); });
        }

        public bool UpdateCommendItemTrackingByEntityID(string commandTrackingID, List<CommandItemTrackingEntity> commandItemTracingEntityList)
        {
            return IlogExtensions.TryCatchException(() => { return commandTrackingService.UpdateCommendItemTrackingByEntityID(commandTrackingID, commandItemTracingEntityList); });
        }
    }
}
