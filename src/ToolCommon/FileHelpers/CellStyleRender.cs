using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using EldaRo.ToolCommon.StringModel;
using NPOI.SS.UserModel;

namespace EldaRo.ToolCommon.FileHelpers
{
	/// <summary>
	/// Colour names for the "bgc" style key; each is the name of an NPOI indexed colour.
	/// </summary>
	public enum ColorType
	{
		White,
		Black,
		Red,
		Green,
		Blue,
		Yellow,
		Orange,
		Pink,
		Violet,
		Grey25Percent,
		Grey50Percent,
		LightYellow,
		LightGreen,
		LightBlue
	}

	/// <summary>
	/// Turns "key:value;" style text into NPOI cell styles and caches them per workbook.
	/// </summary>
	public static class CellStyleRender
	{
		private static readonly ConditionalWeakTable<IWorkbook, Dictionary<string, ICellStyle>> StyleCache = new ConditionalWeakTable<IWorkbook, Dictionary<string, ICellStyle>>();

		/// <summary>
		/// Reads "key:value;key:value;" into map, a later value winning, and returns the whole map
		/// written back in that form, keys in order.
		/// </summary>
		public static string GetCleanStyle(SortedDictionary<string, string> map, string style)
		{
			foreach (string item in (style ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int idx = item.IndexOf(':');
				if (idx > 0)
				{
					map[item.Substring(0, idx).Trim()] = item.Substring(idx + 1).Trim();
				}
			}
			return string.Concat(map.Select(a => a.Key + ":" + a.Value + ";"));
		}

		public static string Md5(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
			}
		}

		/// <summary>
		/// The style cached for this workbook under key, or null.
		/// </summary>
		public static ICellStyle GetCellStyle(IWorkbook workbook, string key)
		{
			Dictionary<string, ICellStyle> styles = StyleCache.GetOrCreateValue(workbook);
			lock (styles)
			{
				return styles.TryGetValue(key, out ICellStyle style) ? style : null;
			}
		}

		public static void AttachedCellStyle(IWorkbook workbook, string key, ICellStyle cellStyle)
		{
			Dictionary<string, ICellStyle> styles = StyleCache.GetOrCreateValue(workbook);
			lock (styles)
			{
				styles[key] = cellStyle;
			}
		}

		/// <summary>
		/// Creates a style on the workbook, starting from the cell's own style when a cell is given,
		/// and applies the keys bgc, align, v-align, warp, inden and df. Unknown keys and values
		/// are ignored.
		/// </summary>
		public static ICellStyle GetCellStyle(IWorkbook workbook, SortedDictionary<string, string> map, ICell cell)
		{
			ICellStyle cellStyle = workbook.CreateCellStyle();
			if (cell != null)
			{
				cellStyle.CloneStyleFrom(cell.CellStyle);
			}
			foreach (KeyValuePair<string, string> item in map)
			{
				switch (item.Key)
				{
					case "bgc":
						if (Enum.TryParse(item.Value, true, out ColorType color))
						{
							cellStyle.FillForegroundColor = IndexedColors.ValueOf(color.ToString()).Index;
							cellStyle.FillPattern = FillPattern.SolidForeground;
						}
						break;
					case "align":
						if (Enum.TryParse(item.Value, true, out HorizontalAlignment alignment))
						{
							cellStyle.Alignment = alignment;
						}
						break;
					case "v-align":
						if (Enum.TryParse(item.Value, true, out VerticalAlignment verticalAlignment))
						{
							cellStyle.VerticalAlignment = verticalAlignment;
						}
						break;
					case "warp":
						cellStyle.WrapText = item.Value.StrToBool();
						break;
					case "inden":
						cellStyle.Indention = (short)item.Value.ValI();
						break;
					case "df":
						cellStyle.DataFormat = workbook.CreateDataFormat().GetFormat(item.Value);
						break;
				}
			}
			return cellStyle;
		}
	}
}
