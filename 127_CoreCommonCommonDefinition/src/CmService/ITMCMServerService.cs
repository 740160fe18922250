using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Common.CommonDefinition.CmService
{
    /// <summary>
    /// Supplies the console host and port the service uses to reach the management console.
    /// </summary>
    public interface ITMCMServerService
    {
        /// <summary>  
        ///  Get the TMCM info from database
        /// </summary>
        /// <returns>TMCM info, include Host and Port. Access TMCM by this host and port should be successful.</returns>
        TMCMInfo GetTMCMInfo();
    }
}
