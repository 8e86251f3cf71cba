/*
 * Returns the attribute's non-empty Name, otherwise the FullName when UseFullName is set,
 * otherwise the short Name, which is also used when there is no attribute.
 */
using System;
using System.Reflection;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.IocNamed
{
    public static class TypeExtention
    {
        public static string GetIocNamed(this Type type)
        {
            var attribute = type.GetCustomAttribute<IocNamedAttribute>();
            if (attribute == null) return type.Name;
            if (attribute.NameIsNotNull()) return attribute.Name;
            if (attribute.UseFullName) return type.FullName;
            return type.Name;
        }
    }
}
