/*
 * Adds and deletes scheduled jobs through one SDK ScheduleJobService per wrapper, with each call
 * inside IlogExtensions.TryCatchException.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IScheduleJobService
    {
        bool AddScheduleJob(TMCMScheduleJobEntity job, ref string JobGUID);
        bool DeleteScheduleJob(string JobGUID);
    }

    class MyScheduleJobService : IScheduleJobService
    {
        private readonly ScheduleJobService scheduleJobService = new ScheduleJobService();

        public bool AddScheduleJob(TMCMScheduleJobEntity job, ref string JobGUID)
        {
            // Lambdas cannot capture ref parameters, so the job GUID goes in through a local.
            // Whatever the SDK leaves in that local is written back to the caller, regardless of
            // the boolean result.
            string _JobGUID = JobGUID;
            bool ret = IlogExtensions.TryCatchException(() => { return scheduleJobService.AddScheduleJob(job, ref _JobGUID); });
            JobGUID = _JobGUID;
            return ret;
        }

        public bool DeleteScheduleJob(string JobGUID)
        {
            return IlogExtensions.TryCatchException(() => { return scheduleJobService.DeleteScheduleJob(JobGUID); });
        }
    }
}
