/*
 * Attribute holding a name and a method-name suffix, which defaults to empty; both stay settable
 * after construction.
 */
using System;

namespace EldaRo.Auditing
{
    public class AuditLogAttribute : Attribute
    {
        public string Name { get; set; }
        public string MethondNameSuffix { get; set; }
        public AuditLogAttribute(string name, string methondNameSuffix = "")
        {
            Name = name;
            MethondNameSuffix = methondNameSuffix;
        }
    }
}
