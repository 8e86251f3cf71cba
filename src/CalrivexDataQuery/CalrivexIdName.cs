/*
 * Pairs an Id with a display Name and treats two pairs as equal when their Ids agree after UAndT,
 * whatever their Names. FullString and FromFullString convert to and from colon-joined "Id:Name"
 * text, and ToString shows only the Name.
 */
using System;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexDataQuery
{
	/// <summary>
	/// 带有名称的ID（如U8中常见的字段和显示内容的值）
	/// </summary>
	public class CalrivexIdName : ICalrivexId
	{
		public CalrivexIdName( string pcId,  string pcName)
		{
			Id = pcId;
			Name = pcName;
		}

		public string Id { get; set; }

        public string Name { get; set; }

		/// <summary>
		/// Compares Id only, applying UAndT to both sides, and ignores Name. A plain string is
		/// matched against Id in the same way.
		/// </summary>
		public override bool Equals(object poSource)
		{
			bool lbReturn = false;

			CalrivexIdName loOther = poSource as CalrivexIdName;
			if(loOther != null)
			{
				return StringHelper.UAndT(loOther.Id) == StringHelper.UAndT(Id);
			}

			string lcOther = poSource as string;
			if(lcOther != null)
			{
				lbReturn = StringHelper.UAndT(poSource.ToString()) == StringHelper.UAndT(Id);
			}

			return lbReturn;
		}

		public string FullString => Id + ":" + Name;

		/// <summary>
		/// Splits the text on colons; any part that is missing stays an empty string.
		/// </summary>
		public static CalrivexIdName FromFullString( string pcString)
		{
			CalrivexIdName loIdName = new CalrivexIdName("", "");
			
			Array laIdAndName = StringHelper.StrToArrayEx(pcString, ":");
			if(laIdAndName.Length > 0)
				loIdName.Id = laIdAndName.GetValue(0).ToString();
			if(laIdAndName.Length > 1)
				loIdName.Name = laIdAndName.GetValue(1).ToString();

			return loIdName;
		}

		public override int GetHashCode()
		{
			// Hashes the Id upper-cased and trimmed, as Equals compares it.
			return StringHelper.UAndT(Id).GetHashCode();
		}

		public override String ToString()
		{
			return Name;
		}

	}
}
