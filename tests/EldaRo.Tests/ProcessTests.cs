/*
 * Tests the process engine. CalrivexProcess loads a definition by id from XML, and ProcessRunner
 * runs its script statements: creating variables, assigning them and branching on conditions. When
 * a statement fails, later ones are skipped unless marked RunWhenFail. A single statement can
 * start an external program, and a process without a script is handed to a runner class named in
 * its XML. The Processes text holds the three definitions used.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using EldaRo.CalrivexBase;
using EldaRo.Processes;
using EldaRo.Processes.Runner;
using Xunit;

namespace EldaRo.Tests
{
    /// <summary>
    /// A runner for processes without a script, found by class name in this test assembly.
    /// </summary>
    public class RecordingProcessRunner : IProcessRunner
    {
        /// <summary>
        /// Static so the test can read what the runner received after the engine creates and runs
        /// it.
        /// </summary>
        public static string LastRun;

        public bool Run(CalrivexProcess poProcess, string pcParameterMappings)
        {
            LastRun = poProcess.ProcessId + "|" + pcParameterMappings;
            // Succeeds only for "Mode=ok". On failure, ErrorMessage supplies the text.
            return pcParameterMappings == "Mode=ok";
        }

        public string ErrorMessage => "recording runner refused";
    }

    public class ProcessTests
    {
        private const string Processes = @"<Processes>
<Process id='Tally'><Name>Tally</Name><Parameters>FilterField:Qty</Parameters><Script><![CDATA[<Statements>
  <PdCreateVariables>
    <Variable><Name>@Total</Name><Type>Integer</Type></Variable>
    <Variable><Name>@Note</Name><Type>NCHAR</Type></Variable>
  </PdCreateVariables>
  <PdSetVariables><Content>[[@Total]=[@@Qty * 3 + 1]]</Content></PdSetVariables>
  <PdConditionalBranching>
    <Condition>@Total ;gt; 10</Condition>
    <Yes><PdSetVariables><Content>@Note='big'</Content></PdSetVariables></Yes>
    <No><PdSetVariables><Content>[[@Note]=['small']],[[@ProcResult]=[0]]</Content></PdSetVariables></No>
  </PdConditionalBranching>
  <PdSetVariables><Content>@Note=@Note + '!'</Content></PdSetVariables>
  <PdSetVariables><RunWhenFail>Y</RunWhenFail><Content>[[@ProcMessage]=[@Note + ' ' + @Total]]</Content></PdSetVariables>
</Statements>]]></Script></Process>
<Process id='Broken'><Name>Broken</Name><Script><![CDATA[<Statements>
  <PdSetVariables><Content>[[@ProcMessage]=[(1+2]]</Content></PdSetVariables>
  <PdSetVariables><Content>[[@ProcMessage]=['went on']]</Content></PdSetVariables>
</Statements>]]></Script></Process>
<Process id='External'><Name>External</Name><Class>EldaRo.Tests.RecordingProcessRunner</Class><Lib>EldaRo.Tests</Lib></Process>
</Processes>";

        public ProcessTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static CalrivexProcess Load(string id)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Processes);
            return CalrivexProcess.LoadByXmlNode(doc.DocumentElement, id);
        }

        [Fact]
        public void RunProcess_runs_the_shipped_process_by_id()
        {
            // The runner looks up CHECKAMOUNT by id. An amount of 100 passes, 99 fails, and an
            // unknown id gives false.
            Assert.True(ProcessMethods.RunProcess("CHECKAMOUNT", "Amount=100"));
            Assert.False(ProcessMethods.RunProcess("CHECKAMOUNT", "Amount=99"));
            Assert.False(ProcessMethods.RunProcess("NO-SUCH-PROCESS", "Amount=100"));
        }

        [Fact]
        public void A_passing_run_takes_the_yes_branch_and_runs_every_statement()
        {
            var runner = new ProcessRunner();

            Assert.True(runner.Run(Load("Tally"), "Qty=5"));
            Assert.Equal("16", runner.GetValue("@Total"));
            // The Yes branch sets 'big', the next statement adds '!', and the last one joins it
            // with @Total: "big! 16".
            Assert.Equal("big! 16", runner.ProcessMessage);
            // Evaluate on the runner still sees the variables from the finished run.
            Assert.Equal("bi", runner.Evaluate("SUBSTR(@Note,0,2)"));
            Assert.True(runner.ProcessResult);
        }

        [Fact]
        public void A_failed_statement_skips_the_rest_but_RunWhenFail()
        {
            var runner = new ProcessRunner();

            // @ProcResult 0 fails the run, so the statement that adds '!' is skipped. The
            // RunWhenFail statement still builds "small 7".
            Assert.False(runner.Run(Load("Tally"), "Qty=2"));
            Assert.Equal("small 7", runner.ProcessMessage);
            Assert.False(runner.ProcessResult);
        }

        [Fact]
        public void A_statement_that_throws_fails_the_process()
        {
            var runner = new ProcessRunner();

            // The message becomes the process name followed by a fixed failure text, and the
            // second statement's 'went on' never replaces it.
            Assert.False(runner.Run(Load("Broken"), ""));
            Assert.Equal("Broken执行失败", runner.ProcessMessage);
        }

        [Fact]
        public void RunApplication_starts_a_real_program_and_reports_a_missing_one()
        {
            TestLog.Start();
            var runner = new ProcessRunner();
            // Whichever of the two paths exists is used.
            var program = File.Exists("/bin/true") ? "/bin/true" : "/usr/bin/true";

            Assert.True(ProcessMethods.RunOneStatement(runner, CalrivexXmlNode.ParseGenericXml(
                "<PdRunApplication><FileName>" + program + "</FileName><WaitForResult>Y</WaitForResult></PdRunApplication>")));
            Assert.False(ProcessMethods.RunOneStatement(runner, CalrivexXmlNode.ParseGenericXml(
                "<PdRunApplication><FileName>/no/such/program</FileName></PdRunApplication>")));
            // A missing program is logged as its path followed by "——File not found."
            Assert.True(TestLog.Contains("/no/such/program——File not found."));
        }

        [Fact]
        public void A_process_without_script_goes_to_its_runner_class()
        {
            // With no script, the class named in Class is loaded from Lib, and its Run result
            // becomes the process result.
            Assert.True(new ProcessRunner().Run(Load("External"), "Mode=ok"));
            Assert.Equal("External|Mode=ok", RecordingProcessRunner.LastRun);
            Assert.False(new ProcessRunner().Run(Load("External"), "Mode=no"));
        }
    }
}
