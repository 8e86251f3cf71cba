/*
 * Deep-clones objects by binary-serializing them to a Base64 string and deserializing that string
 * back. Errors are logged and turned into null or default(T). For example, cloning a type that is
 * not serializable makes serialization return null; Convert.FromBase64String(null) then throws,
 * and that exception is caught, so the result is default(T).
 */
using EldaRo.ToolCommon.LogHelpers;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace EldaRo.ToolCommon
{
    /// <summary>
    /// 序列化和反序列化工具类
    /// </summary>
    public static class SerializeHelper
    {
        /// <summary>
        /// 对象的深度克隆方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T DeepClone<T>(T target)
        {
            return CalrivexDeserialization<T>(CalrivexSerialization(target));
        }

        /// <summary>
        /// 二进制序列化保存到字符串
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string CalrivexSerialization(object target)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(stream, target);
                    // The serialized bytes are carried as Base64 so they can be stored as a
                    // string.
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(typeof(SerializeHelper), ex);
                return null;
            }
        }
        /// <summary>
        /// 二进制反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T CalrivexDeserialization<T>(string target)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(target)))
                {
                    var bf = new BinaryFormatter();
                    // The cast throws if the data holds another type; the catch then returns
                    // default(T).
                    return (T)bf.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(typeof(SerializeHelper), ex);
                return default(T);
            }
        }
    }
}
