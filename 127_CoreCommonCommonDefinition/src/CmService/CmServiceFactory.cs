/*
 * Hands out the eleven CmService wrappers through static Create methods. Each one returns an
 * injected instance if one was set, and otherwise a fresh default wrapper. Each service has a
 * private static field that only its Set method writes. An injected instance is therefore shared
 * by every later caller in the process, while defaults are never cached and a new one is built on
 * each call. Passing null to a Set method restores the default path, and Set only affects Create
 * calls made after it.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;

namespace Core.Common.CommonDefinition.CmService
{
    public class CmServiceFactory
    {
        /// <summary>
        /// Override slot for command tracking; null, its starting value, sends
        /// CreateCommandTrackingService down the default path.
        /// </summary>
        private static ICommandTrackingService m_commandTrackingService = null; 

        private static ICommonUtilityService m_commonUtilityService = null;

        private static IEndpointService m_endpointService = null;

        private static IServerService m_serverService = null;

        private static IScheduleJobService m_scheduleJobService = null;

        private static ITMCMUserInfoService m_tmcmUserInfoService = null;

        private static ITMCMServerService m_tmcmServerService = null;

        private static INotificationService m_notificationService = null;

        private static IConfigService m_configService = null;

        private static IStringTableService m_stringTableService = null;

        /// <summary>
        /// Last of the eleven slots; like the others it is written only by its Set method and read
        /// only by its Create method.
        /// </summary>
        private static IEndpointMessageDRProvider m_endpointMessageDRProvider = null;

        /// <summary>
        /// Returns the injected instance if one is set; otherwise each call gives a distinct
        /// MyCommandTrackingService, so two callers without an override never share one.
        /// </summary>
        public static ICommandTrackingService CreateCommandTrackingService()
        {
            if (m_commandTrackingService != null)
            {
                return m_commandTrackingService;
            }
            else
            {
                return new MyCommandTrackingService();
            }
        }

        /// <summary>
        /// Takes effect for Create calls made afterwards; instances already handed out are not
        /// replaced.
        /// </summary>
        public static void SetCommandTrackingService(ICommandTrackingService commandTrackingService)
        {
            m_commandTrackingService = commandTrackingService;
        }

        public static ICommonUtilityService CreateCommonUtilityService()
        {
            if (m_commonUtilityService != null)
            {
                return m_commonUtilityService;
            }
            else
            {
                return new MyCommonUtilityService();
            }
        }

        /// <summary>
        /// Writes the slot that CreateCommonUtilityService reads.
        /// </summary>
        public static void SetCommandUtilityService(ICommonUtilityService commonUtilityService)
        {
            m_commonUtilityService = commonUtilityService;
        }

        public static IEndpointService CreateEndpointService()
        {
            if (m_endpointService != null)
            {
                return m_endpointService;
            }
            else
            {
                return new MyEndpointService();
            }
        }

        /// <summary>
        /// Passing null here returns CreateEndpointService to building new MyEndpointService
        /// objects.
        /// </summary>
        public static void SetEndpointService(IEndpointService endpointService)
        {
            m_endpointService = endpointService;
        }

        public static IServerService CreateServerService()
        {
            if (m_serverService != null)
            {
                return m_serverService;
            }
            else
            {
                return new MyServerService();
            }
        }

        public static void SetServerService(IServerService serverService)
        {
            m_serverService = serverService;
        }

        /// <summary>
        /// A default MyScheduleJobService carries its own SDK ScheduleJobService, so each call
        /// without an override also creates a new SDK object.
        /// </summary>
        public static IScheduleJobService CreateScheduleJobService()
        {
            if (m_scheduleJobService != null)
            {
                return m_scheduleJobService;
            }
            else
            {
                return new MyScheduleJobService();
            }
        }

        public static void SetScheduleJobService(IScheduleJobService scheduleJobService)
        {
            m_scheduleJobService = scheduleJobService;
        }
        public static ITMCMUserInfoService CreateTMCMUserInfoService()
        {
            if (m_tmcmUserInfoService != null)
            {
                return m_tmcmUserInfoService;
            }
            else
            {
                return new MyTMCMUserInfoService();
            }
        }

        public static void SetTMCMUserInfoService(ITMCMUserInfoService tmcmUserInfoService)
        {
            m_tmcmUserInfoService = tmcmUserInfoService;
        }

        public static ITMCMServerService CreateTMCMServerService()
        {
            if (m_tmcmServerService != null)
            {
                return m_tmcmServerService;
            }
            else
            {
                return new MyTMCMServerService();
            }
        }

        public static void SetTMCMServerService(ITMCMServerService tmcmServerService)
        {
            m_tmcmServerService = tmcmServerService;
        }

        /// <summary>
        /// MyNotificationService holds no state, so a new default per call differs from a shared
        /// one only in object identity.
        /// </summary>
        public static INotificationService CreateNotificationService()
        {
            if (m_notificationService != null)
            {
                return m_notificationService;
            }
            else
            {
                return new MyNotificationService();
            }
        }

        public static void SetNotificationService(INotificationService notificationService)
        {
            m_notificationService = notificationService;
        }

        public static IConfigService CreateConfigService()
        {
            if (m_configService != null)
            {
                return m_configService;
            }
            else
            {
                return new MyConfigService();
            }
        }

        public static void SetConfigService(IConfigService configService)
        {
            m_configService = configService;
        }

        public static IStringTableService CreateStringTableService()
        {
            if (m_stringTableService != null)
            {
                return m_stringTableService;
            }
            else
            {
                return new MyStringTableService();
            }
        }

        public static void SetStringTableService(IStringTableService stringTableService)
        {
            m_stringTableService = stringTableService;
        }

        /// <summary>
        /// Each default provider owns its own SDK provider, so request data set on one returned
        /// object is not seen through another Create call.
        /// </summary>
        public static IEndpointMessageDRProvider CreateEndpointMessageDRProvider()
        {
            if (m_endpointMessageDRProvider != null)
            {
                return m_endpointMessageDRProvider;
            }
            else
            {
                return new MyEndpointMessageDRProvider();
            }
        }

        /// <summary>
        /// An injected provider is handed to every caller, so its request state is then shared
        /// between them.
        /// </summary>
        public static void SetEndpointMessageDRProvider(IEndpointMessageDRProvider endpointMessageDRProvider)
        {
            m_endpointMessageDRProvider = endpointMessageDRProvider;
        }
    }
}
