/*
 * Class attribute carrying an optional name and a flag for using the full type name, both read by
 * GetIocNamed.
 */
using System;

namespace EldaRo.IocNamed
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IocNamedAttribute : Attribute
    {
        public IocNamedAttribute()
        {
        }

        /// <summary>
        /// [IocNamed] with no arguments binds to the parameterless constructor and leaves Name
        /// null.
        /// </summary>
        public IocNamedAttribute(string name = "", bool useFullName = false)
        {
            Name = name;
            UseFullName = useFullName;
        }

        public string Name { get; set; }

        public bool UseFullName { get; set; }

        public bool NameIsNotNull()
        {
            return !string.IsNullOrEmpty(Name);
        }
    }
}
