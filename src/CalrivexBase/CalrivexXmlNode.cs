/*
 * Builds and writes a simple in-memory XML tree in which each node has a name, a text value, a
 * depth and an ordered list of children. ParseGenericXml reads elements in document order and
 * remembers the most recent element at each depth. Each new element is attached to the last one
 * seen one level up. Values are kept in the code form from StringHelper.FormatXml2Code, and
 * ToXmlString converts them back for output. Equality compares hash codes, which come from an Id
 * drawn at random in the constructor rather than from name or content.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Xml;
using EldaRo.ToolCommon.LogHelpers;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexBase
{
    public class CalrivexXmlNode
    {
        private string _value;

        public CalrivexXmlNode(string pcName, string pcValue = "", int depth = -1)
        {
            Name = pcName;
            Depth = depth;
            _value = StringHelper.FormatXml2Code(pcValue);
            // The random string loses its first character before StringHelper.ValI turns it into
            // the Id used for hashing and equality.
            Id = StringHelper.ValI(StringHelper.GetRandom().Substring(1));
        }

        private int Id { get; }

        /// <summary>
        /// The list is untyped, and the lookups and ToXmlString cast each entry to CalrivexXmlNode,
        /// so adding any other type throws there.
        /// </summary>
        public ArrayList Nodes { get; } = new ArrayList();

        public void AddChild(CalrivexXmlNode poNode)
        {
            Nodes.Add(poNode);
        }

        public override bool Equals(object obj)
        {
            return obj != null && GetHashCode() == obj.GetHashCode();
        }

        public CalrivexXmlNode GetChildNode(string pcNodeName)
        {
            var lcMessage = "";
            return GetChildNode(pcNodeName, ref lcMessage, false);
        }

        /// <summary>
        /// Returns the first child whose name matches after UAndT on both sides, or null. For a
        /// missing mandatory child the name is appended to pcMessage on a new line, so one message
        /// can collect every missing name across several calls.
        /// </summary>
        public CalrivexXmlNode GetChildNode(string pcNodeName, ref string pcMessage, bool plMandatory)
        {
            CalrivexXmlNode loResult = null;
            foreach (CalrivexXmlNode loNode in Nodes)
            {
                if (StringHelper.UAndT(loNode.Name) == StringHelper.UAndT(pcNodeName))
                {
                    loResult = loNode;
                    break;
                }
            }
            if (loResult == null & plMandatory)
                pcMessage = pcMessage + (pcMessage == "" ? "" : "\r\n") + pcNodeName;
            return loResult;
        }

        /// <summary>
        /// A missing child gives "". Value is already in code form, so with isFormat true
        /// FormatXml2Code runs a second time on the trimmed text.
        /// </summary>
        public string GetChildValue(string pcNodeName, bool isFormat = true)
        {
            var lcResult = "";
            var loNode = GetChildNode(pcNodeName);
            if (loNode != null) lcResult = loNode.Value.Trim();
            lcResult = isFormat ? StringHelper.FormatXml2Code(lcResult) : lcResult;
            return lcResult;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            var lcStr = Name;
            if (Value != "") lcStr = lcStr + "=" + Value;
            return lcStr;
        }

        public string ToXmlString(bool isFormat = true)
        {
            // A leaf is written as <Name>Value</Name>, its Value escaped as XML, or in the ";lt;"
            // code form when isFormat is false. A node with children writes each child on its own
            // line and ignores its own Value.
            if (Nodes.Count == 0)
                return string.Format("<{0}>{1}</{0}>", Name,
                    isFormat ? SecurityElement.Escape(Value) : StringHelper.FormatCode2Xml(Value));
            // Example: a node A with leaf children B="1" and C="2" gives
            // "<A>\r\n<B>1</B>\r\n<C>2</C>\r\n</A>".
            var lcFormat = "<{0}>\r\n{1}\r\n</{0}>";
            var lcResult = "";
            foreach (CalrivexXmlNode loNode in Nodes)
                lcResult = lcResult + (lcResult == "" ? "" : "\r\n") + loNode.ToXmlString(isFormat);
            return string.Format(lcFormat, Name, lcResult);
        }

        public int Depth { get; set; }

        public string Name { get; set; }

        public static CalrivexXmlNode ParseGenericXml(string pcGenericXml)
        {
            if (StringHelper.IsEmpty(pcGenericXml)) return null;
            CalrivexXmlNode loResult = null;
            var reader = new XmlTextReader(new StringReader(pcGenericXml));
            // With no resolver, external DTDs and entities referenced by the input are not
            // fetched.
            reader.XmlResolver = null;
            // Maps each depth to the last element opened at that depth and serves as the parser's
            // stack of open ancestors.
            var htStackNodes = new Hashtable();
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        var lcName = reader.Name;
                        var loNode = new CalrivexXmlNode(lcName, "");
                        loNode.Depth = reader.Depth;
                        // The Hashtable indexer returns null for a missing key, so the first
                        // element at a depth is added and later ones replace it.
                        if (htStackNodes[reader.Depth] == null)
                            htStackNodes.Add(reader.Depth, loNode);
                        else
                            htStackNodes[reader.Depth] = loNode;
                        // A second element at depth 0 makes the reader throw, which ends in the
                        // catch and a null result.
                        if (reader.Depth > 0)
                            ((CalrivexXmlNode) htStackNodes[reader.Depth - 1]).AddChild(loNode);
                        else
                            loResult = loNode;
                    }
                    // A text node sits one level below its element, so depth - 1 finds the owner.
                    // Its value goes through the Value setter. Later text in the same element
                    // overwrites earlier text, and CDATA and whitespace nodes are ignored.
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        ((CalrivexXmlNode) htStackNodes[reader.Depth - 1]).Value = StringHelper.FormatXml2Code(reader.Value);
                    }
                }
            }
            catch (Exception e)
            {
                // On any parse error the exception and the whole input are logged, and null is
                // returned instead of a partial tree.
                LogHelper.LogError(typeof(CalrivexXmlNode), e);
                LogHelper.LogError(typeof(CalrivexXmlNode), " -------xml:" + pcGenericXml);
                loResult = null;
            }
            return loResult;
        }

        public string Value
        {
            get => _value;
            set => _value = StringHelper.FormatXml2Code(value);
        }
    }
}
