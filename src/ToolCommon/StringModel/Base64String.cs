/*
 * String extensions for Base64 encoding and decoding, with UTF-8 as the default text encoding.
 */
using System.Text;

namespace EldaRo.ToolCommon.StringModel
{
	public static class Base64String
	{
		/// <summary>
		/// Base64编码
		/// </summary>
		public static string EncodeBase64(this string source, Encoding encode = null)
		{
			try
			{
				encode = encode ?? Encoding.UTF8;
				return System.Convert.ToBase64String(encode.GetBytes(source));
			}
			catch
			{
				// A null source makes GetBytes throw, so null is returned as is.
				return source;
			}
		}

		/// <summary>
		/// Base64解码
		/// </summary>
		public static string DecodeBase64(this string source, Encoding encode = null)
		{
			try
			{
				var bytes = System.Convert.FromBase64String(source);
				encode = encode ?? Encoding.UTF8;
				return encode.GetString(bytes);
			}
			catch
			{
				// Input that is not valid Base64 comes back unchanged: "abc" has a length that is
				// not a multiple of four, so "abc" is returned. Callers cannot tell this case from
				// a successful decode.
				return source;
			}
		}

	}
}
