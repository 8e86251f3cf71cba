/*
 * Pattern layout in which the %Engine conversion name prints the current process name.
 */
using log4net.Layout;

namespace EldaRo.ToolCommon.LogHelpers
{
    public class CustomPatternLayout : PatternLayout
    {
        public CustomPatternLayout()
        {
            AddConverter("Engine", typeof(ProcessPatternConvert));
        }
    }
}
