using System.Data;
using System.IO;
using System.Web;

namespace EldaRo.ToolCommon.FileHelpers
{
    public static class DataToXml
    {
        /// <summary>
        /// Writes the table with its schema, so XmlToData.CXmlFileToDataTable reads back the same
        /// columns, types and rows. A rooted path is written as it is; any other is a virtual path
        /// mapped with MapPath. The folder is created when missing.
        /// </summary>
        public static void CDataToXmlFile(this DataTable dt, string xmlFilePath)
        {
            string filePath = Path.IsPathRooted(xmlFilePath) ? xmlFilePath : HttpContext.Current.Server.MapPath(xmlFilePath);
            string folderPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // WriteXml needs a table name, so an unnamed table is written as a named copy.
            DataTable table = dt;
            if (string.IsNullOrEmpty(table.TableName))
            {
                table = dt.Copy();
                table.TableName = "Table";
            }
            table.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }
    }
}
