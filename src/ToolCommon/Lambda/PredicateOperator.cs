using System.Linq.Expressions;
using EldaRo.ToolCommon;
using EldaRo.ToolCommon.Convert;
using EldaRo.ToolCommon.Reflensions;

namespace EldaRo.ToolCommon.Lambda
{
    public enum PredicateOperator
    {
        Or,
        And
    }
}
