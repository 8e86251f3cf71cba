using System.Globalization;
using System.Threading;
using EldaRo.Expr;
using Xunit;

namespace EldaRo.Tests
{
    public class ExpressionTests
    {
        public ExpressionTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Evaluate_calls_a_built_in_function_from_the_catalogue()
        {
            Assert.Equal("cdefg", EvalExpr.Evaluate("SUBSTR('abcdefg',2,10)"));
        }
    }
}
