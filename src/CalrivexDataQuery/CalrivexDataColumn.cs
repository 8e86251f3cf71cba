using System;
using System.Data;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexDataQuery
{
    /// <summary>
    ///     CalrivexDataColumn : Calrivex Data Column Definition to map Data Column.
    /// </summary>
    public class CalrivexDataColumn : CalrivexDataRow, ICalrivexId
    {
        private CalrivexIdName _IdName;
        private CalrivexDataType _calrivexDataType;


        /// <inheritdoc/>
        public override bool Equals(object poSource)
        {
            var equals = false;
            if (poSource is CalrivexDataColumn)
            {
                // Two columns are equal when their ColumnId values agree after UAndT.
                equals = StringHelper.UAndT(((CalrivexDataColumn) poSource).ColumnId) == StringHelper.UAndT(ColumnId);
            }
            return equals;
        }

        /// <summary>
        ///     Get the display string depending on the dataColumn.
        /// </summary>
        /// <param name="pcStandardValue"></param>
        /// <returns>Display String.</returns>
        public string GetDisplayString(string pcStandardValue)
        {
            if (CalrivexDataType != null)
            {
                return CalrivexDataType.TranslateValue(pcStandardValue);
            }
            return pcStandardValue;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return StringHelper.UAndT(ColumnId).GetHashCode();
        }


        /// <summary>
        ///     load DataColumn by Id From a DataTable.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="pcColumnId"></param>
        /// <returns>True if exists.</returns>
        public bool loadFromTableById(DataTable dt, string pcColumnId)
        {
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                // The first row whose ColumnId matches case-insensitively after trimming is
                // loaded.
                if (dt.Rows[i][cn.ColumnId].ToString().Trim().ToUpper() == pcColumnId.Trim().ToUpper())
                {
                    loadFromTable(dt, i);
                    return true;
                }
            }
            return false;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ColumnName;
        }


        #region IwnDataColumn implementation

        /// <summary>
        ///     Gets the type of the character.
        /// </summary>
        /// <value>The type of the character.</value>
        public string CharacterType => GetString(cn.CharacterType);

        /// <summary>
        ///     Gets the column desc.
        /// </summary>
        /// <value>The column desc.</value>
        public string ColumnDesc => GetString(cn.ColumnDesc);

        /// <summary>
        ///     Gets the column id.
        /// </summary>
        /// <value>The column id.</value>
        public string ColumnId => GetString(cn.ColumnId);

        /// <summary>
        ///     Gets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName => GetString(cn.ColumnName);

        /// <summary>
        ///     Gets the column number.
        /// </summary>
        /// <value>The column number.</value>
        public int ColumnNumber => GetInt(cn.ColumnNumber);

        /// <summary>
        ///     Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public string DataType => GetString(cn.DataType);

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        {
            get => ColumnId;
            // Assignments are ignored. The id always comes from ColumnId.
            set { }
        }

        /// <summary>
        ///     Gets the identifier name.
        /// </summary>
        /// <value>The identifier name.</value>
        public CalrivexIdName IdName
        {
            get
            {
                if (_IdName != null)
                {
                    // The cached pair is discarded once ColumnId no longer matches it, so the id
                    // and name follow the current row.
                    if (StringHelper.UAndT(_IdName.Id) != StringHelper.UAndT(ColumnId))
                    {
                        _IdName = null;
                    }
                }

                if (_IdName != null)
                {
                    return _IdName;
                }
                _IdName = new CalrivexIdName(ColumnId, ColumnName);
                return _IdName;
            }
        }


        /// <summary>
        ///     Gets the type of the calrivex data.
        /// </summary>
        /// <value>The type of the calrivex data.</value>
        public CalrivexDataType CalrivexDataType => _calrivexDataType != null && _calrivexDataType.TypeString == DataType
            ? _calrivexDataType : (_calrivexDataType = new CalrivexDataType(DataType));

        #endregion

        /// <summary>
        ///     GetBaseColumn : remove query prefix from column name, for example: XM_Query_Column = Column.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <returns>The base column.</returns>
        public static string GetBaseColumn(string pcFieldName)
        {
            var baseColumnName = pcFieldName;
            // The split is at the first "__". For example, "A__B__C" gives "B__C", and a name
            // without "__" is returned unchanged.
            var i = pcFieldName.IndexOf("__", StringComparison.Ordinal);
            if (i >= 0)
            {
                baseColumnName = pcFieldName.Substring(i + 2).Trim();
            }
            return baseColumnName;
        }
    }
}
