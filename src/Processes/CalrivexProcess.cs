/*
 * Finds one process definition in an XML document embedded in the assembly and copies its fields
 * into a CalrivexProcess. LoadById reads the resource into an XmlDocument and hands its last
 * top-level node to LoadByXmlNode. LoadByXmlNode scans that node's children for the one whose id
 * attribute matches. Both methods return null when nothing is found, so callers such as
 * ProcessMethods.RunProcess must check for null before use.
 */
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;
using System.Reflection;
using System.Xml;

namespace EldaRo.Processes
{
    public class CalrivexProcess : ICalrivexId
    {
        /// <summary>
        /// 依代號取得程序
        /// </summary>
        /// <param name="piProcessId"></param>
        /// <returns></returns>
        public static CalrivexProcess LoadById(string piProcessId)
        {
            const string lcResource = "EldaRo.Processes.ProcessInfos.Process.xml";
            XmlDocument loXmlDoc = new XmlDocument();
            // If the resource is absent the stream is null and the document stays empty, which the
            // HasChildNodes check below turns into a null result.
            using (var loReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(lcResource))
            {
                if (loReader != null)
                    loXmlDoc.Load(loReader);
            }
            if (!loXmlDoc.HasChildNodes)
                return null;
            // The root element follows any XML declaration at the top level, so the last top-level
            // node is the one searched.
            return LoadByXmlNode(loXmlDoc.LastChild, piProcessId);
        }

        public static CalrivexProcess LoadByXmlNode(XmlNode xmlNode, string piProcessId)
        {
            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode loNode in xmlNode.ChildNodes)
                {
                    // Both sides go through StringHelper.UAndT before comparing; the first
                    // matching child wins and later children with the same id are never read.
                    if (loNode.Attributes?["id"] != null && StringHelper.UAndT(loNode.Attributes["id"].Value) == StringHelper.UAndT(piProcessId))
                    {
                        // Id keeps the caller's string while ProcessId keeps the attribute as
                        // written, so the two can differ in whatever UAndT evens out.
                        CalrivexProcess ioProcess = new CalrivexProcess() { Id = piProcessId, ProcessId = loNode.Attributes["id"].Value };

                        if (loNode.HasChildNodes)
                            foreach (XmlNode loItemNode in loNode.ChildNodes)
                            {
                                // Element names are trimmed and then matched exactly; unknown
                                // names are skipped, and a repeated element overwrites the earlier
                                // value.
                                switch (loItemNode.Name.Trim())
                                {
                                    case "Name":
                                        // FirstChild?.Value yields the element's text, or null
                                        // when the element is empty.
                                        ioProcess.ProcessName = loItemNode.FirstChild?.Value;
                                        break;
                                    case "Parameters":
                                        ioProcess.ProcessParameters = loItemNode.FirstChild?.Value;
                                        break;
                                    case "Description":
                                        ioProcess.Description = loItemNode.FirstChild?.Value;
                                        break;
                                    case "ProcessType":
                                        ioProcess.ProcessType = loItemNode.FirstChild?.Value;
                                        break;
                                    case "Script":
                                        ioProcess.ProcessScript = loItemNode.FirstChild?.Value;
                                        break;
                                    case "Class":
                                        ioProcess.ProcessClass = loItemNode.FirstChild?.Value;
                                        break;
                                    case "Lib":
                                        ioProcess.ProcessLib = loItemNode.FirstChild?.Value;
                                        break;
                                    case "IsStatic":
                                        // An empty IsStatic element leaves the flag false instead
                                        // of passing null to ValB.
                                        ioProcess.IsStatic = loItemNode.FirstChild != null && StringHelper.ValB(loItemNode.FirstChild.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }


                        return ioProcess;
                    }
                }
            }

            return null;
        }

        public string Id { get; set; }
        public string ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string ProcessParameters { get; set; }
        public string Description { get; set; }
        public string ProcessType { get; set; }
        public string ProcessScript { get; set; }
        public string ProcessClass { get; set; }
        public string ProcessLib { get; set; }
        public bool IsStatic { get; set; }
    }
}
