/*
 * log4net pattern converter that writes just the file name, without its directory, of the source
 * file that raised the logging event.
 */
using System.IO;
using log4net.Layout.Pattern;
using log4net.Core;

namespace RegLogUtility
{
    public class FileNamePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            writer.Write(Path.GetFileName(loggingEvent.LocationInformation.FileName));
        }
    }
}
