/*
 * Turns semicolon-separated key:value style strings into NPOI cell styles, and models dropdown
 * options as a name/value tree. CellStyleCss keeps a default string and runs it, then an optional
 * override, through CellStyleRender with one shared map. It hashes the result into a key and
 * reuses the style stored on the workbook under that key, or builds and stores a new one.
 */
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using log4net;
using System.Security.Cryptography;

namespace EldaRo.ToolCommon.FileHelpers
{
	/// <summary>
	/// Tree node for dropdown options; every constructor chains to the parameterless one, so
	/// Children is never null after construction.
	/// </summary>
	public class DropdownListData
	{
		public DropdownListData()
		{
			this.Children = new List<DropdownListData>();
		}

		public DropdownListData(string name)
			: this()
		{
			// Value starts as the name, so new DropdownListData("A") has Name and Value both "A".
			this.Name = name;
			this.Value = name;
		}

		public DropdownListData(string name, string value)
			: this(name)
		{
			// Runs after this(name), so it replaces the Value copied from the name.
			this.Value = value;
		}

		public void AddList(DropdownListData data)
		{
			Children.Add(data);
		}

		public string Name { get; set; }

		public string Value { get; set; }

		public List<DropdownListData> Children { get; set; }
	}

	public class CellStyleCss
	{

		/// <summary>
		/// Builds a new instance on every read, so a SetDefaultStyle call on one read does not
		/// carry over to the next.
		/// </summary>
		public static CellStyleCss Instants
		{
			get
			{
				CellStyleCss result = new CellStyleCss();
				result.DefaultStyle = "bgc:" + ColorType.White + ";"
									 + "warp:" + HorizontalAlignment.Left + ";"
									 + "align:" + HorizontalAlignment.Left + ";"
									 + "v-align:" + VerticalAlignment.Center + ";"
									 + "inden:0;"
									 + "df:@;";// default text
				return result;
			}
		}

		public void SetDefaultStyle(string styleStr)
		{
			SortedDictionary<string, string> styleMap = new SortedDictionary<string, string>();
			this.DefaultStyle = CellStyleRender.GetCleanStyle(styleMap, "");
			// Both calls share styleMap, and only the string returned by the second call is kept
			// as the default.
			this.DefaultStyle = CellStyleRender.GetCleanStyle(styleMap, styleStr);
		}

		private string DefaultStyle { get; set; }

		public ICell Css(ICell cell, string styleStr = null)
		{
			SortedDictionary<string, string> styleMap = new SortedDictionary<string, string>();
			string style = CellStyleRender.GetCleanStyle(styleMap, DefaultStyle);
			if (!string.IsNullOrEmpty(styleStr))
			{
				style = CellStyleRender.GetCleanStyle(styleMap, styleStr);
			}
			// The key depends only on the last cleaned string, so equal style strings share one
			// cached style per workbook.
			string styleKey = "CellStyle_" + CellStyleRender.Md5(style);
			IWorkbook workbook = cell.Sheet.Workbook;
			// check style cache
			ICellStyle cellStyle = CellStyleRender.GetCellStyle(workbook, styleKey);
			// On a miss, the style is built from styleMap and stored under the key, so later calls
			// with the same string reuse it.
			if (cellStyle == null)
			{
				// cache is fail create  new cell style
				cellStyle = CellStyleRender.GetCellStyle(workbook, styleMap, cell);
				CellStyleRender.AttachedCellStyle(workbook, styleKey, cellStyle);
			}
			cell.CellStyle = cellStyle;
			return cell;
		}

		public ICellStyle GetCssStyle(IWorkbook workbook, string styleStr)
		{
			SortedDictionary<string, string> styleMap = new SortedDictionary<string, string>();
			string style = CellStyleRender.GetCleanStyle(styleMap, DefaultStyle);
			if (!string.IsNullOrEmpty(styleStr))
			{
				style = CellStyleRender.GetCleanStyle(styleMap, styleStr);
			}
			string styleKey = "CellStyle_" + CellStyleRender.Md5(style);
			// check style cache
			ICellStyle cellStyle = CellStyleRender.GetCellStyle(workbook, styleKey);
			if (cellStyle == null)
			{
				// cache is fail create  new cell style
				cellStyle = CellStyleRender.GetCellStyle(workbook, styleMap, null);
				CellStyleRender.AttachedCellStyle(workbook, styleKey, cellStyle);
			}
			return cellStyle;
		}
	}
}
