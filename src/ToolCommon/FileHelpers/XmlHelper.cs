/*
 * Converts between DataTable or DataSet and XML text using their own WriteXml and ReadXml. Each
 * method logs any failure and returns a fallback value, an empty string or null, instead of
 * throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using EldaRo.ToolCommon.LogHelpers;

namespace EldaRo.ToolCommon.FileHelpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// A DataTable with no TableName makes WriteXml throw, which ends in String.Empty.
        /// </summary>
        public static string ConvertDataTableToXML(this DataTable xmlDS)
        {
            XmlTextWriter xmltext = null;
            try
            {
                MemoryStream stream = new MemoryStream();

                // No byte order mark, so the text starts with the XML itself.
                xmltext = new XmlTextWriter(stream, new UTF8Encoding(false));
                xmlDS.WriteXml(xmltext);
                int count = (int)stream.Length;
                byte[] arr = new byte[count];
                stream.Seek(0, SeekOrigin.Begin);
                // The whole stream is read back from the start after WriteXml has filled it.
                stream.Read(arr, 0, count);

                //返回Unicode编码的文本
                return new UTF8Encoding().GetString(arr).Trim();
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(XmlHelper), e);
                return String.Empty;
            }
            finally
            {
                xmltext?.Close();
            }
        }

        /// <summary>
        /// XML 转换为 DataSet
        /// </summary>
        public static DataSet ConvertXMLToDataSet(this string xmlData)
        {
            XmlTextReader reader = null;
            try
            {
                DataSet xmlDS = new DataSet();
                reader = new XmlTextReader(new StringReader(xmlData));
                // With a null resolver, no external DTDs or entities are fetched while the text is
                // read.
                reader.XmlResolver = null;
                xmlDS.ReadXml(reader);
                return xmlDS;
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(XmlHelper), e);
                // Callers must check for null, since parse errors are logged and not rethrown.
                return null;
            }
            finally
            {
                reader?.Close();
            }
        }
    }
}
