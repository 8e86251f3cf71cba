/*
 * Reads function definitions from an XML resource embedded in the executing assembly and turns
 * each child element into a CalrivexFunction through Xml2Fun. On the first InvokeFunction the
 * entry creates its implementation from FunctionClass with AssemblyHelper.CreateInstance and keeps
 * it in Function for later calls. The resource is read again on every LoadById, QueryAllFuns or
 * FunctionList access, so each call builds fresh entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EldaRo.Expr;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.AssemblyHelpers;
using EldaRo.ToolCommon.StringModel;
using System.Xml;

namespace EldaRo.ExprFunctions
{
    /// <summary>
    /// A catalogue entry read from the embedded XML. The implementing ICalrivexFunction is created
    /// from FunctionClass on first use.
    /// </summary>
    public class CalrivexFunction : ICalrivexId
    {
        public string Id { get; set; }
        public string FunctionId { get; set; }
        public string FunctionClass { get; set; }
        public string FunctionName { get; set; }
        public string FunctionDesc { get; set; }
        public string FunctionParam { get; set; }

        protected ICalrivexFunction Function;

        /// <summary>
        /// Reads the catalogue afresh and returns the first entry whose id matches, or null.
        /// </summary>
        public static CalrivexFunction LoadById(string functionId)
        {
            return (QueryFunById(LoadFunXmlNode(), functionId));
        }

        /// <summary>
        /// Only direct children are scanned and the first match wins, so a later duplicate id is
        /// never returned. UAndT is applied to the attribute only, so functionId must already be in
        /// that form.
        /// </summary>
        public static CalrivexFunction QueryFunById(XmlNode xmlNode, string functionId)
        {
            if (!xmlNode.HasChildNodes)
            {
                return null;
            }
            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                // ReSharper disable once ConstantConditionalAccessQualifier
                if (childXmlNode.Attributes?["id"] != null &&
                    childXmlNode.Attributes["id"].Value.UAndT() == functionId)
                {
                    return Xml2Fun(childXmlNode);
                }
            }
            return null;
        }

        /// <summary>
        /// The implementation is created lazily and kept; with this LoadFunction the call either
        /// gets an instance or throws, so a load failure surfaces here as an exception.
        /// </summary>
        public virtual string InvokeFunction(ExprObject poRoot)
        {
            var lcRtn = "";
            if (Function == null)
            {
                LoadFunction();
            }
            if (Function != null)
            {
                lcRtn = Function.Invoke(poRoot);
            }
            return lcRtn;
        }

        protected virtual void LoadFunction()
        {
            if (FunctionClass != "")
            {
                object loObj = AssemblyHelper.CreateInstance(FunctionClass);
                if (loObj != null)
                {
                    var loFunction = loObj as ICalrivexFunction;
                    if (loFunction != null)
                    {
                        Function = loFunction;
                    }
                }
            }
            // An empty class name, a null from CreateInstance and an object that is not an
            // ICalrivexFunction all end in this exception.
            if (Function == null)
            {
                throw new Exception("Unable to load '" + FunctionClass + "' for function " + FunctionName + ".");
            }
        }

        /// <summary>
        /// Each access re-reads the XML and returns a new list, so edits to the returned entries
        /// are not kept.
        /// </summary>
        public static List<CalrivexFunction> FunctionList => (QueryAllFuns());

        public static List<CalrivexFunction> QueryAllFuns()
        {
            var loFuns = LoadByXml(LoadFunXmlNode());
            foreach (var loFun in loFuns)
            {
                // Turns the parameter list into quoted, comma-joined names, accepting the
                // full-width comma: "a，b" becomes "'a','b'". Pieces are not trimmed, so "a, b"
                // becomes "'a',' b'".
                loFun.FunctionParam = loFun.FunctionParam.IsEmpty()
                    ? ""
                    : string.Join(",", (loFun.FunctionParam.Replace("，", ",").Split(',')).Select(a => "'" + a + "'"));
            }

            return (loFuns);
        }

        private static XmlNode LoadFunXmlNode()
        {
            const string lcFrom = "EldaRo.ExprFunctions.Functions.function.xml";
            var xmlDoc = new XmlDocument();
            using (Stream loStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(lcFrom))
            {
                if (loStream != null) xmlDoc.Load(loStream);
            }
            // LastChild skips a leading XML declaration to reach the root element; a missing
            // resource leaves the document empty and yields null.
            return !xmlDoc.HasChildNodes ? null : xmlDoc.LastChild;
        }

        public static List<CalrivexFunction> LoadByXml(XmlNode xmlNode)
        {
            // A root with no children yields null, not an empty list.
            if (!xmlNode.HasChildNodes)
            {
                return null;
            }
            var xmlFuns = new List<CalrivexFunction>();
            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                // Text and comment nodes have no attribute collection and are skipped; every
                // element becomes an entry, even one without an id.
                if (childXmlNode.Attributes == null)
                {
                    continue;
                }
                CalrivexFunction loFun = Xml2Fun(childXmlNode);
                xmlFuns.Add(loFun);
            }
            return (xmlFuns);
        }

        public static CalrivexFunction Xml2Fun(XmlNode xmlNode)
        {
            // A missing "id" attribute leaves FunctionId and Id null.
            var loFun = new CalrivexFunction { FunctionId = xmlNode.Attributes != null ? xmlNode.Attributes["id"]?.Value : "" };
            loFun.Id = loFun.FunctionId;
            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
                {
                    // Child names are trimmed and matched exactly; unknown names are ignored. The
                    // value is the element's first child node, so an empty element gives null.
                    switch (childXmlNode.Name.Trim())
                    {
                        case "Name":
                            loFun.FunctionName = childXmlNode.FirstChild?.Value;
                            break;
                        case "ClassName":
                            loFun.FunctionClass = childXmlNode.FirstChild?.Value;
                            break;
                        case "Description":
                            loFun.FunctionDesc = childXmlNode.FirstChild?.Value;
                            break;
                        case "Param":
                            loFun.FunctionParam = childXmlNode.FirstChild?.Value;
                            break;
                    }
                }
            }
            return (loFun);
        }

        public override string ToString()
        {
            return (FunctionName);
        }
    }
}
