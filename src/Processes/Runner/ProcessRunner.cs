/*
 * Runs a CalrivexProcess in one of two ways: it executes the statements of the process's XML
 * script, or, when there is no script, it hands the process to an external IProcessRunner
 * instance. Run clears earlier state and creates the message, instance-id and result variables. It
 * then registers each declared parameter as an "@@" filter field, applies the parameter mappings
 * and walks the statements. GetValue, SetValue and Evaluate resolve names against filter fields,
 * runtime variables and fields of open data sources, in that order. A nonzero result variable
 * means success; once it becomes zero, later statements are skipped unless they set RunWhenFail.
 */
using System;
using System.Collections;
using EldaRo.Expr;
using EldaRo.CalrivexBase;
using EldaRo.CalrivexDataQuery;
using EldaRo.Processes.StatementTypes;
using EldaRo.ToolCommon.AssemblyHelpers;
using EldaRo.ToolCommon.LogHelpers;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.Processes.Runner
{
    public class ProcessRunner
    {
        /// <summary>
        /// Set on each Run and read by the external-runner branch; it also supplies the process
        /// name for the default message.
        /// </summary>
        private CalrivexProcess _process;
        private string _parameterMapping = "";

        /// <summary>
        /// Rises on entry to RunStatements and falls on exit, so it counts how many RunStatements
        /// calls are active at once.
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// Returns the final value of the result variable when the main branch runs. The returned
        /// flag and the logged message both come from the shared ProcMessage and ProcResult
        /// variables, so their values after the call describe this run only.
        /// </summary>
        public bool Run(CalrivexProcess poProcess, string pcParameterMappings)
        {
            // The runner can be reused, so the previous run's data sources, filter fields and
            // variables are cleared before the new process is stored.
            DataSources.Clear();
            FilterFields.Clear();
            _variables.Clear();
            _parameterMapping = pcParameterMappings;
            _process = poProcess;
            InitializeProcessVariables();
            bool lbResult = StringHelper.ValB("Y");

            if (lbResult)
            {
                if (!StringHelper.IsEmpty(_process.ProcessScript))
                {
                    CalrivexXmlNode loProcessXmlNode = CalrivexXmlNode.ParseGenericXml(poProcess.ProcessScript);
                    if (loProcessXmlNode != null)
                    {
                        // Declared parameters are registered before the mappings are applied
                        // because SetValue only updates "@@" keys that already exist; a mapping
                        // for an undeclared parameter is dropped.
                        foreach (ProcessParameter loParameter in ProcessMethods.ParseProcessParameter(poProcess.ProcessParameters))
                        {
                            FilterFields.Add("@@" + StringHelper.UAndT(loParameter.Id), "");
                        }

                        if (pcParameterMappings != "")
                        {
                            ArrayList loMappings = StringHelper.MappingToArrayList(pcParameterMappings);
                            if (loMappings != null)
                            {
                                foreach (CalrivexIdName loIdName in loMappings)
                                {
                                    SetValue("@@" + loIdName.Id, loIdName.Name, false);
                                }
                            }
                        }
                        // If the XML cannot be parsed, no statement runs and the result variable
                        // keeps its initial "1".
                        RunStatements(loProcessXmlNode.Nodes);
                    }
                }
                else
                {
                    // Without a script, the process is handed to an external runner class that
                    // must implement IProcessRunner. The process fails unless that runner succeeds.
                    SetValue(PdStmtType.ProcResult.VariableName, "0", false);
                    object loInstance = AssemblyHelper.CreateInstance(_process.ProcessClass, _process.ProcessLib);
                    if (loInstance == null)
                    {
                        LogHelper.LogError(typeof(ProcessRunner), "Unable to create static process runner at " + _process.ProcessClass + ".");
                    }
                    else if (!(loInstance is IProcessRunner))
                    {
                        LogHelper.LogError(typeof(ProcessRunner), "The process runner, " + _process.ProcessClass + ", is invalid.");
                    }
                    else
                    {
                        IProcessRunner loRunner = (IProcessRunner)loInstance;
                        if (loRunner.Run(_process, pcParameterMappings))
                        {
                            SetValue(PdStmtType.ProcResult.VariableName, "1", false);
                        }
                        else
                        {
                            LogHelper.LogError(typeof(ProcessRunner), loRunner.ErrorMessage);
                        }
                    }
                }
                // For a script, this reads whatever the statements left in the result variable.
                // For the external runner, it is "1" only if that runner's Run returned true.
                lbResult = ProcessResult;
            }

            // When nothing set a message, a default is built from the process name plus a success
            // or failure suffix chosen by ProcessResult.
            if (ProcessMessage == "")
            {
                ProcessMessage = ProcessResult ? _process.ProcessName + "执行成功" : _process.ProcessName + "执行失败";
            }
            LogHelper.LogInfo(typeof(ProcessRunner), ProcessMessage);
            return lbResult;
        }

        /// <summary>
        /// Executes sibling statement nodes in order. Each one can be skipped, can throw, or can
        /// clear the result, and the returned flag is false whenever ProcessResult is false after
        /// the last statement.
        /// </summary>
        public bool RunStatements(ArrayList poStatements)
        {
            bool lbResult = true;
            Depth++;
            for (int i = 0, len = poStatements.Count; i < len; i++)
            {
                CalrivexXmlNode loStatement = (CalrivexXmlNode)poStatements[i];
                string lcComment = loStatement.GetChildValue("Comment", true);
                string lcLastProcessMessage = ProcessMessage;
                try
                {
                    // The RunWhenFail and Comment child values are read per statement, so each
                    // statement decides independently whether it still runs after an earlier
                    // failure.
                    bool lbRunWhenFail = StringHelper.StrToBool(loStatement.GetChildValue("RunWhenFail", true));
                    bool lbLastProcessResult = ProcessResult;
                    if (lcComment != "")
                    {
                        LogHelper.LogInfo(typeof(ProcessRunner), "\r\n\r\n");
                        LogHelper.LogInfo(typeof(ProcessRunner), lcComment);
                        LogHelper.LogInfo(typeof(ProcessRunner), $"Process Result: {lbLastProcessResult}");
                        LogHelper.LogInfo(typeof(ProcessRunner), "RunWhenFail option: " + (lbRunWhenFail ? "On" : "Off"));
                    }
                    // For example, if a previous statement set the result to "0", a statement
                    // without RunWhenFail is skipped. One with RunWhenFail="true" still runs.
                    if (lbLastProcessResult || lbRunWhenFail)
                    {
                        // The runner itself is passed in, so the statement reads and writes the
                        // same variables, filter fields and data sources.
                        lbResult = ProcessMethods.RunOneStatement(this, loStatement);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(typeof(ProcessRunner), ex);
                    // A statement that throws fails the process like one that sets the result to 0.
                    SetValue(PdStmtType.ProcResult.VariableName, "0", false);
                }

                // This overrides a true return from RunOneStatement whenever the shared result
                // variable is zero, so the process result wins over the statement's own return
                // value.
                if (!ProcessResult)
                {
                    lbResult = false;
                }
                // The message is logged only when this statement changed it, which avoids
                // repeating an unchanged message after every statement.
                if (ProcessMessage != lcLastProcessMessage)
                {
                    LogHelper.LogInfo(typeof(ProcessRunner), ProcessMessage);
                }
            }
            Depth--;
            return lbResult;
        }

        /// <summary>
        /// The three built-in variables must exist before anything else runs: SetValue ignores
        /// unknown names, and ProcessResult and ProcessMessage read these variables.
        /// </summary>
        private void InitializeProcessVariables()
        {
            CreateVariable(PdStmtType.ProcMessage.VariableName, PdStmtType.ProcMessage.VariableType);
            CreateVariable(PdStmtType.ProcInstanceId.VariableName, PdStmtType.ProcInstanceId.VariableType);
            CreateVariable(PdStmtType.ProcResult.VariableName, PdStmtType.ProcResult.VariableType);
            SetValue(PdStmtType.ProcMessage.VariableName, "", false);
            SetValue(PdStmtType.ProcInstanceId.VariableName, "0", false);
            SetValue(PdStmtType.ProcResult.VariableName, "1", false);
        }

        /// <summary>
        /// The id is passed through StringHelper.UAndT, so lookups through GetValue and SetValue
        /// match it the same way. Creating an id that already exists replaces the variable and
        /// drops its old value.
        /// </summary>
        public void CreateVariable(string pcVariableId, string pcVariableType)
        {
            pcVariableId = StringHelper.UAndT(pcVariableId);
            CalrivexRtVariable loVariable = new CalrivexRtVariable(pcVariableId, pcVariableType);
            _variables[pcVariableId] = loVariable;
        }

        public string Evaluate(string pcExpression)
        {
            string lcResult = "";
            ExprObject root = new ExprObject(pcExpression);
            // An expression that fails to parse yields an empty string rather than an error.
            if (EvalExpr.Parse(root, true))
            {
                // Variables are replaced by their current values before evaluation, so the
                // evaluator only sees literals.
                TransProcessVariables(root);
                lcResult = EvalExpr.Evaluate(root);
            }
            return lcResult;
        }

        /// <summary>
        /// An empty expression counts as true, so a blank condition never blocks anything.
        /// </summary>
        public bool EvaluateBool(string pcExpression)
        {
            bool lbResult = true;
            if (pcExpression != "")
            {
                lbResult = StringHelper.StrToBool(Evaluate(pcExpression));
            }
            return lbResult;
        }

        /// <summary>
        /// Walks the parsed tree in place. Each variable node with a non-blank name gets its
        /// resolved value and is retyped as Value so the evaluator treats it as a literal.
        /// </summary>
        private void TransProcessVariables(ExprObject poRoot)
        {
            foreach (ExprObject loObject in poRoot.ChildNodes)
            {
                if (loObject.ElementType == ExprElements.Variable)
                {
                    if (loObject.Expr.Trim() != "")
                    {
                        loObject.Expr = GetValue(loObject.Expr);
                        loObject.ElementType = ExprElements.Value;
                    }
                }
                else if (loObject.ElementType == ExprElements.Expression || loObject.ElementType == ExprElements.Unknown || loObject.ElementType == ExprElements.Function)
                {
                    // Sub-expressions, function arguments and unknown nodes are searched
                    // recursively for variables.
                    TransProcessVariables(loObject);
                }
            }
        }

        /// <summary>
        /// Returns null when no data source is registered under the normalized id.
        /// </summary>
        public CalrivexDataSource GetDataSource(string pcDataSourceId)
        {
            CalrivexDataSource loDataSource = null;
            pcDataSourceId = StringHelper.UAndT(pcDataSourceId);
            if (DataSources.ContainsKey(pcDataSourceId))
            {
                loDataSource = (CalrivexDataSource)DataSources[pcDataSourceId];
            }
            return loDataSource;
        }

        /// <summary>
        /// Resolves names in this order: "@@" filter fields, then runtime variables, then
        /// "source$field" references. If nothing matches, the original, unnormalized text comes
        /// back, so an unknown name evaluates to itself.
        /// </summary>
        public string GetValue(string pcIdentity)
        {
            string lcResult = pcIdentity;
            pcIdentity = StringHelper.UAndT(pcIdentity);
            // An "@@" name that is not a registered filter field falls through to the variable and
            // data-source lookups.
            if (pcIdentity.IndexOf("@@", StringComparison.Ordinal) == 0 && FilterFields.ContainsKey(pcIdentity))
            {
                return FilterFields[pcIdentity].ToString();
            }
            if (_variables.ContainsKey(pcIdentity))
            {
                return ((CalrivexRtVariable)_variables[pcIdentity]).GetStringValue();
            }
            // For example, "Orders$Amount" splits into data source "Orders" and field "Amount".
            // Text with no "$", or with more than one, splits into a different number of parts and
            // is returned unchanged.
            Array laValue = StringHelper.StrToArrayEx(pcIdentity, "$");
            if (laValue.Length == 2)
            {
                string lcDataSourceId = laValue.GetValue(0).ToString();
                string lcFieldName = laValue.GetValue(1).ToString();
                CalrivexDataSource loDataSource = GetDataSource(lcDataSourceId);
                // A missing data source, or one whose data is not open, leaves the original
                // identity as the result.
                if (loDataSource?.Data != null && loDataSource.Data.IsOpened)
                {
                    lcResult = loDataSource.Data.GetString(lcFieldName);
                }
            }
            return lcResult;
        }

        /// <summary>
        /// When plToEvaluate is true, the expression is evaluated first. The target is chosen in
        /// the same order as in GetValue, but the write never creates anything new.
        /// </summary>
        public void SetValue(string pcIdentifier, string pcExpression, bool plToEvaluate)
        {
            pcIdentifier = StringHelper.UAndT(pcIdentifier);
            string lcValue = pcExpression;
            if (plToEvaluate)
            {
                lcValue = Evaluate(pcExpression);
            }
            // Every "@@" name stops here, even one that is not registered, so it is never treated
            // as a variable or a data-source field.
            if (pcIdentifier.IndexOf("@@", StringComparison.Ordinal) == 0)
            {
                if (FilterFields.ContainsKey(pcIdentifier))
                {
                    FilterFields[pcIdentifier] = lcValue;
                }
                return;
            }
            if (_variables.ContainsKey(pcIdentifier))
            {
                ((CalrivexRtVariable)_variables[pcIdentifier]).VarValue = lcValue;
                return;
            }

            // A name that is not a variable and does not split into exactly two "$" parts, or that
            // names a closed or missing data source, is silently ignored.
            Array laValue = StringHelper.StrToArrayEx(pcIdentifier, "$");
            if (laValue.Length == 2)
            {
                string lcDataSourceId = laValue.GetValue(0).ToString();
                string lcFieldName = laValue.GetValue(1).ToString();
                CalrivexDataSource loDataSource = GetDataSource(lcDataSourceId);
                if (loDataSource != null && loDataSource.Data != null && loDataSource.Data.IsOpened)
                {
                    loDataSource.Data.SetField(lcFieldName, lcValue);
                }
            }
        }

        public string ParameterMapping => _parameterMapping;

        /// <summary>
        /// Keyed by normalized data source id. GetDataSource casts each entry to
        /// CalrivexDataSource.
        /// </summary>
        public Hashtable DataSources { get; } = new Hashtable();

        /// <summary>
        /// Holds the "@@" parameter values keyed by "@@" plus the normalized parameter id. Run
        /// fills it from the declared parameters.
        /// </summary>
        public Hashtable FilterFields { get; } = new Hashtable();

        /// <summary>
        /// Maps normalized variable ids to CalrivexRtVariable objects. Only CreateVariable adds
        /// entries.
        /// </summary>
        private readonly Hashtable _variables = new Hashtable();

        public string ProcessInstanceId => GetValue(PdStmtType.ProcInstanceId.VariableName);

        public string ProcessMessage
        {
            get => GetValue(PdStmtType.ProcMessage.VariableName);
            set => SetValue(PdStmtType.ProcMessage.VariableName, value, false);
        }

        /// <summary>
        /// The result variable is read as an integer: "1" counts as success and "0" as failure.
        /// </summary>
        public bool ProcessResult => StringHelper.ValI(GetValue(PdStmtType.ProcResult.VariableName)) != 0;
    }
}
