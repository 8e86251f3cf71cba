/*
 * Runs process definitions by loading one by id and handing it to a ProcessRunner, and supplies
 * the statement-level steps that the runner calls back into. RunOneStatement dispatches a
 * statement node on its name to variable creation, variable assignment, conditional branching or
 * launching an external program; branching calls back into the runner for the chosen branch's
 * statements. It also parses a process's comma-separated Type:value parameter list into
 * ProcessParameter objects.
 */
using EldaRo.CalrivexBase;
using EldaRo.CalrivexDataQuery;
using EldaRo.ToolCommon.StringModel;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace EldaRo.Processes.Runner
{
    /// <summary>
    /// process
    /// </summary>
    public class ProcessMethods
    {
        /// <summary>
        /// Returns false when no process with that id exists, otherwise whatever ProcessRunner.Run
        /// reports for the given mapping.
        /// </summary>
        public static bool RunProcess(string piProcessId, string pcMapping)
        {
            var lbRes = false;
            var ioProcess = CalrivexProcess.LoadById(piProcessId);
            if (ioProcess != null)
            {
                var ioRunner = new ProcessRunner();
                lbRes = ioRunner.Run(ioProcess, pcMapping);
            }
            return lbRes;
        }

        /// <summary>
        /// 執行某一語句
        /// </summary>
        public static bool RunOneStatement(ProcessRunner poRunner, CalrivexXmlNode poStatement)
        {

            var lcStatementType = poStatement.Name;

            // Statement names are matched exactly against the PdStmtType constants; any other
            // name, including the remaining PdStmtType constants, falls to default and counts as
            // success without doing anything.
            switch (lcStatementType)
            {
                case StatementTypes.PdStmtType.CreateVariables:
                    var loNodes = poStatement.Nodes;
                    // Each child node describes one variable through its Name and Type child
                    // values.
                    foreach (CalrivexXmlNode loNode in loNodes)
                    {
                        string lcName = loNode.GetChildValue("Name", true);
                        string lcType = loNode.GetChildValue("Type", true);
                        poRunner.CreateVariable(lcName, lcType);
                    }

                    break;
                case StatementTypes.PdStmtType.SetVariables:
                    var lcContent = poStatement.GetChildValue("Content", true);
                    // An empty Content means nothing to assign, which counts as success.
                    if (lcContent == string.Empty)
                    {
                        return true;
                    }
                    var loVariableList = StringHelper.MappingToArrayList(lcContent);
                    foreach (CalrivexIdName item in loVariableList)
                    {
                        // Id and Name of each pair from MappingToArrayList go to SetValue in that
                        // order; its result is not checked, so this branch returns true.
                        poRunner.SetValue(item.Id, item.Name, true);
                    }
                    return true;
                case StatementTypes.PdStmtType.ConditionalBranching:
                    return RunConditionalBranching(poRunner, poStatement);
                case StatementTypes.PdStmtType.RunApplication:
                    return RunApplication(poRunner, poStatement);
                default:
                    return true;
            }

            // Only the CreateVariables case reaches here, through its break.
            return true;
        }

        /// <summary>
        /// 解析流程參數
        /// </summary>
        /// <param name="pcParameter"></param>
        /// <returns></returns>
        public static ArrayList ParseProcessParameter(string pcParameter)
        {
            ArrayList loParameters = new ArrayList();
            // Example: "File:C:\a.txt,Folder:D:\out" gives two parameters; the split is at the
            // first colon, so "C:\a.txt" keeps its own colon. Items without any colon are dropped.
            foreach (var item in StringHelper.StrToArray(pcParameter, ","))
            {
                var lnPointIndex = item.IndexOf(":", StringComparison.Ordinal); //變數以冒號Separate
                if (lnPointIndex != -1)
                {
                    string lcParameterName = item.Substring(0, lnPointIndex);
                    var loParameter = new ProcessParameter(item.Substring(lnPointIndex + 1, item.Length - lnPointIndex - 1),
                        ProcessParameterTypeFromStr(lcParameterName));
                    loParameters.Add(loParameter);
                }
            }
            return loParameters;
        }

        public static ProcessParameterType ProcessParameterTypeFromStr(string pcStr)
        {
            // Matching is exact and case-sensitive on the enum member names; anything else,
            // including an empty string, falls back to FilterField.
            switch (pcStr)
            {
                case nameof(ProcessParameterType.FilterField):
                    return ProcessParameterType.FilterField;
                case nameof(ProcessParameterType.File):
                    return ProcessParameterType.File;
                case nameof(ProcessParameterType.Folder):
                    return ProcessParameterType.Folder;
                case nameof(ProcessParameterType.PrinterSetting):
                    return ProcessParameterType.PrinterSetting;
                default:
                    return ProcessParameterType.FilterField;
            }
        }

        /// <summary>
        /// RUN CONDITIONAL BRANCHING 執行有條件分支
        /// </summary>
        private static bool RunConditionalBranching(ProcessRunner poRunner, CalrivexXmlNode poStatement)
        {
            string lcCondition = poStatement.GetChildValue("Condition", true);
            var loYesNode = poStatement.GetChildNode("Yes");
            var loNoNode = poStatement.GetChildNode("No");

            // An empty condition runs neither branch and reports success.
            if (lcCondition == string.Empty)
            {
                return true;
            }

            // The chosen branch's RunStatements result becomes the result of the whole statement.
            return poRunner.EvaluateBool(lcCondition) ? poRunner.RunStatements(loYesNode.Nodes) : poRunner.RunStatements(loNoNode.Nodes);
        }

        /// <summary>
        /// RUN APPLICATION 外部執行檔
        /// </summary>
        public static bool RunApplication(ProcessRunner poRunner, CalrivexXmlNode poStatement)
        {
            var lcFileName = poStatement.GetChildValue("FileName", true);
            var llWaitForResult = StringHelper.StrToBool(poStatement.GetChildValue("WaitForResult", true));

            string lcErrMessage = "";

            // File.Exists is false for a directory or a missing path, and either case is logged as
            // not found.
            if (File.Exists(lcFileName))
            {
                try
                {
                    var loProcess = new Process()
                    {
                        EnableRaisingEvents = false,
                        StartInfo =
                        {
                            FileName = lcFileName
                        }
                    };
                    loProcess.Start();

                    if (llWaitForResult)
                    {

                        // The wait is capped at 10 * 60 * 1000 = 600000 ms, ten minutes; neither
                        // the exit code nor a timeout is inspected, so a program still running
                        // after that still counts as success.
                        loProcess.WaitForExit(10 * 60 * 1000);
                    }
                    // Releases the handle only; a program still running carries on.
                    loProcess.Dispose();
                }
                catch (Exception e)
                {
                    lcErrMessage = e.Message;
                }
            }
            else
            {
                lcErrMessage = "File not found.";
            }

            if (lcErrMessage != "")
            {
                // The log line joins file name and message with "——", e.g. "tool.exe——File not
                // found.".
                EldaRo.ToolCommon.LogHelpers.LogHelper.LogError(typeof(ProcessMethods), lcFileName + "——" + lcErrMessage);
            }
            // True only when the file existed and no exception came from starting or waiting.
            return lcErrMessage == "";
        }
    }

    /// <summary>
    /// 取得「流程」候選參數
    /// </summary>
    public class ProcessParameter : QueryParameter
    {
        public ProcessParameter(string pcParameter, ProcessParameterType peType)
            : base(pcParameter)
        {
            Type = peType;
        }

        public override string ToString()
        {
            // Prepends the type name and a colon to the base text, the same Type:text layout that
            // ParseProcessParameter reads.
            return Type + ":" + base.ToString();
        }

        public ProcessParameterType Type { get; set; }
    }
}
