/*
 * String constants, each holding the same text as its member name, for example DataType =
 * "DataType".
 */
namespace EldaRo.CalrivexDataQuery
{
    public class cn
    {
        public cn()
        {
        }

        /// <summary>
        /// These are static fields rather than constants, so an assignment at runtime changes the
        /// value for every reader.
        /// </summary>
        public static string CharacterType = "CharacterType";
        public static string ChildFields = "ChildFields";
        public static string ChildTable = "ChildTable";
        public static string ClassType = "ClassType";
        public static string ColumnDesc = "ColumnDesc";
        public static string ColumnId = "ColumnId";
        public static string ColumnName = "ColumnName";
        public static string ColumnNumber = "ColumnNumber";
        public static string ColumnOrder = "ColumnOrder";
        public static string ColumnPropName = "ColumnPropName";
        public static string ColumnSecurityType = "ColumnSecurityType";
        public static string ColumnZoom = "ColumnZoom";
        public static string DataSource = "DataSource";
        public static string DataType = "DataType";
        public static string DataViewContent = "DataViewContent";
        public static string DataViewDesc = "DataViewDesc";
        public static string DataViewId = "DataViewId";
        public static string DataViewName = "DataViewName";
    }
}
