/*
 * Marker strings for local ("@") and global ("@@") variables.
 */
namespace EldaRo.CalrivexBase
{
    public class CalrivexVariableType
    {
        public const string Local = "@";
        public const string Global = "@@";
    }
}
