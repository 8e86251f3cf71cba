namespace EldaRo.Processes.StatementTypes
{
    /// <summary>
    /// Declare variable in structure
    /// </summary>
    public struct CalrivexScriptDeclareVariable
    {
        /// <summary>
        /// Readonly fields mean a declaration cannot change after it is constructed.
        /// </summary>
        public readonly string VariableName;
        /// <summary>
        /// The type is kept as text, for example "Integer" or "Character 1000".
        /// </summary>
        public readonly string VariableType;

        /// <summary>
        /// Declare variable in structure
        /// </summary>
        public CalrivexScriptDeclareVariable(string pcVariableName, string pcVariableType)
        {
            VariableName = pcVariableName;
            VariableType = pcVariableType;
        }

        /// <summary>
        /// ToString implement.
        /// </summary>
        public override string ToString()
        {
            // Joins name and type with three spaces, for example "@ProcResult   Integer".
            return VariableName + "   " + VariableType;
        }
    }

    /// <summary>
    /// Set variable in structure
    /// </summary>
    public struct CalrivexScriptAssignVariable
    {
        /// <summary>
        /// variable ExpressName
        /// </summary>
        public string VariableName;

        /// <summary>
        /// variable Value
        /// </summary>
        public string VariableExpr;

        /// <summary>
        /// Declare variable in structure
        /// </summary>
        /// <param name="pcVariableName"></param>
        /// <param name="pcVariableExpr"></param>
        public CalrivexScriptAssignVariable(string pcVariableName, string pcVariableExpr)
        {
            // These fields are writable. Because this is a struct, changing a copy taken from a
            // collection does not change the stored value.
            VariableName = pcVariableName;
            // The expression is stored as text and is not evaluated here.
            VariableExpr = pcVariableExpr;
        }
    }

    /// <summary>
    /// Definition of procedure statement type key.
    /// </summary>
    public class PdStmtType
    {
        /// <summary>
        /// "PdCreateVariables"
        /// </summary>
        public const string CreateVariables = "PdCreateVariables";

        /// <summary>
        /// "PdSetVariables"
        /// </summary>
        public const string SetVariables = "PdSetVariables";

        /// <summary>
        /// "PdConditionalBranching"
        /// </summary>
        public const string ConditionalBranching = "PdConditionalBranching";

        /// <summary>
        /// "PdRunApplication"
        /// </summary>
        public const string RunApplication = "PdRunApplication";

        /// <summary>
        /// $
        /// </summary>
        public const string Separator = "$";

        #region calrivexERP "用"
        /// <summary>
        /// "pdCreateDatasource"
        /// </summary>
        public const string CREATE_DATASOURCE = "pdCreateDatasource";

        /// <summary>
        /// "pdDatasourceOperation"
        /// </summary>
        public const string DATASOURCE_OPERATION = "pdDatasourceOperation";

        /// <summary>
        /// "pdExcelOperation"
        /// </summary>
        public const string EXCEL_OPERATION = "pdExcelOperation";

        /// <summary>
        /// "pdImportMapping"
        /// </summary>
        public const string IMPORT_MAPPING = "pdImportMapping";

        /// <summary>
        /// "pdLoopQuery"
        /// </summary>
        public const string LOOP_QUERY = "pdLoopQuery";

        /// <summary>
        /// "pdOutboundMapping"
        /// </summary>
        public const string OUTBOUND_MAPPING = "pdOutboundMapping";

        /// <summary>
        /// "pdPrintLabel"
        /// </summary>
        public const string PDPRINTLABEL = "pdPrintLabel";

        /// <summary>
        /// "pdPrintReport"
        /// </summary>
        public const string PRINT_REPORT = "pdPrintReport";

        /// <summary>
        /// "pdRecordCount"
        /// </summary>
        public const string RECORD_COUNT = "pdRecordCount";

        /// <summary>
        /// "pdRunUpdateMethod"
        /// </summary>
        public const string RUN_UPDATEMETHOD = "pdRunUpdateMethod";

        /// <summary>
        /// "pdSaveTables"
        /// </summary>
        public const string SAVE_TABLES = "pdSaveTables";

        /// <summary>
        /// "pdSendMail"
        /// </summary>
        public const string SEND_MAIL = "pdSendMail";

        /// <summary>
        /// "pdRunServerFunction"
        /// </summary>
        public const string SERVER_FUNCTION = "pdRunServerFunction";

        /// <summary>
        /// "pdTransaction"
        /// </summary>
        public const string TRANSACTION = "pdTransaction";
        #endregion

        #region Script

        /// <summary> Process ProcInstanceId </summary>
        public static CalrivexScriptDeclareVariable ProcInstanceId = new CalrivexScriptDeclareVariable("@ProcInstanceId", "Integer");
        /// <summary> Process ProcMessage </summary>
        public static CalrivexScriptDeclareVariable ProcMessage = new CalrivexScriptDeclareVariable("@ProcMessage", "Character 1000");

        /// <summary> Process ProcResult (Integer) </summary>
        public static CalrivexScriptDeclareVariable ProcResult = new CalrivexScriptDeclareVariable("@ProcResult", "Integer");


        #endregion
    }
}
