/*
 * Serializes objects with BinaryFormatter into Base64 text and back, and combines the two steps
 * into a deep copy. Failures are not thrown: each one is logged through LogHelper under the
 * SerializeHelper type, and the caller gets null or default(T).
 */
using System;
using System.Linq;
using EldaRo.ToolCommon.LogHelpers;

namespace EldaRo.ToolCommon.StringModel
{
    public static class SerializeHelper
    {
        /// <summary>
        /// 深拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T DeepClone<T>(this T target)
        {
            // When serialization fails it yields null, which FromBase64String rejects. That error
            // is caught and logged too, so DeepClone then returns default(T) instead of throwing.
            return CalrivexDerializable<T>(CalrivexSerializable(target));
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string CalrivexSerializable(object target)
        {
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                using (System.IO.MemoryStream rems = new System.IO.MemoryStream())
                {
                    // BinaryFormatter throws for types not marked serializable, and the catch
                    // below turns that into a logged error and a null result.
                    formatter.Serialize(rems, target);
                    return Convert.ToBase64String(rems.ToArray());
                }
            }
            catch (Exception ex)
            {
                typeof(SerializeHelper).LogError<Type>(ex);
                return null;
            }
        }
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T CalrivexDerializable<T>(string target)
        {
            try
            {
                // Input that is null or not valid Base64 throws here and ends in the same logged
                // default(T).
                byte[] buffer = Convert.FromBase64String(target);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter dBFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    var rData = dBFormatter.Deserialize(ms);
                    // A stored object that isn't a T makes this cast throw InvalidCastException,
                    // which is caught, so a wrong T also gives default(T).
                    return (T)rData;
                }
            }
            catch (Exception ex)
            {
                typeof(SerializeHelper).LogError<Type>(ex);
                return default(T);
            }
        }
    }
}
