/*
 * Pattern converter that writes the current process name into every formatted log event; the name
 * is looked up once, when the class is first initialized.
 */
using System.Diagnostics;
using System.IO;
using log4net.Core;
using log4net.Layout.Pattern;

namespace EldaRo.ToolCommon.LogHelpers
{
    public class ProcessPatternConvert : PatternLayoutConverter
    {
        static readonly string ProcessName = Process.GetCurrentProcess().ProcessName;

        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            writer.Write(ProcessName);
        }
    }
}
