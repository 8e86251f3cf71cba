/*
 * Extension methods that parse an XML string or an XML file into a DataSet, with DataTable forms
 * that pick one table by index. Null or empty input gives null without logging, and a parse
 * failure is logged and also gives null. The DataTable forms index straight into the result, so a
 * null DataSet throws NullReferenceException and a bad index throws IndexOutOfRangeException.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using EldaRo.ToolCommon.LogHelpers;

namespace EldaRo.ToolCommon.FileHelpers
{
    public static class XmlToData
    {
        public static DataSet CXmlToDataSet(this string xmlStr)
        {
            if (!String.IsNullOrEmpty(xmlStr))
            {
                StringReader stringReader = null;
                XmlTextReader xmlReader = null;
                try
                {
                    DataSet dataSet = new DataSet();
                    stringReader = new StringReader(xmlStr);
                    xmlReader = new XmlTextReader(stringReader);
                    // A null resolver keeps external DTDs and entities from being fetched.
                    xmlReader.XmlResolver = null;
                    dataSet.ReadXml(xmlReader);
                    return dataSet;
                }
                catch (Exception e)
                {
                    LogHelper.LogError(typeof(XmlToData), e);
                }
                finally
                {
                    // stringReader is always created before xmlReader, so a non-null xmlReader
                    // means both need closing.
                    if (xmlReader != null)
                    {
                        xmlReader.Close();
                        stringReader.Close();
                        stringReader.Dispose();
                    }
                }
            }
            return null;
        }
        public static DataTable CXmlToDataTable(this string xmlStr, int tableIndex)
        {
            // No null check: a failed parse surfaces here as NullReferenceException.
            return CXmlToDataSet(xmlStr).Tables[tableIndex];
        }
        public static DataTable CXmlToDataTable(this string xmlStr)
        {
            return CXmlToDataSet(xmlStr).Tables[0];
        }
        /// <summary>
        /// A rooted xmlFilePath is read as it is; any other is a virtual path. MapPath runs outside
        /// the try, so a missing HttpContext or a bad virtual path throws to the caller instead of
        /// returning null.
        /// </summary>
        public static DataSet CXmlFileToDataSet(this string xmlFilePath)
        {
            if (!String.IsNullOrEmpty(xmlFilePath))
            {
                string filePath = Path.IsPathRooted(xmlFilePath) ? xmlFilePath : HttpContext.Current.Server.MapPath(xmlFilePath);
                StringReader stringReader = null;
                XmlTextReader xmlReader = null;
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // The file is loaded without resolving external resources, then its InnerXml
                    // is parsed a second time into the DataSet.
                    xmldoc.XmlResolver = null;
                    xmldoc.Load(filePath);
                    DataSet dataSet = new DataSet();
                    stringReader = new StringReader(xmldoc.InnerXml);
                    xmlReader = new XmlTextReader(stringReader);
                    xmlReader.XmlResolver = null;
                    dataSet.ReadXml(xmlReader);
                    return dataSet;
                }
                catch (Exception e)
                {
                    LogHelper.LogError(typeof(XmlToData), e);
                }
                finally
                {
                    if (xmlReader != null)
                    {
                        xmlReader.Close();
                        stringReader.Close();
                        stringReader.Dispose();
                    }
                }
            }
            return null;
        }
        public static DataTable CXmlFileToDataTable(this string xmlFilePath, int tableIndex)
        {
            // Like the string forms, these throw on a null DataSet or a missing table index.
            return CXmlFileToDataSet(xmlFilePath).Tables[tableIndex];
        }
        public static DataTable CXmlFileToDataTable(this string xmlFilePath)
        {
            return CXmlFileToDataSet(xmlFilePath).Tables[0];
        }
    }
}
