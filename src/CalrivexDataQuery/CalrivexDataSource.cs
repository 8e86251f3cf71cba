/*
 * Describes a data source by type and id, and converts it to and from the "TYPE,id" content string
 * and a DataSource XML node with Id, Content, Name and Open children. The XML reader parses
 * Content through the string overload, and GetXmlNode writes the same children back. GetData opens
 * a CalrivexQuery for the id and keeps it in Data, which SaveData then writes out, so GetData must
 * run first.
 */
using System;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexDataQuery
{
    public class CalrivexDataSource
    {
        #region property
        /// <summary>
        /// Leaves DSId and DSName null; both are get-only, so only the four-argument constructor
        /// sets them.
        /// </summary>
        public CalrivexDataSource(CalrivexDsSourceType poDataSourceType, string pcDataSourceId)
        {
            DataSourceType = poDataSourceType;
            DataSourceId = pcDataSourceId;
        }

        public CalrivexDataSource(string pcId, string pcName, string pcDataSourceId, CalrivexDsSourceType peType)
            : this(peType, pcDataSourceId)
        {
            AutoOpen = false;
            DSId = pcId;
            DSName = pcName;
        }

        public static CalrivexDataSource ConvertFrom(CalrivexXmlNode poNode)
        {
            string lcId = poNode.GetChildValue("Id");
            string lcContent = poNode.GetChildValue("Content");
            string lcName = poNode.GetChildValue("Name");
            bool lbAutoOpen = poNode.GetChildValue("Open").StrToBool();
            CalrivexDataSource temp = ConvertFrom(lcContent);
            // A Content that does not parse makes the whole node yield null.
            if (temp != null)
                return new CalrivexDataSource(lcId, lcName, temp.DataSourceId, temp.DataSourceType) { AutoOpen = lbAutoOpen };
            return null;
        }


        public static CalrivexDataSource ConvertFrom(string pcId, string pcName, string pcContent)
        {
            CalrivexDataSource temp = ConvertFrom(pcContent);
            if (temp != null)
                return new CalrivexDataSource(pcId, pcName, temp.DataSourceId, temp.DataSourceType);
            return null;
        }

        /// <summary>
        /// 根据Xml值来构造ds对象，type和ds可以进行转换，Xml存储时使用字符串形式保存
        /// </summary>
        /// <param name="pcString"></param>
        /// <returns></returns>
        public static CalrivexDataSource ConvertFrom(string pcString)
        {
            // Content must split into exactly two parts, otherwise null is returned. For
            // "QUERY,Orders" the type becomes Query and the id "Orders". Any first part other than
            // QUERY or VIEW, after UAndT, falls back to Table.
            Array loArray = pcString.StrToArray(",");
            if (loArray.Length != 2)
                return null;
            string lcType = loArray.GetValue(0).ToString().UAndT();
            CalrivexDsSourceType loType = CalrivexDsSourceType.Table;
            switch (lcType)
            {
                case "QUERY":
                    loType = CalrivexDsSourceType.Query;
                    break;
                case "VIEW":
                    loType = CalrivexDsSourceType.View;
                    break;
            }
            return new CalrivexDataSource(loType, loArray.GetValue(1).ToString());
        }

        public string DataSourceToString()
        {
            // Upper-casing the enum name gives the QUERY and VIEW labels that ConvertFrom expects;
            // TABLE is read back through its default branch.
            return DataSourceType.ToString().ToUpper() + "," + DataSourceId;
        }

        /// <summary>
        /// The child names must stay the same as those read in ConvertFrom(CalrivexXmlNode).
        /// </summary>
        public CalrivexXmlNode GetXmlNode()
        {
            CalrivexXmlNode loNode = new CalrivexXmlNode("DataSource");
            loNode.AddChild(new CalrivexXmlNode("Id", DSId));
            loNode.AddChild(new CalrivexXmlNode("Content", DataSourceToString()));
            loNode.AddChild(new CalrivexXmlNode("Name", DSName));
            // bool.ToString writes "True" or "False".
            loNode.AddChild(new CalrivexXmlNode("Open", AutoOpen.ToString()));
            return loNode;
        }

        public override string ToString()
        {
            // Null for sources built with the two-argument constructor.
            return DSName;
        }

        public bool AutoOpen { get; set; }
        public string DSId { get; }
        public string DSName { get; }
        public CalrivexQuery GetData()
        {
            return Data = GetData(DataSourceId);
        }

        public CalrivexQuery GetData(string sourceId)
        {
            // Opens a query without storing it in Data, so SaveData does not see it.
            return new CalrivexQuery(sourceId);
        }

        /// <summary>
        /// Throws NullReferenceException when Data is still null.
        /// </summary>
        public void SaveData()
        {
            // Saves the query that GetData() opened last.
            Data.SaveToXml();
        }

        /// <summary>
        /// 数据源的数据体
        /// </summary>
        public CalrivexQuery Data { get; set; }

        /// <summary>
        /// 数据资源Id
        /// </summary>
        public string DataSourceId { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public CalrivexDsSourceType DataSourceType { get; set; }

        /// <summary>
        /// 表示没有定义
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Compares the id to "" only, so a null id does not count as empty.
                return DataSourceType == CalrivexDsSourceType.Empty || DataSourceId == "";
            }
        }
        #endregion

    }
}
