/*
 * Wraps Json.NET in extension helpers that turn objects into JSON text, read JSON back into typed
 * objects, pull single values by key, unwrap a success/result envelope, and convert between XML
 * and JSON. The serialize and deserialize helpers catch every exception, log it through LogHelper
 * and return an empty string or default(T), while the XML helpers let exceptions reach the caller.
 * GetObj and GetResultModel first parse the text into an ExpandoObject tree, and GetObj then
 * relies on GetValue's recursive search through nested dictionaries and lists. No state is kept
 * between calls.
 */
using System;
using System.Dynamic;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using EldaRo.ToolCommon.LogHelpers;

namespace EldaRo.ToolCommon.StringModel
{
    /// <summary>
    /// Json相关操作类
    /// </summary>
    public static class JsonObjectHelper
    {
        #region 序列化

        /// <summary>
        /// 对象序列化字符串
        /// </summary>
        /// <param name="source"></param>
        public static string Obj2String(this object source)
        {
            try
            {
                // Serializing a null source gives the text "null"; only a thrown exception leads
                // to the empty string.
                return JsonConvert.SerializeObject(source);
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(JsonObjectHelper), e);
                return "";
            }
        }

        /// <summary>
        /// 对象序列化字符串,驼峰命名
        /// </summary>
        /// <param name="source"></param>
        public static string Obj2StringCamelCase(this object source)
        {
            return Obj2String(source, true);
        }

        /// <summary>
        /// 对象序列化字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="isCamelCase">是否以驼峰式命名 true-是 false-否</param>
        /// <returns></returns>
        public static string Obj2String(this object source, bool isCamelCase)
        {
            try
            {

                // Fresh settings per call keep Json.NET defaults; the camel-case flag only swaps
                // the resolver, so property UserName is written as userName.
                JsonSerializerSettings setting = new JsonSerializerSettings();
                if (isCamelCase)
                    setting.ContractResolver = new CamelCasePropertyNamesContractResolver();
                return JsonConvert.SerializeObject(source, setting);
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(JsonObjectHelper), e);
                return "";
            }
        }

        #endregion

        #region 反序列化

        /// <summary>
        /// 字符串序列化对象
        /// </summary>
        /// <param name="source"></param>
        public static T Str2Obj<T>(this string source)
        {
            return source.GetModel<T>();
        }

        /// <summary>
        /// 字符串序列化对象
        /// </summary>
        /// <param name="source"></param>
        public static T GetModel<T>(this string source)
        {
            try
            {
                // Null or empty text returns default(T) without calling the serializer, so nothing
                // is logged for it; malformed text is logged and also ends as default(T).
                if (string.IsNullOrEmpty(source))
                    return default;

                return JsonConvert.DeserializeObject<T>(source);
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(JsonObjectHelper), e);
                return default;
            }
        }

        /// <summary>
        /// 通过键获取对象中的值
        /// </summary>
        /// <param name="source"></param>
        /// <param name="key">为空则返回整个对象</param>
        public static T GetObj<T>(this string source, string key = null)
        {
            try
            {
                ExpandoObjectConverter converter = new ExpandoObjectConverter();
                // With no key the text is read straight into T, like GetModel, except that null
                // text throws inside and is caught.
                if (string.IsNullOrEmpty(key))
                    return JsonConvert.DeserializeObject<T>(source);
                // Only a lookup by key parses the text as an expando.
                ExpandoObject data = JsonConvert.DeserializeObject<ExpandoObject>(source, converter);
                // Whole numbers come back as long, so a value that is not already a T is converted.
                object value = data.GetValue(key);
                // A missing key gives null, which casts to null for a reference type; for a
                // value-type T unboxing null throws and the catch returns default. Example:
                // {"a":{"b":5}} with key "b" finds 5 as a long, so T=int goes through JToken and
                // gives 5.
                return value == null || value is T ? (T)value : JToken.FromObject(value).ToObject<T>();
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(JsonObjectHelper), e);
                return default;
            }
        }

        /// <summary>
        /// 统一结果反序列化对象
        /// </summary>
        /// <param name="objStr"></param>
        /// <param name="isLower">true-result小写 false-Result大写</param>
        public static T GetResultModel<T>(this string objStr, bool isLower = true)
        {
            try
            {
                ExpandoObjectConverter converter = new ExpandoObjectConverter();
                // A missing success or Success member throws a runtime binder error that the catch
                // logs, ending in default.
                dynamic data = JsonConvert.DeserializeObject<ExpandoObject>(objStr, converter);

                if (isLower)
                {
                    // The payload is serialized and read again so the expando or list tree becomes
                    // a real T; a false flag falls through to default.
                    if (data.success)
                        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data.result));
                }
                else
                {
                    if (data.Success)
                        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data.Result));
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(typeof(JsonObjectHelper), e);
            }

            return default;
        }

        /// <summary>
        /// XML转换成JSON
        /// </summary>
        public static string Xml2Json(string str, string nodeName)
        {
            XmlDocument doc = new XmlDocument();
            // nodeName is an XPath expression, and serializing only the selected node keeps the
            // XML declaration out of the output; malformed XML throws uncaught.
            doc.LoadXml(str);
            return JsonConvert.SerializeXmlNode(doc.SelectSingleNode(nodeName));//去除第一行，默认为：@version="1.0"  
        }

        /// <summary>
        /// XmlNode节点转换成JSON
        /// </summary>
        public static string Xml2Json(this XmlNode node, string nodeName = null)
        {
            // A null or empty path serializes the node itself; otherwise the XPath result replaces
            // it.
            if (nodeName != null && nodeName.IsNotEmpty())
                node = node.SelectSingleNode(nodeName);
            return JsonConvert.SerializeXmlNode(node);
        }

        /// <summary>
        /// Json到Xml
        /// </summary>
        public static string Json2Xml(string str)
        {
            // Json.NET needs the JSON to map onto a single root element; any failure propagates.
            return JsonConvert.DeserializeXmlNode(str).OuterXml;
        }

        /// <summary>
        /// 通过键取json中的值
        /// </summary>
        /// <returns></returns>
        public static dynamic GetValue(this object obj, string key)
        {
            // In a list or array the first element whose subtree yields a non-null value wins; in
            // a dictionary every direct key is tried before any nested value, so
            // {"id":1,"child":{"id":2}} with key "id" gives 1.
            if (obj is System.Collections.Generic.List<object> list)
                foreach (var item in list)
                {
                    var k = item.GetValue(key);
                    if (k != null)
                        return k;
                }
            else if (obj is object[] objs)
                foreach (var item in objs)
                {
                    var k = item.GetValue(key);
                    if (k != null)
                        return k;
                }
            else if (obj is System.Collections.Generic.IDictionary<string, object> dic)
            {
                // Keys match exactly, all lower-case or all upper-case: "UserId" finds "UserId",
                // "userid" or "USERID" but not "userId".
                foreach (var item in dic)
                    if (item.Key == key || item.Key == key.ToLower() || item.Key == key.ToUpper())
                        return item.Value;

                foreach (var item in dic)
                {
                    // A null or scalar value matches no type test and gives null, so the search
                    // moves on.
                    var k = item.Value.GetValue(key);
                    if (k != null)
                        return k;
                }
            }
            // Callers see the same null whether the key is absent or present with a null value.
            return null;
        }
        #endregion

    }
}
