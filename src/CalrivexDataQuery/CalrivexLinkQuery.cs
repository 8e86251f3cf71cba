/*
 * Links a parent query to a child query and copies changed parent column values into the child
 * rows that belong to a parent row. Each mapping item pairs a parent column (Name) with a child
 * column (Id). Link pairs decide which child rows belong to the parent, and cascade pairs name
 * further columns to copy. CascadeFieldValues finds the pairs whose parent column changed, and
 * CascadeValueForField writes the value into the matching children.
 */
using System.Data;
using EldaRo.ToolCommon.StringModel;
using System.Collections;

namespace EldaRo.CalrivexDataQuery
{
	/// <summary>
	/// DataQuery之间主子表的关联引用
	/// </summary>
	public class CalrivexLinkQuery
	{
		public CalrivexQuery _ChildQuery { get; private set; }

		private System.Collections.ArrayList _LinkFields;

		private System.Collections.ArrayList _CascadeFields;

		private readonly string _MyLinkFields;

		private readonly string _ChildLinkFields;

		public CalrivexLinkQuery(string pcLinkMappings, string pcCascadeValues, CalrivexQuery poChildQuery)
		{
			_LinkFields = StringHelper.MappingToArrayList(pcLinkMappings);
			_CascadeFields = StringHelper.MappingToArrayList(pcCascadeValues);

			_MyLinkFields = "";
			_ChildLinkFields = "";

			// Builds two parallel comma lists in mapping order, parent Names in _MyLinkFields and
			// child Ids in _ChildLinkFields, so position n in one lines up with position n in the
			// other.
			foreach(CalrivexIdName loField in _LinkFields)
			{
				_MyLinkFields = _MyLinkFields + (_MyLinkFields == "" ? "" : ",") + loField.Name;
				_ChildLinkFields = _ChildLinkFields + (_ChildLinkFields == "" ? "" : ",") + loField.Id;
			}

			_ChildQuery = poChildQuery;
		}

		/// <summary>
		/// 级联更新值
		/// </summary>
		/// <param name="poParent"></param>
		/// <param name="poParentRow"></param>
		/// <param name="pcColumn">来自父子表关联字段</param>
		/// <param name="pcNewValue"></param>
		/// <param name="pcOldValue"></param>
		public void CascadeFieldValues(CalrivexQuery poParent, DataRow poParentRow, string pcColumn, string pcNewValue, string pcOldValue)
		{
			// The column goes through UAndT so it compares directly with each pair's Name after
			// the same treatment. Cascade pairs are handled before link pairs, and a column named
			// more than once is written once per match.
			pcColumn = StringHelper.UAndT(pcColumn);

			foreach( CalrivexIdName loField in _CascadeFields)
			{
				if(StringHelper.UAndT(loField.Name) == pcColumn)
				{
					CascadeValueForField(poParent, poParentRow, pcColumn, pcNewValue, loField.Id);
				}
			}
			
			foreach(CalrivexIdName loField in _LinkFields)
			{
				if(StringHelper.UAndT(loField.Name) == pcColumn)
				{
					CascadeValueForField(poParent, poParentRow, pcColumn, pcNewValue, loField.Id);
				}
			}

		}

		private void CascadeValueForField(CalrivexQuery poParent, DataRow poParentRow, string pcParentColumn, string pcNewValue, string pcChildColumn)
		{
			// Reads the parent row's link values once, then reuses them for every child row.
			string lcValues = poParent.GetFieldValues(_MyLinkFields, poParentRow);

			foreach(DataRow loChild in _ChildQuery.CurrentTable.Rows)
			{
				// Deleted and Detached rows are skipped, since a deleted row's current values
				// cannot be read. Every other row must hold the parent's link values in the child
				// link columns to receive pcNewValue.
				if(loChild.RowState != DataRowState.Deleted && loChild.RowState != DataRowState.Detached && _ChildQuery.IsValuesMatch(loChild, _ChildLinkFields, lcValues))
				{
					_ChildQuery.SetField(pcChildColumn, pcNewValue, loChild);
				}
			}
		}
	}
}
