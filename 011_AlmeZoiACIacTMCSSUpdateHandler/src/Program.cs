/*
 * Runs one pattern update. The first argument is the server INI path, LoadPattern imports the
 * tree, default rules are deleted only after a successful import, and the extracted folder is
 * removed either way.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        static void Main(string[] args)
        {
            XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));
            log.Debug($"========== iAC TMCSSS Pattern Handler ==========");

            bool executeResult = false;

            try
            {
                if (args.Length > 0 && args[0] != null)
                {
                    PatternController controller = new PatternController(args[0]);
                    executeResult = controller.LoadPattern();

                    // The result of DeleteAllDefaultRule is only logged inside it; executeResult
                    // reflects LoadPattern alone.
                    if (executeResult)
                        controller.DeleteAllDefaultRule();

                    controller.DeleteTargetFolder();
                }
            }
            catch (Exception ex)
            {
                log.Debug($"Exception with: " + ex.Message);
            }

            log.Debug(executeResult ? $"Processing Result: Success!" : $"Execution Result: Failed!");
            log.Debug($"========== End of the processing ==========");
            // The exit code is 0 on success and failure alike; the outcome appears only in the
            // log.
            Environment.Exit(0);
        }
    }
}
