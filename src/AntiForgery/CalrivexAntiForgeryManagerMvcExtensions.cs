/*
 * Anti-forgery token checks for MVC and Web API requests, written as extensions on the ABP
 * anti-forgery manager. Each public overload reads one token from a cookie and a second from a
 * request header, and for MVC from the form as well. A request with no token cookie passes only
 * when it also has no authorization cookie. A request that has the cookie but no header token
 * fails. The MVC path lets the manager's validator compare the tokens, while the Web API path
 * compares the two strings directly.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using EldaRo.ToolCommon.LogHelpers;
using System.Web;
using System.Web.Helpers;
using Abp.Extensions;
using Abp.Web.Security.AntiForgery;

namespace EldaRo.AntiForgery
{
    /// <summary>
    /// Defines some extension methods to <see cref="IAbpAntiForgeryManager"/> for MVC requests.
    /// </summary>
    public static class CalrivexAntiForgeryManagerMvcExtensions //mvc
    {
        /// <summary>
        /// Pass the current http context to this method on each request. Check result 'IsValid'.
        /// </summary>
        /// <param name="manager"><see cref="IAbpAntiForgeryManager"/></param>
        /// <param name="context"> context </param>
        public static bool IsValid_Calrivex(this IAbpAntiForgeryManager manager, HttpContextBase context) //mvc
        {
            // The cookie name comes from the global AntiForgeryConfig here, whereas the Web API
            // overload takes it from the manager's configuration.
            var requestToken = GetCookieValue(context, AntiForgeryConfig.CookieName);
            if (requestToken.IsNullOrEmpty())
            {
                // With no token cookie, the result depends only on whether an authorization cookie
                // exists; an empty cookie counts as missing.
                return GetCookieValue(context, manager.Configuration.AuthorizationCookieName).IsNullOrEmpty();
            }

            var cookieToken = manager.Configuration.GetFormOrHeaderValue(context);
            if (cookieToken.IsNullOrEmpty())
            {
                return false;
            }

            // Casts the manager to ABP's validator interface and lets it decide whether the cookie
            // token and the submitted token match.
            return manager.As<IAbpAntiForgeryValidator>().IsValid(requestToken, cookieToken);
        }

        private static string GetCookieValue(HttpContextBase context, string cookieName)//mvc
        {
            var cookie = context.Request.Cookies[cookieName];
            return cookie?.Value;
        }

        private static string GetFormOrHeaderValue(this IAbpAntiForgeryConfiguration configuration, HttpContextBase context)//mvc
        {
            // The header wins; the form field is read only when the header is absent or has no
            // values.
            string[] values = context.Request.Headers.GetValues(configuration.TokenHeaderName)?.ToArray();
            if (values == null || !values.Any())
            {
                var value = context.Request.Form["__RequestVerificationToken"];
                if (!value.IsNullOrEmpty())
                {
                    return value;
                }

                return null;
            }

            // Takes the last header value and then its last ", "-separated piece, e.g. "a1, b2"
            // yields "b2".
            return values.Last().Split(", ").Last();
        }
        /// <summary>
        /// Pass the current http context to this method on each request. Check result 'IsValid'.
        /// </summary>
        /// <param name="manager"><see cref="IAbpAntiForgeryManager"/></param>
        /// <param name="headers">The incoming HTTP request headers to validate for forgery.</param>
        public static bool IsValid_Calrivex(this IAbpAntiForgeryManager manager, HttpRequestHeaders headers)//webapi
        {

            var requestToken = GetCookieValue(manager.Configuration.TokenCookieName, headers);
            if (requestToken.IsNullOrEmpty())
            {
                return GetCookieValue(manager.Configuration.AuthorizationCookieName, headers).IsNullOrEmpty();
            }

            var cookieToken = GetHeaderValue(manager, headers);
            if (cookieToken.IsNullOrEmpty())
            {
                return false;
            }

            // Plain ordinal string equality, unlike the MVC overload's validator call; the outcome
            // is logged at debug level before returning.
            var wlResult = requestToken == cookieToken;
            LogHelper.LogDebug(typeof(CalrivexAntiForgeryManagerMvcExtensions), $"Result======>【Api】[{wlResult}]");
            return wlResult;
        }

        private static string GetCookieValue(string cookieName, HttpRequestHeaders headers)//webapi
        {
            // If several cookie headers carry this name, the last one is used; a missing cookie
            // yields null.
            var cookies = headers.GetCookies(cookieName).LastOrDefault();
            return cookies?[cookieName].Value;
        }
        private static string GetHeaderValue(IAbpAntiForgeryManager manager, HttpRequestHeaders headers)//webapi
        {
            if (!headers.TryGetValues(manager.Configuration.TokenHeaderName, out var values))
            {
                return null;
            }

            var tokens = values.ToArray();
            if (!tokens.Any())
            {
                return null;
            }

            // Same selection as the MVC header path: the last value, then its last ", " piece.
            return tokens.Last().Split(", ").Last();
        }
    }
}
