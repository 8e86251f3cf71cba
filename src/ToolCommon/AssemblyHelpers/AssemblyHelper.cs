/*
 * Finds types and creates objects by name through reflection. It searches the assemblies already
 * loaded in the current AppDomain first and loads a DLL from the application's base directory only
 * as a fallback. GetLoadedAssembly is the lookup shared by GetType and CreateInstance, and
 * LoadAssembly is the disk fallback that GetSubClassesOf also uses. The one-argument
 * CreateInstance parses a combined library-and-type string and hands off to the two-argument form.
 * Most failures end in a null result rather than an exception.
 */
using System;
using System.Collections;
using System.Reflection;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ToolCommon.AssemblyHelpers
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Returns null when no loaded assembly holds typeName.
        /// </summary>
        public static Type GetType(String typeName)
        {
            Type type = null;
            //获得已经加载的程集
            Assembly myAssembly = GetLoadedAssembly(typeName);

            //获得类型
            if (myAssembly != null)
            {
                // The ignore-case flag has little effect here, because GetLoadedAssembly has
                // already matched the name case-sensitively.
                type = myAssembly.GetType(typeName, false, true);
            }
            return type;
        }

        public static Assembly GetLoadedAssembly(string typeName)
        {
            Assembly myAssembly = null;

            // Only the assemblies loaded when the call is made are searched.
            Assembly[] arrAssembly = System.AppDomain.CurrentDomain.GetAssemblies();

            for (int i = 0; i < arrAssembly.Length; i++)
            {
                // Assembly.GetType(string) is case-sensitive and returns null when the type is
                // absent, and the first assembly that matches is the one used.
                if (arrAssembly[i].GetType(typeName) != null)
                {
                    myAssembly = arrAssembly[i];
                    break;
                }
            }
            return myAssembly;
        }

        /// <summary>
        /// 创建指定程序集中指定类型的实例
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="lib"></param>
        /// <returns></returns>
        public static object CreateInstance(string typeName, string lib)
        {
            object obj = null;
            // An empty name returns null without loading anything, but a null name gets past this
            // check.
            if (typeName != "")
            {
                try
                {
                    lib = StringHelper.UAndT(lib).Ew(".DLL");
                    // A type that is already loaded wins, and lib is then ignored; the DLL is read
                    // from disk only when no loaded assembly has the type.
                    Assembly myAssembly = GetLoadedAssembly(typeName) ?? LoadAssembly(lib);
                    if (myAssembly != null)
                    {
                        // Uses the public parameterless constructor and gives null if the assembly
                        // does not have the type.
                        obj = myAssembly.CreateInstance(typeName);
                    }
                }
                catch (Exception e)
                {
                    // A wrapped error, such as the TargetInvocationException raised when a
                    // constructor throws, is rethrown as its inner exception; an exception with no
                    // inner one is swallowed, and null is returned.
                    if (e.InnerException != null)
                    {
                        throw e.InnerException;
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// 创建由表示程序集限定名称的指定类型的实例（assembly1@RelationFilter）
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public static object CreateInstance(string typeName)
        {
            object obj = null;
            // For the documented form assembly1@RelationFilter, element 0 is the library, so lib
            // becomes "assembly1.DLL", and element 1, "RelationFilter", is the type name.
            var arr = typeName.StrToArray("@");
            // With fewer than two parts, null is returned and nothing is loaded.
            if (arr.Length >= 2)
            {
                string lib = arr.GetValue(0) + ".DLL";
                // Concatenating with "" turns the object from GetValue into a string.
                obj = CreateInstance(arr.GetValue(1) + "", lib);
            }
            return obj;
        }

        public static bool IsInterfaceOf(object obj, string @interface)
        {
            // Matches the interface by name and ignores case; a null obj throws
            // NullReferenceException.
            return obj.GetType().GetInterface(@interface, true) != null;
        }

        public static Assembly LoadAssembly(string lib)
        {
            Assembly myAssembly = null;
            string aPath = GetFullPathFileName(lib);
            if (aPath != "")
            {
                try
                {
                    // A failed load is written to the console, and null is returned instead of
                    // throwing.
                    myAssembly = Assembly.LoadFrom(aPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return myAssembly;
        }

        public static ArrayList GetSubClassesOf(Type poBaseType, string libs)
        {
            // Each comma-separated name is loaded from the base directory, and names that fail to
            // load are skipped.
            var libArr = libs.StrToArray(",");
            ArrayList subClasses = new ArrayList();
            foreach (string lib in libArr)
            {
                Assembly poAssembly = AssemblyHelper.LoadAssembly(lib);
                if (poAssembly != null)
                {
                    // GetTypes can throw ReflectionTypeLoadException, and nothing here catches it.
                    foreach (Type type in poAssembly.GetTypes())
                    {
                        bool isType = true;
                        // A null base type lets every type of each assembly through.
                        if (poBaseType != null)
                        {
                            if (poBaseType.IsInterface)
                            {
                                // Interfaces are matched case-insensitively by their full name.
                                // Classes go through IsSubclassOf instead, which leaves out the
                                // base type itself.
                                if (type.GetInterface(poBaseType.ToString(), true) == null)
                                {
                                    isType = false;
                                }
                            }
                            else if (!type.IsSubclassOf(poBaseType))
                            {
                                isType = false;
                            }
                        }
                        if (isType)
                        {
                            // Full names are collected without removing duplicates, so a library
                            // listed twice gives each name twice.
                            subClasses.Add(type.FullName);
                        }
                    }
                }
            }
            return subClasses;
        }

        #region private

        private static string GetFullPathFileName(string libs)
        {
            // Joins the base directory and the library name with a backslash.
            return AppDomain.CurrentDomain.BaseDirectory + "\\" + libs;
        }
        #endregion
    }
}
