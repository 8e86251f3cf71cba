/*
 * Sends HTTP POST and GET requests and returns the response body as text, with failures logged
 * rather than thrown. Each public overload builds a preconfigured request through
 * GeneratePostWebRequest or GenerateGetWebRequest, then adds headers in one of three ways: an auth
 * key and callback URL, a dictionary, or a caller-supplied delegate. Headers are written through
 * SetHeaderValue, and every header value except the delegate's is Base64-encoded first. POST then
 * writes its body with RequestWriteData, and all requests read the reply through
 * GenerateWebResponse and GetResponseStr. The request is aborted in a finally block, and a failure
 * yields null or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using EldaRo.ToolCommon.LogHelpers;
using System.Net.Cache;
using System.Reflection;
using EldaRo.ToolCommon.StringModel;
using System.Collections.Specialized;

namespace EldaRo.ToolCommon
{
	/// <summary>
	/// 网络请求管理类
	/// </summary>
	public static class HttpHelper
	{
        #region Post Http请求
        /// <summary>
        /// Returns null if an exception escapes the helpers, for example a malformed url. Otherwise
        /// it returns the text from GenerateWebResponse, which may be an error response body or "".
        /// </summary>
        public static string RequestPost(this string url, string dataStr,string authKey=null,string callBackUrl="", string contentType=null)
        {
            // This sets a process-wide default and is rewritten on every call; the per-host limit
            // is set separately when the request is built.
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GeneratePostWebRequest(url, dataStr,contentType);

                if(!string.IsNullOrEmpty( authKey))
                {
                    // The key is sent Base64-encoded, not raw: "abc" becomes "YWJj", giving the
                    // header "Bearer YWJj".
                    string passEncode64 = authKey.EncodeBase64();
                    SetHeaderValue(request.Headers, "Authorization", "Bearer " + passEncode64);
                    // Only a masked placeholder is logged, never the key or its encoding.
                    LogHelper.LogWarn(typeof(HttpHelper), "[Authorization]-[***]-[Bearer ***]");
                }

                if (!string.IsNullOrEmpty(callBackUrl))
                {
                    string passEncode64 = callBackUrl.EncodeBase64();
                    SetHeaderValue(request.Headers, "CallBackUrl", passEncode64);
                    // The callback URL is logged both as given and in its encoded form.
                    LogHelper.LogWarn(typeof(HttpHelper), "[CallBackUrl]-[" + callBackUrl + "]-[ " + passEncode64 + "]");
                }

                // The body goes last: once it is written, headers set on the request are not sent.
                RequestWriteData(ref request, dataStr);
                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                // This runs on success and failure alike; by now any response has already been
                // read into result.
                if (request != null) request.Abort();
            }
            return result;
        }

        /// <summary>
        /// Sends each dictionary entry as a header whose value is Base64-encoded.
        /// </summary>
        public static string RequestPost(this string url, string dataStr, Dictionary<string,string>dicHeader, string contentType = null)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GeneratePostWebRequest(url, dataStr, contentType);
                if(dicHeader!=null)
                {
                    foreach(var keyValue in dicHeader)
                    {
                        // Entries whose value IsEmpty are skipped, so no header is written for
                        // them.
                        if (!keyValue.Value.IsEmpty())
                        {
                            string passEncode64 = keyValue.Value.EncodeBase64();
                            // The three key names AuthKey, Auth and Authorization all become the
                            // Authorization Bearer header. Because SetHeaderValue assigns by name,
                            // a later matching entry replaces an earlier one. Every other key is
                            // sent under its own name.
                            if (keyValue.Key.UAndT() == "AuthKey".UAndT()|| keyValue.Key.UAndT() == "Auth".UAndT() || keyValue.Key.UAndT() == "Authorization".UAndT())
                            {
                                SetHeaderValue(request.Headers, "Authorization", "Bearer " + passEncode64); 
                            }
                            else
                            {
                                SetHeaderValue(request.Headers, keyValue.Key, passEncode64);
                            }
                        }
                    }
                }
                // The body goes last: once it is written, headers set on the request are not sent.
                RequestWriteData(ref request, dataStr);
                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                if (request != null) request.Abort();
            }
            return result;
        }

        /// <summary>
        /// The delegate may set anything on the request, and the request it returns is the one that
        /// is sent and aborted. A null delegate throws here, and the catch turns that into a null
        /// result.
        /// </summary>
        public static string RequestPost(this string url, string dataStr, Func<HttpWebRequest,HttpWebRequest> headerFunc, string contentType = null)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GeneratePostWebRequest(url, dataStr, contentType);
                request=headerFunc(request);
                // The body goes last: once it is written, headers set on the request are not sent.
                RequestWriteData(ref request, dataStr);
                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                if (request != null) request.Abort();
            }
            return result;
        }
        #endregion

        #region GET Http请求
        /// <summary>
        /// Works like the POST overload but sends no body: dataStr is moved into the query string
        /// by GenerateGetWebRequest.
        /// </summary>
        public static string RequestGet(this string url, string dataStr, string authKey = null, string callBackUrl = "", string contentType = null)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GenerateGetWebRequest(url, dataStr, contentType);

                if (!string.IsNullOrEmpty(authKey))
                {
                    string passEncode64 = authKey.EncodeBase64();
                    SetHeaderValue(request.Headers, "Authorization", "Bearer " + passEncode64);
                    LogHelper.LogWarn(typeof(HttpHelper), "[Authorization]-[***]-[Bearer ***]");
                }

                if (!string.IsNullOrEmpty(callBackUrl))
                {
                    string passEncode64 = callBackUrl.EncodeBase64();
                    SetHeaderValue(request.Headers, "CallBackUrl", passEncode64);
                    LogHelper.LogWarn(typeof(HttpHelper), "[CallBackUrl]-[" + callBackUrl + "]-[ " + passEncode64 + "]");
                }

                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                if (request != null) request.Abort();
            }
            return result;
        }

        /// <summary>
        /// GET counterpart of the dictionary overload, with the same key mapping and Base64
        /// encoding.
        /// </summary>
        public static string RequestGet(this string url, string dataStr, Dictionary<string, string> dicHeader, string contentType = null)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GenerateGetWebRequest(url, dataStr, contentType);
                if (dicHeader != null)
                {
                    foreach (var keyValue in dicHeader)
                    {
                        if (!keyValue.Value.IsEmpty())
                        {
                            string passEncode64 = keyValue.Value.EncodeBase64();
                            if (keyValue.Key.UAndT() == "AuthKey".UAndT() || keyValue.Key.UAndT() == "Auth".UAndT() || keyValue.Key.UAndT() == "Authorization".UAndT())
                            {
                                SetHeaderValue(request.Headers, "Authorization", "Bearer " + passEncode64);
                            }
                            else
                            {
                                SetHeaderValue(request.Headers, keyValue.Key, passEncode64);
                            }
                        }
                    }
                }
                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                if (request != null) request.Abort();
            }
            return result;
        }

        /// <summary>
        /// GET counterpart of the delegate overload; a null delegate likewise ends in a null
        /// result.
        /// </summary>
        public static string RequestGet(this string url, string dataStr, Func<HttpWebRequest, HttpWebRequest> headerFunc, string contentType = null)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            string result = null;
            HttpWebRequest request = null;

            try
            {
                request = GenerateGetWebRequest(url, dataStr, contentType);
                request = headerFunc(request);
                result = GenerateWebResponse(request);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]" + ex + ex.Source + ex.StackTrace);
            }
            finally
            {
                if (request != null) request.Abort();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Reads the non-public InnerCollection property of WebHeaderCollection by reflection and
        /// writes the header into it directly. If that property is missing or is not a
        /// NameValueCollection, nothing is set and no error is raised.
        /// </summary>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty(
                    "InnerCollection",
                    BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                if (collection != null)
                {
                    // Assigning through the indexer replaces any value already stored under this
                    // name instead of appending to it.
                    collection[name] = value;
                }
            }
        }

        #region 功能函数
        /// <summary>
        /// Builds a POST request with JSON as the default content type; dataStr is only logged here
        /// and is written later.
        /// </summary>
        private static HttpWebRequest GeneratePostWebRequest(string url, string dataStr, string contentType = null)
        {
            // The full url and body are logged at warn level on every POST.
            LogHelper.LogWarn(typeof(HttpHelper), "[POST]-[" + url + "]-[" + dataStr + "]");
            GC.Collect();
            // new Uri throws on a malformed url; the public caller's catch logs this and returns
            // null.
            System.Net.ServicePoint servicePoint = System.Net.ServicePointManager.FindServicePoint(new Uri(url));
            // Caps this host's service point at 50 concurrent connections.
            servicePoint.ConnectionLimit = 50;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = contentType ?? "application/json";
            req.Accept = "*/*";
            // The value is in milliseconds: 18,000,000 ms is five hours.
            req.Timeout = 18000000;
            req.UserAgent = "Mozilla-Firefox";
            // Sends the body at once instead of first waiting for a 100-Continue reply.
            req.ServicePoint.Expect100Continue = false;
            // Bypasses any cache, so every call reaches the server.
            HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            req.CachePolicy = noCachePolicy;
            return req;
        }

        private static HttpWebRequest GenerateGetWebRequest(string url, string dataStr, string contentType = null)
        {
            // A GET sends its data as the query string.
            if (dataStr.IsNotEmpty()) url = url + (url.Contains("?") ? "&" : "?") + dataStr;
            GC.Collect();
            System.Net.ServicePoint servicePoint = System.Net.ServicePointManager.FindServicePoint(new Uri(url));
            servicePoint.ConnectionLimit = 50;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.ContentType = contentType ?? "application/json";
            req.Accept = "*/*";
            req.Timeout = 18000000;
            req.UserAgent = "Mozilla-Firefox";
            req.ServicePoint.Expect100Continue = false;
            HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            req.CachePolicy = noCachePolicy;
            return req;
        }

        /// <summary>
        /// Writes dataStr as the UTF-8 request body. Its errors are logged and swallowed, so the
        /// caller still goes on to GenerateWebResponse.
        /// </summary>
        private static void RequestWriteData(ref HttpWebRequest req, string dataStr)
        {
            Stream rsp = null;

            try
            {
                if (dataStr.IsNotEmpty())
                {
                    byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(dataStr);
                    // The length is the UTF-8 byte count, not the character count: "é" is one
                    // character but two bytes.
                    req.ContentLength = sendBytes.Length;
                    rsp = req.GetRequestStream();
                    rsp.Write(sendBytes, 0, sendBytes.Length);
                    rsp.Close();
                }
                else
                {
                    // An empty body is still declared explicitly, with ContentLength 0.
                    req.ContentLength = 0;
                }
            }
            catch (WebException wex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]-[WebException]-" + wex + ",wex.Status=" + wex.Status);
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]-[GetRequestStream]-" + ex);
            }
            finally
            {
                // Closes the stream if a write threw before the close in the try block.
                if (rsp != null)
                {
                    rsp.Close();
                }
            }
        }

        /// <summary>
        /// Reads the response body. A WebException that carries a response, such as an HTTP 404 or
        /// 500, still yields that response's body, so the return value alone does not show success.
        /// When there is no response, or for any other exception, the result is "".
        /// </summary>
        private static string GenerateWebResponse(HttpWebRequest req)
        {
            string result = "";

            try
            {
                result = GetResponseStr(req.GetResponse() as HttpWebResponse);
                LogHelper.LogWarn(typeof(HttpHelper), "End- WITH:[" + result + "]");
            }
            catch (WebException wex)
            {
                // wex.Response is null for failures such as timeouts, and GetResponseStr then
                // returns "".
                result = GetResponseStr(wex.Response);
                LogHelper.LogWarn(typeof(HttpHelper), "End- WITH:[" + result + "]");
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(typeof(HttpHelper), "[Error]-[SendRequest]-" + ex);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns "" for a null response or a null stream, and otherwise the whole body decoded by
        /// StreamReader. StreamReader defaults to UTF-8 and detects a byte-order mark if one is
        /// present.
        /// </summary>
        private static string GetResponseStr(WebResponse rsp)
        {
            Stream stream = null;

            try
            {
                string str = "";
                stream = rsp == null ? null : rsp.GetResponseStream();

                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        str = sr.ReadToEnd();
                    }
                }

                return str;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        #endregion
    }
}
