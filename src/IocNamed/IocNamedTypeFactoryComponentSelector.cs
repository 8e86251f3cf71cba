/*
 * Makes a Castle typed factory choose a component by name. A call to a method named Create whose
 * first argument is a non-empty string resolves the component with that name. Any other call uses
 * the default naming rule.
 */
using System.Reflection;
using Castle.Facilities.TypedFactory;

namespace EldaRo.IocNamed
{
    public class IocNamedTypeFactoryComponentSelector : DefaultTypedFactoryComponentSelector
    {
        protected override string GetComponentName(MethodInfo method, object[] arguments)
        {
            string name = null;

            if (method.Name == "Create" && arguments != null && arguments.Length > 0 &&
                arguments[0] is string)
                name = (string)arguments[0];

            // A null or empty string also falls through to the default.
            if (string.IsNullOrEmpty(name)) name = base.GetComponentName(method, arguments);
            return name;
        }
    }
}
