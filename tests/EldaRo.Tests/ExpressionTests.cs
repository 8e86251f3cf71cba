/*
 * Tests the expression evaluator end to end. Formulas go into EvalExpr.Evaluate as strings and
 * come back as strings. The cases cover operator precedence, integer and decimal arithmetic,
 * string joining, comparisons, LIKE patterns, variables supplied in a Hashtable, and the built-in
 * function catalogue that CalrivexFunction exposes. The culture is fixed first because numbers and
 * dates are compared as text.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using EldaRo.CalrivexBase;
using EldaRo.Expr;
using EldaRo.ExprFunctions;
using Xunit;

namespace EldaRo.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every case. The invariant
        /// culture makes decimals print with a dot ("3.5") and short dates as MM/dd/yyyy
        /// ("02/29/2024").
        /// </summary>
        public ExpressionTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Evaluate_calls_a_built_in_function_from_the_catalogue()
        {
            // The start index counts from zero, so 2 lands on 'c'. A length of 10 runs past the
            // seven-character source and is cut to the remaining "cdefg" rather than failing.
            Assert.Equal("cdefg", EvalExpr.Evaluate("SUBSTR('abcdefg',2,10)"));
        }

        /// <summary>
        /// Two integers divide as integers ("7/2" gives "3"), while one decimal operand gives a
        /// decimal result ("7.0/2" gives "3.5"). Booleans come back as "TRUE" or "FALSE". In LIKE
        /// patterns, '*' matches any run of characters and '_' matches one; the whole string must
        /// match ('abc' like 'b' is false), and parentheses match literally. An unbalanced formula
        /// comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("1+2*3-4", "3")]
        [InlineData("(1+2)*3", "9")]
        [InlineData("10-2-3", "5")]
        [InlineData("7/2", "3")]
        [InlineData("7/0", "7")]
        [InlineData("7.0/2", "3.5")]
        [InlineData("1+2.5", "3.5")]
        [InlineData("7%3", "1")]
        [InlineData("-5+2", "-3")]
        [InlineData("2*-3", "-6")]
        [InlineData("'ab'+'cd'", "abcd")]
        [InlineData("10>9", "TRUE")]
        [InlineData("2>=3", "FALSE")]
        [InlineData("1!=1", "FALSE")]
        [InlineData("1=1 and 2<1", "FALSE")]
        [InlineData("1=1 or 2<1", "TRUE")]
        [InlineData("not 1>2", "TRUE")]
        [InlineData("'abc' like 'a*'", "TRUE")]
        [InlineData("'abc' like 'a_c'", "TRUE")]
        [InlineData("'abc' like 'b'", "FALSE")]
        [InlineData("'(a)' like '(a)'", "TRUE")]
        [InlineData("-(2+3)*2", "-10")]
        [InlineData("-GETDAY('2024-02-29')", "-29")]
        [InlineData("(1+2", "(1+2")]
        public void Evaluate_follows_precedence_types_and_operators(string formula, string expected)
        {
            Assert.Equal(expected, EvalExpr.Evaluate(formula));
        }

        [Fact]
        public void Evaluate_with_variables_replaces_local_and_global_names()
        {
            // Names with one '@' are local and names with '@@' are global. Each key is the
            // variable name itself, and each value is a CalrivexRtVariable that carries a type
            // name.
            var variables = new Hashtable
            {
                { "@Qty", new CalrivexRtVariable("@Qty", "Integer").SetValue("5") },
                { "@@Price", new CalrivexRtVariable("@@Price", "Numeric").SetValue(2.5m) }
            };

            // @Qty is typed Integer but set from the string "5". It still multiplies as 5 × 2.5 =
            // 12.5.
            Assert.Equal("12.5", EvalExpr.Evaluate("@Qty * @@Price", variables));
            Assert.Equal("-5", EvalExpr.Evaluate("-@Qty", variables));
            // The value contains a quote and parentheses. The test checks that substituting it
            // does not disturb the parser.
            variables.Add("@QtyName", new CalrivexRtVariable("@QtyName", "NCHAR").SetValue("O'Brien (2)"));
            Assert.Equal("O'Brien (2)!", EvalExpr.Evaluate("@QtyName + '!'", variables));
            // TransVariable inserts values as raw text, without quotes, and leaves the operators
            // as they are.
            Assert.Equal("5 + O'Brien (2)", EvalExpr.TransVariable("@Qty + @QtyName", variables));
            Assert.Equal("2.5 * 2", EvalExpr.TransGlobalVariable("@@Price * 2", variables));
            // GetVariablesInString returns a non-generic collection, so Cast<string> is needed
            // before Contains. Both the local and the global name are found.
            var names = EvalExpr.GetVariablesInString("@Qty + @@Price");
            Assert.Contains("@Qty", names.Cast<string>());
            Assert.Contains("@@Price", names.Cast<string>());
        }

        /// <summary>
        /// DIFFY gives 1 for dates one day apart across a year boundary, and DIFFM gives 1 from 1
        /// April to 31 May, so both count calendar units. GETFDM leaves the month unpadded
        /// ("2015-5-01"). GETLFDM gives 29 February for 2024. GETYEAR returns a number, so adding 1
        /// works. With 'R', SUBSTR counts the start from the end: it skips 'g' and takes three
        /// characters, giving "def". An unknown function gives "".
        /// </summary>
        [Theory]
        [InlineData("DIFFD('2024-03-10','2024-03-01')", "9")]
        [InlineData("DIFFM('2015-05-31','2015-04-01')", "1")]
        [InlineData("DIFFY('2016-01-01','2015-12-31')", "1")]
        [InlineData("FORMATSTR('{0}-{1}','a','b')", "a-b")]
        [InlineData("GETDATE('2024-02-29 10:00')", "02/29/2024")]
        [InlineData("GETDAY('2024-02-29')", "29")]
        [InlineData("GETMONTH('2024-02-29')", "2")]
        [InlineData("GETYEAR('2024-02-29') + 1", "2025")]
        [InlineData("GETWEEKDAY('2024-02-29')", "Thursday")]
        [InlineData("GETFDM('2015','05')", "2015-5-01")]
        [InlineData("GETFDM(GETDATE('2015-05-28'))", "2015-5-01")]
        [InlineData("GETLFDM('2024','02')", "02/29/2024")]
        [InlineData("GETFDY('2015')", "2015-01-01")]
        [InlineData("GETFDY(GETDATE('2015-05-28'))", "2015-01-01")]
        [InlineData("GETLFDY('2015')", "12/31/2015")]
        [InlineData("RANDOMSELECTION(100)", "TRUE")]
        [InlineData("SUBSTR('abcdefg',1,3,'R')", "def")]
        [InlineData("SUBSTR('abc',5)", "")]
        [InlineData("NOSUCHFUNCTION(1)", "")]
        public void Built_in_functions_give_their_results(string formula, string expected)
        {
            Assert.Equal(expected, EvalExpr.Evaluate(formula));
        }

        [Fact]
        public void Random_functions_stay_in_their_ranges()
        {
            // Fifty draws are made so that a value outside the range is likely to show up.
            for (var i = 0; i < 50; i++)
            {
                // The arguments are given as 90 then 50, and the result must lie from 50 to 90
                // inclusive.
                var value = int.Parse(EvalExpr.Evaluate("GETRANDOM(90,50)"));
                Assert.InRange(value, 50, 90);
                // A single argument of 250 is still expected to stay within 0 to 100.
                Assert.InRange(int.Parse(EvalExpr.Evaluate("GETRANDOM(250)")), 0, 100);
            }
            Assert.Equal("0", EvalExpr.Evaluate("GETRANDOM()"));
        }

        [Fact]
        public void Function_list_holds_all_sixteen_with_quoted_parameters()
        {
            // Each catalogue entry holds its parameter names as one comma-separated string of
            // quoted names. LoadById must resolve every listed id.
            var functions = CalrivexFunction.FunctionList;

            Assert.Equal(16, functions.Count);
            Assert.Equal("'source','start','length','direction'", functions.Single(f => f.FunctionId == "SUBSTR").FunctionParam);
            Assert.All(functions, f => Assert.NotNull(CalrivexFunction.LoadById(f.FunctionId)));
        }
    }
}
