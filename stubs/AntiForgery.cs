// Stand-in for ASP.NET Boilerplate's anti-forgery types (Abp.Web.Security.AntiForgery), which
// NuGet does not serve here. Only the members this project calls.
namespace Abp.Web.Security.AntiForgery
{
    public interface IAbpAntiForgeryConfiguration
    {
        string TokenCookieName { get; set; }
        string TokenHeaderName { get; set; }
        string AuthorizationCookieName { get; set; }
    }

    public class AbpAntiForgeryConfiguration : IAbpAntiForgeryConfiguration
    {
        public string TokenCookieName { get; set; } = "XSRF-TOKEN";
        public string TokenHeaderName { get; set; } = "X-XSRF-TOKEN";
        public string AuthorizationCookieName { get; set; } = ".AspNet.ApplicationCookie";
    }

    public interface IAbpAntiForgeryManager
    {
        IAbpAntiForgeryConfiguration Configuration { get; }
    }

    public interface IAbpAntiForgeryValidator
    {
        bool IsValid(string cookieValue, string tokenValue);
    }

    /// <summary>
    /// A request is valid when the token it sends equals the token in its cookie.
    /// </summary>
    public class AbpAntiForgeryManager : IAbpAntiForgeryManager, IAbpAntiForgeryValidator
    {
        public AbpAntiForgeryManager(IAbpAntiForgeryConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IAbpAntiForgeryConfiguration Configuration { get; }

        public bool IsValid(string cookieValue, string tokenValue)
        {
            return !string.IsNullOrEmpty(cookieValue) && cookieValue == tokenValue;
        }
    }
}
