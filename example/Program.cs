using System;
using System.Globalization;
using System.Threading;
using EldaRo.Expr;
using EldaRo.Processes.Runner;

namespace EldaRo.Example
{
    /// <summary>
    /// Uses the library as a caller would: an expression with built-in functions, then the shipped
    /// CHECKAMOUNT process with a passing and a failing amount.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Dates in the library are read and written with the current culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Console.WriteLine("(2 + 3) * 4 = " + EvalExpr.Evaluate("(2 + 3) * 4"));
            Console.WriteLine("SUBSTR('abcdefg',2,3) = " + EvalExpr.Evaluate("SUBSTR('abcdefg',2,3)"));
            Console.WriteLine("GETLFDM('2024','02') = " + EvalExpr.Evaluate("GETLFDM('2024','02')"));
            Console.WriteLine("CHECKAMOUNT Amount=150: " + ProcessMethods.RunProcess("CHECKAMOUNT", "Amount=150"));
            Console.WriteLine("CHECKAMOUNT Amount=50: " + ProcessMethods.RunProcess("CHECKAMOUNT", "Amount=50"));
            return 0;
        }
    }
}
