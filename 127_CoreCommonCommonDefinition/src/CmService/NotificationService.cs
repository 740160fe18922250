/*
 * Adds notifications and reads notification settings by event ID, through static SDK
 * NotificationService calls made inside IlogExtensions.TryCatchException.
 */
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface INotificationService
    {
        bool GetNotificationSettings(string eventID, out Dictionary<string, string> settings);

        void AddNotification(NotificationEntity entity);
    }

    class MyNotificationService : INotificationService
    {
        public void AddNotification(NotificationEntity entity)
        {
            IlogExtensions.TryCatchException(() => { NotificationService.AddNotification(entity); });
        }

        public bool GetNotificationSettings(string eventID, out Dictionary<string, string> settings)
        {
            // A lambda cannot capture an out parameter, so the SDK's ref argument goes through
            // this local. It starts empty and is copied to settings afterwards, so settings is
            // assigned whenever the method returns.
            Dictionary<string, string> _settings = new Dictionary<string, string>();

            bool ret = IlogExtensions.TryCatchException(() => { return NotificationService.GetNotificationSettings(eventID, ref _settings); });
            settings = _settings;
            return ret;
        }
    }
}
