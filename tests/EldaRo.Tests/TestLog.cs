using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;

namespace EldaRo.Tests
{
    /// <summary>
    /// Keeps what the library logs in memory, so a test can look for a message. Call Start before
    /// the code that logs.
    /// </summary>
    internal static class TestLog
    {
        private static readonly MemoryAppender Appender = new MemoryAppender();

        static TestLog()
        {
            BasicConfigurator.Configure(Appender);
        }

        public static void Start()
        {
        }

        public static LoggingEvent[] Events => Appender.GetEvents();

        public static bool Contains(string text)
        {
            return Appender.GetEvents().Any(e => e.RenderedMessage.Contains(text));
        }
    }
}
