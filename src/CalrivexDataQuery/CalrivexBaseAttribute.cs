/*
 * Holds one row's column values in a hashtable keyed by trimmed, upper-cased column name.
 * loadFromTable fills the table from a row and remembers that row's index. addToTable later writes
 * the values back into that row, or into a new row appended when no index is known. The indexer
 * reads and writes entries by the same key rules.
 */
using System.Collections;
using System.Data;

namespace EldaRo.CalrivexDataQuery
{
    /// <summary>
    ///     CalrivexBaseAttribute
    /// </summary>
    public class CalrivexBaseAttribute
    {
        protected readonly Hashtable _htProperties = new Hashtable();
        /// <summary>
        /// -1 means no row is bound yet. addToTable then sets it to the row count, so the appended
        /// row lands at this index.
        /// </summary>
        protected int _rowIndex = -1;


        public bool addToTable(DataTable dt)
        {
            DataRow dr;
            if (_rowIndex == -1)
            {
                dr = dt.NewRow();
                _rowIndex = dt.Rows.Count;
            }
            else
            {
                dr = dt.Rows[_rowIndex];
            }

            dr.BeginEdit();
            for (var i = 0; i < dr.Table.Columns.Count; i++)
            {
                var key = dr.Table.Columns[i].ColumnName.ToUpper().Trim();
                // Columns with no stored property receive "" when they hold text; typed ones keep
                // their value.
                if (_htProperties.ContainsKey(key) || dr.Table.Columns[i].DataType == typeof(string))
                    dr[key] = this[key];
            }
            dr.EndEdit();


            // Holds only for a freshly created row, since it is not in the table yet: with 3 rows,
            // _rowIndex becomes 3 and the new row is added at index 3.
            if (_rowIndex == dt.Rows.Count)
            {
                dt.Rows.Add(dr);
            }

            return false;
        }

        public virtual void loadFromDataRow(DataRow dr)
        {
            _htProperties.Clear();

            for (var i = 0; i < dr.Table.Columns.Count; i++)
            {
                var key = dr.Table.Columns[i].ColumnName.ToUpper().Trim();
                // Add throws if two columns reduce to the same trimmed upper-case key.
                _htProperties.Add(key, dr[i]);
            }
        }

        public void loadFromTable(DataTable dt, int index)
        {
            //invoke loadFromDataRow
            loadFromDataRow(dt.Rows[index]);
            // Set after loading because loadFromDataRow does not record which row it read.
            _rowIndex = index;
        }

        /// <summary>
        /// </summary>
        /// <param name="pcColName"></param>
        /// <value>The <see cref="object" />.</value>
        /// <returns>The object.</returns>
        public object this[string pcColName]
        {
            get
            {
                // A missing key yields "" rather than null.
                object res = "";
                var key = pcColName.Trim().ToUpper();
                if (_htProperties.ContainsKey(key))
                {
                    res = _htProperties[key];
                }
                return res;
            }

            set
            {
                var key = pcColName.Trim().ToUpper();
                if (_htProperties.ContainsKey(key))
                {
                    _htProperties[key] = value;
                }
                else
                {
                    _htProperties.Add(key, value);
                }
            }
        }
    }
}
