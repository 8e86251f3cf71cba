/*
 * Models an XML tag as a name plus attributes; XmlBaseTag adds inner text and starts with an empty
 * attribute dictionary.
 */
using System.Collections.Generic;

namespace EldaRo.ToolCommon.FileHelpers
{
    public abstract class XmlTag
    {
        public string Name { get; set; }

        public Dictionary<string, string> Attrs { get; set; }
    }

    public class XmlBaseTag : XmlTag
    {
        public string InnerText { get; set; }

        public XmlBaseTag(string name)
        {
            Name = name;
            Attrs = new Dictionary<string, string>();
        }
    }
}
