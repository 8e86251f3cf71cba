/*
 * Predicate combining operator; unlike LogicType, here Or is 0 and And is 1.
 */
using System.Linq.Expressions;
using EldaRo.ToolCommon;

namespace EldaRo.ToolCommon.Lambda
{
    public enum PredicateOperator
    {
        Or,
        And
    }
}
