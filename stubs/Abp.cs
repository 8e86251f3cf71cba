// Stand-in for ASP.NET Boilerplate (Abp, .NET Framework), which NuGet does not serve here.
// Only the members this project calls; written from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Abp.Collections.Extensions
{
    // The project names this namespace in a using line only.
    internal static class NamespaceMarker
    {
    }
}

namespace Abp.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string[] Split(this string str, string separator)
        {
            return str.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Null stays null; text longer than maxLength is cut so that it ends in "..." and is
        /// maxLength long.
        /// </summary>
        public static string TruncateWithPostfix(this string str, int maxLength)
        {
            const string postfix = "...";
            if (str == null || str.Length <= maxLength)
            {
                return str;
            }
            if (maxLength <= postfix.Length)
            {
                return postfix.Substring(0, maxLength);
            }
            return str.Substring(0, maxLength - postfix.Length) + postfix;
        }
    }

    public static class ObjectExtensions
    {
        public static T As<T>(this object obj) where T : class
        {
            return (T)obj;
        }
    }
}

namespace Abp.Collections
{
    /// <summary>
    /// A list of types, all meant to be assignable to TBaseType.
    /// </summary>
    public interface ITypeList<in TBaseType> : IList<Type>
    {
    }

    public class TypeList : List<Type>, ITypeList<object>
    {
    }
}

namespace Abp.Dependency
{
    /// <summary>Marks a class to be registered as a singleton.</summary>
    public interface ISingletonDependency
    {
    }

    /// <summary>Marks a class to be registered as transient.</summary>
    public interface ITransientDependency
    {
    }
}

namespace Abp.Threading
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the task on the thread pool and blocks until it ends, so that no captured
        /// synchronization context can deadlock the wait.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
