using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;
using EldaRo.ToolCommon.FileHelpers;

namespace EldaRo.CalrivexDataQuery
{
    /// <summary>
    ///     Calrivex Query : Encapsulation of DataTable
    /// </summary>
    public class CalrivexQuery
    {
        private string _filePath;
        private DataTable _myDataTable;

        protected string _backendTableName = "";
        private readonly ArrayList LinkQueries = new ArrayList();

        public CalrivexQuery()
        {
            ClearEnvironment();
        }

        public CalrivexQuery(string id) : this()
        {
            Id = id;
        }

        public CalrivexQuery(string id, string filePath) : this(id)
        {
            FilePath = filePath;
        }

        /// <summary>
        ///     Query Id.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; }

        /// <summary>
        ///     FilePath of Query Document. If not configured, default value is: ApplicationRoot/Resource/Data/CalrivexQuery/Id.iwbx.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return GetFilePath(Id); }
            set { _filePath = value; }
        }

        private string GetFilePath(string id)
        {
            // An explicitly set path wins. Otherwise the path is built from Id under the
            // application base directory.
            if (!StringHelper.IsEmpty(_filePath))
            {
                return _filePath;
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource/Data/CalrivexQuery/" + id + ".iwbx");
        }

        /// <summary>
        ///     Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        protected string TableName { get; set; }

        /// <summary>
        ///     The encapsulated DataTable : myDataTable
        /// </summary>
        /// <value>My data table.</value>
        protected DataTable MyDataTable
        {
            get
            {
                // The table is read from the file once and kept, so edits stay in it. A file that
                // cannot be read leaves the query not opened.
                return _myDataTable ?? (_myDataTable = GetDataTable(FilePath));
            }
            set => _myDataTable = value;
        }

        private DataTable GetDataTable(string filePath)
        {
            var ds = XmlToData.CXmlFileToDataSet(filePath);
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        ///     CalrivexDataColumn Encapsulation of DataColumn
        /// </summary>
        /// <value>The columns.</value>
        private Hashtable Columns { get; set; }

        /// <summary>
        ///     CurrentDataRow = myDataTable.DefaultView[CurrentIndex].Row.
        /// </summary>
        /// <value>The index of the current.</value>
        protected int CurrentIndex { get; set; }

        /// <summary>
        ///     CustomDefaultColumns
        /// </summary>
        /// <value>The custom default columns.</value>
        private string CustomDefaultColumns { get; set; }

        /// <summary>
        ///     CustomDefaultValues
        /// </summary>
        /// <value>The custom default values.</value>
        private string CustomDefaultValues { get; set; }

        /// <summary>
        ///     Gets or sets the last record identifier.
        /// </summary>
        /// <value>The last record identifier.</value>
        protected int LastRecordId { get; set; }

        /// <summary>
        ///     SortString of Calrivex Query
        /// </summary>
        /// <value>The sort string.</value>
        public string SortString { get; set; }

        /// <summary>
        ///     DataTable.Rows Encapsulation
        /// </summary>
        public DataRowCollection Rows => MyDataTable.Rows;

        /// <summary>
        ///     Gets the current row.
        /// </summary>
        /// <value>The current row.</value>
        public DataRow CurrentRow
        {
            get
            {
                // CurrentIndex indexes DefaultView, not Rows, so any sort or filter on the view
                // changes which row an index refers to.
                if (CurrentIndex != -1 && MyDataTable != null && CurrentIndex < MyDataTable.DefaultView.Count)
                {
                    return MyDataTable.DefaultView[CurrentIndex].Row;
                }
                return null;
            }
        }

        /// <summary>
        ///     MyDataTable
        /// </summary>
        /// <value>The current table.</value>
        public DataTable CurrentTable => MyDataTable;

        /// <summary>
        ///     Gets a value indicating whether this instance is new row.
        /// </summary>
        /// <value><c>true</c> if this instance is new row; otherwise, <c>false</c>.</value>
        public bool IsNewRow
        {
            get
            {
                var isNewRow = false;

                if (CurrentRow != null)
                {
                    isNewRow = CurrentRow.RowState == DataRowState.Added;
                }

                return isNewRow;
            }
        }

        /// <summary>
        ///     Whether the table is opened
        /// </summary>
        /// <value><c>true</c> if this instance is opened; otherwise, <c>false</c>.</value>
        public bool IsOpened => MyDataTable != null;

        /// <summary>
        ///     Gets the cur columns.
        /// </summary>
        /// <value>The cur columns.</value>
        public DataColumnCollection CurColumns => MyDataTable.Columns;

        /// <summary>
        ///     Gets the calrivex columns.
        /// </summary>
        /// <value>The calrivex columns.</value>
        public ArrayList CalrivexColumns
        {
            get
            {
                var ptColumns = new ArrayList();
                var iColCount = MyDataTable.Columns.Count;

                for (var iCol = 0; iCol < iColCount; iCol++)
                {
                    var sColName = StringHelper.UAndT(MyDataTable.Columns[iCol].ColumnName);
                    // Only columns with an entry in the map are listed, in table column order.
                    if (CalrivexDataColumns.ContainsKey(sColName))
                    {
                        ptColumns.Add(CalrivexDataColumns[sColName]);
                    }
                }
                return ptColumns;
            }
        }


        /// <summary>
        ///     Gets the calrivex data columns.
        /// </summary>
        /// <value>The calrivex data columns.</value>
        public Hashtable CalrivexDataColumns
        {
            get
            {
                if (MyDataTable != null && Columns == null)
                {
                    // The map is built once and cached until Columns is reset to null. Keys are
                    // upper-cased names. Each value is a column definition holding the column's
                    // id, caption and data type.
                    Columns = new Hashtable();
                    var iColCount = MyDataTable.Columns.Count;

                    for (var iCol = 0; iCol < iColCount; iCol++)
                    {
                        var sColName = MyDataTable.Columns[iCol].ColumnName;
                        var ptColumn = new CalrivexDataColumn();
                        ptColumn.Set(cn.ColumnId, sColName);
                        ptColumn.Set(cn.ColumnName, MyDataTable.Columns[iCol].Caption);
                        ptColumn.Set(cn.DataType, CalrivexDataType.GetCalrivexDataTypeByType(MyDataTable.Columns[iCol].DataType).TypeString);
                        if (ptColumn != null)
                        {
                            Columns.Add(sColName.ToUpper(), ptColumn);
                        }
                    }
                }
                return Columns;
            }
        }

        /// <summary>
        ///     Get: Total Page Count; Set: PageNo.
        /// </summary>
        /// <value>The page count.</value>
        public int PageCount
        {
            get
            {
                // Initialise the no. of pages
                var iPageCount = RecCount / RecordsPerPage;

                // if was remainder then add one page
                if (RecCount % RecordsPerPage != 0)
                {
                    iPageCount++;
                }
                return iPageCount;
            }
        }

        /// <summary>
        ///     Gets or sets the page no.
        /// </summary>
        /// <value>The page no.</value>
        public int PageNo
        {
            // Integer division is used. RecNo 23 at 10 per page gives page 3. RecNo -1 (no current
            // row) gives -1 / 10 = 0, so page 1.
            get => (RecNo / RecordsPerPage) + 1;
            set
            {
                if (value > 0)
                {
                    // ussed when setting in a brand new table with no records
                    var recindex = ((value - 1) * RecordsPerPage) + 1;
                    if (recindex > RecCount)
                    {
                        recindex = RecCount;
                    }
                    var orgrec = RecNo;
                    Go(recindex - 1);
                    // RowIndexInPage is evaluated against the new page. If the record that was
                    // current before still lies on it, the cursor returns to that record instead
                    // of staying on the page's first row.
                    if (RowIndexInPage(orgrec) != -1)
                    {
                        Go(orgrec);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the rec count.
        /// </summary>
        /// <value>The rec count.</value>
        public int RecCount
        {
            get
            {
                if (MyDataTable != null)
                {
                    return MyDataTable.DefaultView.Count;
                }
                // -1 means no table is present. This is distinct from 0, which means an open but
                // empty or fully filtered view.
                return -1;
            }
        }

        /// <summary>
        ///     Gets or sets the index of the rec.
        /// </summary>
        /// <value>The index of the rec.</value>
        public int RecNo
        {
            get
            {
                // Both sides of the non-short-circuit | are always evaluated. Any index outside
                // 0..RecCount-1 reports as -1.
                if ((CurrentIndex < 0) | (CurrentIndex >= RecCount))
                {
                    return -1;
                }
                return CurrentIndex;
            }
            set => Go(value);
        }

        /// <summary>
        ///     Gets the identifier of the record (in cloned case).
        /// </summary>
        /// <value>The record identifier.</value>
        public int RecordId
        {
            get
            {
                var iRecordId = -1;
                var currentRow = CurrentRow;
                if (currentRow != null)
                {
                    if (MyDataTable.Columns.Contains("RecordId"))
                    {
                        var oRecordId = currentRow["RecordId"];
                        if (!(oRecordId is DBNull))
                        {
                            // The unboxing cast requires the column to hold Int32. Any other
                            // stored type throws InvalidCastException.
                            iRecordId = (int) oRecordId;
                        }
                    }
                }
                return iRecordId;
            }
        }

        /// <summary>
        ///     Gets or sets the records per page.
        /// </summary>
        /// <value>The records per page.</value>
        public int RecordsPerPage { get; set; }

        /// <summary>
        ///     AddCurrentRowFrom : Add the datarow of select query with copying from source select query.
        /// </summary>
        /// <param name="poSource">Source query.</param>
        /// <returns>The row.</returns>
        public virtual DataRow AddCurrentRowFrom(CalrivexQuery poSource)
        {
            var row = MyDataTable.NewRow();
            // The row must be in the table before GoTo, because GoTo searches DefaultView for it.
            MyDataTable.Rows.Add(row);

            GoTo(row);

            ReplaceCurrentRow(poSource.CurrentRow);
            return row;
        }

        /// <summary>
        ///     MoveFirst
        /// </summary>
        /// <returns>The current row.</returns>
        public DataRow MoveFirst()
        {
            if (CurrentIndex != 0)
            {
                CurrentIndex = 0;
            }

            return CurrentRow;
        }

        /// <summary>
        ///     MoveLast
        /// </summary>
        /// <returns>The current row.</returns>
        public DataRow MoveLast()
        {
            if (CurrentIndex != MyDataTable.DefaultView.Count - 1)
            {
                CurrentIndex = MyDataTable.DefaultView.Count - 1;
            }

            return CurrentRow;
        }

        /// <summary>
        ///     MoveNext
        /// </summary>
        /// <returns>The current row.</returns>
        public DataRow MoveNext()
        {
            if (CurrentIndex < MyDataTable.DefaultView.Count - 1)
            {
                CurrentIndex++;
            }

            return CurrentRow;
        }

        /// <summary>
        ///     MovePrev
        /// </summary>
        /// <returns>The current row.</returns>
        public DataRow MovePrev()
        {
            if (CurrentIndex > 0)
            {
                CurrentIndex--;
            }

            return CurrentRow;
        }

        /// <summary>
        ///     NewRow
        /// </summary>
        /// <returns>The row.</returns>
        public virtual DataRow NewRow()
        {
            var wrkRow = MyDataTable.NewRow();
            MyDataTable.Rows.Add(wrkRow);

            // With the index at -1, RecNo is -1, so GoTo skips its shortcut and scans the view. If
            // a filter hides the new row, no match is found and the index stays -1.
            CurrentIndex = -1; //Force Refresh
            GoTo(wrkRow);

            return wrkRow;
        }

        /// <summary>
        ///     NewRowFrom : create newrow by copying from other datarow
        /// </summary>
        /// <param name="poDr">Datarow of other query.</param>
        /// <returns>The row.</returns>
        public DataRow NewRowFrom(DataRow poDr)
        {
            var insertedDr = MyDataTable.NewRow();
            insertedDr.BeginEdit();
            // Target names are upper-cased and trimmed before the lookup in the source row.
            // Columns absent from the source keep the new row's defaults.
            foreach (DataColumn column in CurColumns)
            {
                var colName = column.ColumnName.Trim().ToUpper();
                if (poDr.Table.Columns.Contains(colName))
                {
                    insertedDr[colName] = poDr[colName];
                }
            }
            insertedDr.EndEdit();

            // The row is added only after EndEdit, so constraints are checked once against the
            // fully copied values.
            MyDataTable.Rows.Add(insertedDr);

            GoTo(insertedDr);
            return insertedDr;
        }

        /// <summary>
        ///     Get binary bytes from the current record's field value.
        /// </summary>
        /// <param name="pcFieldName">Field Name</param>
        /// <returns>The bytes.</returns>
        public byte[] GetBytes(string pcFieldName)
        {
            byte[] returnValue = null;
            if (CurColumns.Contains(pcFieldName))
            {
                var value = CurrentRow[pcFieldName];
                if (value != null && !(value is DBNull))
                {
                    // Binary data is stored as Base64 text (see SetBytes). A value that trims to
                    // empty gives null, not an empty array.
                    var base64String = GetString(pcFieldName);
                    if (base64String != "")
                    {
                        returnValue = Convert.FromBase64String(base64String);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        ///     GetDateTime
        /// </summary>
        /// <param name="pcFieldName">FieldName.</param>
        /// <returns>The date time.</returns>
        public DateTime GetDateTime(string pcFieldName)
        {
            return StringHelper.StrToDt(GetString(pcFieldName, CurrentRow));
        }

        /// <summary>
        ///     GetDecimal : translate value to decimal.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <returns>The decimal.</returns>
        public decimal GetDecimal(string pcFieldName)
        {
            return StringHelper.ValD(GetString(pcFieldName));
        }

        /// <summary>
        ///     Get the display string depending on data type of the field.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <returns>The display string.</returns>
        public string GetDisplayString(string pcFieldName)
        {
            var fieldValue = GetString(pcFieldName);
            var key = StringHelper.UAndT(pcFieldName);
            if (CalrivexDataColumns[key] != null)
            {
                var ptColumn = (CalrivexDataColumn) CalrivexDataColumns[key];
                if (ptColumn != null)
                {
                    fieldValue = ptColumn.GetDisplayString(fieldValue);
                }
            }
            return fieldValue;
        }

        /// <summary>
        ///     GetFieldValues : For Concate Columns
        /// </summary>
        /// <param name="pcFieldNames">Field Names.</param>
        /// <returns>The field values.</returns>
        public string GetFieldValues(string pcFieldNames)
        {
            return GetFieldValues(pcFieldNames, CurrentRow);
        }

        /// <summary>
        ///     GetFieldValues
        /// </summary>
        /// <param name="pcFieldNames">Field Names.</param>
        /// <param name="poDataRow">Data Row.</param>
        /// <returns>The field values.</returns>
        public string GetFieldValues(string pcFieldNames, DataRow poDataRow)
        {
            var fieldValues = "";
            var fieldNames = StringHelper.StrToArray(pcFieldNames, ",");

            foreach (string fieldName in fieldNames)
            {
                if (CurColumns.Contains(fieldName))
                {
                    fieldValues = StringHelper.AddStr(fieldValues, GetString(fieldName, poDataRow));
                }
                else
                {
                    fieldValues = StringHelper.AddStr(fieldValues, fieldName);
                }
            }
            return fieldValues;
        }

        /// <summary>
        ///     GetInt : value to Integer.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <returns>The int.</returns>
        public int GetInt(string pcFieldName)
        {
            return StringHelper.ValI(GetString(pcFieldName));
        }

        /// <summary>
        ///     Get DataColumn by column name.
        /// </summary>
        /// <param name="pcColumnName">Column Name.</param>
        /// <returns>The data column.</returns>
        public CalrivexDataColumn GetDataColumn(string pcColumnName)
        {
            CalrivexDataColumn poColumn = null;
            pcColumnName = StringHelper.UAndT(pcColumnName);
            if (CalrivexDataColumns.ContainsKey(pcColumnName))
            {
                poColumn = (CalrivexDataColumn) CalrivexDataColumns[pcColumnName];
            }
            return poColumn;
        }

        /// <summary>
        ///     GetValue : Get the Value from the current Row.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <returns>The string.</returns>
        public string GetString(string pcFieldName)
        {
            return GetString(pcFieldName, CurrentRow);
        }

        /// <summary>
        ///     GetValue : Get the Value from the Assigned Row.
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <param name="poDr">Data Row.</param>
        /// <returns>The string.</returns>
        public string GetString(string pcFieldName, DataRow poDr)
        {
            var lcValue = "";
            if (MyDataTable != null && MyDataTable.Columns.Contains(pcFieldName) && (poDr != null))
            {
                if (poDr[pcFieldName] is DateTime)
                {
                    try
                    {
                        var dt = (DateTime) poDr[pcFieldName];
                        // 1900-01-01 is treated as an empty date and returned as "". Any other
                        // date is formatted with the current culture's "G" pattern.
                        if (dt.Year != 1900 || dt.Month != 1 || dt.Day != 1)
                        {
                            return dt.ToString("G");
                        }
                        return "";
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }

                // For DBNull, ToString gives "", so null fields read as empty strings.
                return poDr[pcFieldName].ToString().Trim();
            }
            return lcValue;
        }

        /// <summary>
        ///     Get a decimal string with the required decimal digit
        /// </summary>
        /// <param name="pcFieldName">Field Name.</param>
        /// <param name="piDecimalDigit">Decimal Digit.</param>
        /// <returns>The string.</returns>
        public string GetString(string pcFieldName, int piDecimalDigit)
        {
            var sourceStr = GetString(pcFieldName);
            var value = StringHelper.ValD(sourceStr);

            // If the number does not read back as the same string, the source text is returned
            // untouched. This covers non-numeric text and values whose stored form differs from
            // the round-trip form.
            if (StringHelper.UAndT(value) != sourceStr)
            {
                return sourceStr;
            }

            // Example: "12.5" with 2 digits builds format "0.00" and returns "12.50". With 0
            // digits the format is "0." and no fractional digits are shown.
            var format = "0.";
            for (var i = 0; i < piDecimalDigit; i++)
            {
                format += "0";
            }

            return value.ToString(format);
        }

        /// <summary>
        ///     Get values from columns: pcCols.
        /// </summary>
        /// <param name="pcCols">column names.</param>
        /// <param name="poDr">DataRow.</param>
        /// <returns>The values by cols.</returns>
        public Hashtable GetValuesByCols(string pcCols, DataRow poDr)
        {
            var ht = new Hashtable();
            var arrayCols = StringHelper.StrToArray(pcCols, ",");
            for (var i = 0; i < arrayCols.Length; i++)
            {
                var col = arrayCols.GetValue(i).ToString().ToUpper().Trim();
                // Hashtable.Add throws ArgumentException if two listed names become the same after
                // upper-casing and trimming.
                ht.Add(col, poDr[col]);
            }

            return ht;
        }

        /// <summary>
        ///     Go a record by index no.
        /// </summary>
        /// <param name="recordNumber">Index No.</param>
        /// <returns>The current row.</returns>
        public DataRow Go(int recordNumber)
        {
            if (recordNumber != CurrentIndex)
            {
                CurrentIndex = recordNumber;
            }

            return CurrentRow;
        }

        /// <summary>
        ///     Go the position that record id: piRecordId.
        /// </summary>
        /// <param name="piRecordId">Record Id</param>
        /// <param name="plFireRecordMoveEvent">Fire Event.</param>
        /// <returns><c>true</c> if the record.</returns>
        public bool GoByRecordId(int piRecordId, bool plFireRecordMoveEvent)
        {
            var blGo = false;
            if (MyDataTable.Columns.Contains("RecordId"))
            {
                var oldRecNo = CurrentIndex;

                // The scan is linear over the visible rows. If no row matches, the previous index
                // is restored below.
                CurrentIndex = 0; //Force Refresh
                while (CurrentIndex < RecCount)
                {
                    if (RecordId == piRecordId)
                    {
                        blGo = true;
                        break;
                    }
                    CurrentIndex++;
                }
                if (!blGo)
                {
                    //If not found the specific query
                    CurrentIndex = oldRecNo;
                }
            }
            return blGo;
        }

        /// <summary>
        ///     GoTo the row : poDr.
        /// </summary>
        /// <param name="dr">The row.</param>
        public void GoTo(DataRow dr)
        {
            if (dr != null)
            {
                // If the current row is already dr, nothing moves. If dr is not visible in the
                // view, the index is left unchanged.
                if ((RecNo <= -1) || (MyDataTable.DefaultView[RecNo].Row != dr))
                {
                    for (var i = 0; i < RecCount; i++)
                    {
                        if (MyDataTable.DefaultView[i].Row == dr)
                        {
                            Go(i);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     GoToRecordByFieldsAndValues
        /// </summary>
        /// <param name="pcFields">Field Names.</param>
        /// <param name="pcValues">Field Values.</param>
        /// <returns><c>true</c> if the record.</returns>
        public bool GoToRecordByFieldsAndValues(string pcFields, string pcValues)
        {
            var oldRecNo = CurrentIndex;

            var found = false;
            // The scan starts at the first visible row. The return value is true whenever any row
            // matches, and the cursor stays on the first match.
            CurrentIndex = 0; //Force Refresh

            while (CurrentIndex < RecCount)
            {
                if (IsValuesMatch(CurrentRow, pcFields, pcValues))
                {
                    found = true;
                    break;
                }

                CurrentIndex++;
            }

            if (found)
            {
                if (CurrentIndex != oldRecNo)
                {
                    return true;
                }

                CurrentIndex = oldRecNo;
                return found;
            }

            CurrentIndex = oldRecNo;
            return found;
        }

        /// <summary>
        ///     GoToRecordByString
        /// </summary>
        /// <param name="pcStr">String.</param>
        /// <param name="pcColName">Col Name.</param>
        /// <returns>The current row.</returns>
        public DataRow GoToRecordByString(string pcStr, string pcColName)
        {
            var oldRecNo = CurrentIndex;
            pcStr = StringHelper.UAndT(pcStr);
            // The match is on a prefix after both sides go through UAndT. An empty search string
            // matches the first visible row.
            var matchLength = pcStr.Length;
            var found = false;
            if (CurColumns.Contains(pcColName))
            {
                CurrentIndex = 0; //Force Refresh
                while (CurrentIndex < RecCount)
                {
                    var lcValue = StringHelper.UAndT(CurrentRow[pcColName]);
                    if ((lcValue.Length >= matchLength) && (lcValue.Substring(0, matchLength) == pcStr))
                    {
                        found = true;
                        break;
                    }

                    CurrentIndex++;
                }
            }
            if (!found)
            {
                CurrentIndex = oldRecNo;
            }
            // The current row is returned whether or not a match was found. When nothing matched,
            // it is the row that was current before.
            return CurrentRow;
        }

        /// <summary>
        ///     GoToRecordInPage
        /// </summary>
        /// <param name="piRecordIndex">Record Index.</param>
        public void GoToRecordInPage(int piRecordIndex)
        {
            // An index outside 0..RecordsPerPage-1 is ignored. The computed record is clamped into
            // 0..RecCount-1, which gives -1 on an empty view.
            if ((piRecordIndex >= 0) && (piRecordIndex < RecordsPerPage))
            {
                var recordNo = (PageNo - 1) * RecordsPerPage + piRecordIndex;
                if (recordNo < 0)
                {
                    recordNo = 0;
                }
                if (recordNo >= RecCount)
                {
                    recordNo = RecCount - 1;
                }
                Go(recordNo);
            }
        }

        /// <summary>
        ///     IsDataValid
        /// </summary>
        /// <param name="pcColName">Col Name.</param>
        /// <param name="pcValue">Value.</param>
        /// <returns><c>true</c> if the specified pc value is data valid; otherwise, <c>false</c>.</returns>
        public bool IsDataValid(string pcColName, string pcValue)
        {
            var lsDataValid = true;
            var key = StringHelper.UAndT(pcColName);
            if (CalrivexDataColumns.ContainsKey(key))
            {
                var myColumn = (CalrivexDataColumn) CalrivexDataColumns[key];
                // A column with no definition accepts any value. Otherwise a value is invalid only
                // if TranslateValue throws.
                if (myColumn == null)
                {
                    return true;
                }

                var myDataType = myColumn.CalrivexDataType;

                try
                {
                    myDataType.TranslateValue(pcValue);
                }
                catch
                {
                    lsDataValid = false;
                }
            }

            return lsDataValid;
        }

        /// <summary>
        ///     IsValuesMatch
        /// </summary>
        /// <param name="poDr">Data Row.</param>
        /// <param name="poCriteria">Matching Criteria.</param>
        /// <returns><c>true</c> if [is values match] [the specified po dr]; otherwise, <c>false</c>.</returns>
        public bool IsValuesMatch(DataRow poDr, Hashtable poCriteria)
        {
            // Null or empty criteria match every row.
            if (poCriteria != null)
            {
                Array cols = new string[poCriteria.Count];

                poCriteria.Keys.CopyTo(cols, 0);

                for (var i = 0; i < cols.Length; i++)
                {
                    // Criteria keys are looked up by their UAndT form in both the column map and
                    // poCriteria, so poCriteria must hold keys already in that form. A column
                    // without a definition makes the row fail to match.
                    var lcCol = StringHelper.UAndT(cols.GetValue(i));
                    var dataColumn = (CalrivexDataColumn) CalrivexDataColumns[lcCol];
                    if ((dataColumn == null) || (dataColumn.CalrivexDataType.Compare(poDr[lcCol], poCriteria[lcCol]) != 0))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///     IsValuesMatch
        /// </summary>
        /// <param name="poDr">Data Row</param>
        /// <param name="pcFields">Field Names.</param>
        /// <param name="pcValues">Field Values.</param>
        /// <returns><c>true</c> if [is values match] [the specified po dr]; otherwise, <c>false</c>.</returns>
        public bool IsValuesMatch(DataRow poDr, string pcFields, string pcValues)
        {
            var lsMatch = true;
            var fields = StringHelper.StrToArray(pcFields, ",");
            var values = StringHelper.StrToArray(pcValues, ",");
            var calrivexCols = CalrivexDataColumns;

            for (var i = 0; i < fields.Length; i++)
            {
                var lcCol = StringHelper.UAndT(fields.GetValue(i));
                var lcValue = "";
                // Fields beyond the supplied values are compared against "". Values are split on
                // commas, so a value cannot itself contain a comma.
                if (i < values.Length)
                {
                    lcValue = values.GetValue(i).ToString();
                }

                if (calrivexCols.ContainsKey(lcCol))
                {
                    if (((CalrivexDataColumn) calrivexCols[lcCol]).CalrivexDataType.Compare(poDr[lcCol], lcValue) != 0)
                    {
                        lsMatch = false;
                    }
                }
                else
                {
                    // Without a column definition, the comparison falls back to the static
                    // comparer, with its arguments in the opposite order.
                    lsMatch = CalrivexDataType.CompareStatic(lcValue, poDr[lcCol]) == 0;
                }

                if (!lsMatch)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Replaces the current row.
        /// </summary>
        /// <param name="dr">The row.</param>
        public void ReplaceCurrentRow(DataRow dr)
        {
            var drThis = CurrentRow;
            if (drThis != null)
            {
                drThis.BeginEdit();
                foreach (DataColumn dc in MyDataTable.Columns)
                {
                    var colName = dc.ColumnName;
                    if (dr.Table.Columns.Contains(colName))
                    {
                        try
                        {
                            // Direct assignment is tried first. If the types differ and the
                            // assignment throws, the value goes through SetField as text, which
                            // converts it with the column's type and cascades to linked queries.
                            drThis[colName] = dr[colName];
                        }
                        catch (Exception)
                        {
                            SetField(colName, dr[colName].ToString());
                        }
                    }
                }

                drThis.EndEdit();
                // After an edit, the row may move in a sorted view, so the cursor is re-pointed at
                // it.
                GoTo(drThis);
            }
        }

        /// <summary>
        ///     ReplaceFieldValues
        /// </summary>
        /// <param name="pcFields">Field Names.</param>
        /// <param name="pcValues">Field Values.</param>
        public void ReplaceFieldValues(string pcFields, string pcValues)
        {
            var fields = StringHelper.StrToArray(pcFields, ",");
            var values = StringHelper.StrToArray(pcValues, ",");
            var drThis = CurrentRow;

            // If the field and value counts differ, nothing is written.
            if (fields.Length == values.Length)
            {
                if (drThis != null)
                {
                    drThis.BeginEdit();
                    for (var i = 0; i < fields.Length; i++)
                    {
                        var lcField = fields.GetValue(i).ToString().Trim();
                        SetField(lcField, values.GetValue(i).ToString());
                    }
                    drThis.EndEdit();
                }
            }
        }

        /// <summary>
        ///     Restore all records in the original condition.
        /// </summary>
        public void RestoreAllRows()
        {
            // Restore All Rows
            MyDataTable.RejectChanges();
            MoveFirst();
        }

        /// <summary>
        ///     Restore the record to its condition before the change.
        /// </summary>
        /// <returns><c>true</c> if the current row was successfully restored, <c>false</c> otherwise.</returns>
        public bool RestoreCurrentRow()
        {
            var currentRow = CurrentRow;

            if (currentRow != null)
            {
                // An added row has no original version to return to, so it is deleted outright.
                // Other rows revert to their original values.
                if (currentRow.RowState == DataRowState.Added)
                {
                    DeleteCurrentRow();
                }
                else
                {
                    currentRow.RejectChanges();
                }
            }
            // The method always returns true, including when there is no current row.
            return true;
        }

        /// <summary>
        ///     RowIndexInPage : The No. of the row in page.
        /// </summary>
        /// <param name="piRecNo">Record Number.</param>
        /// <returns>The index in page.</returns>
        public int RowIndexInPage(int piRecNo)
        {
            var index = -1;
            // Example: page 2 at 10 per page covers records 10..19. Record 13 gives 3, and a
            // record off the page gives -1. End is clamped to the last record on a short last
            // page.
            var start = (PageNo - 1) * RecordsPerPage;
            var end = PageNo * RecordsPerPage - 1;
            if (end >= RecCount)
            {
                end = RecCount - 1;
            }
            if ((piRecNo >= start) && (piRecNo <= end))
            {
                index = piRecNo - start;
            }
            return index;
        }

        /// <summary>
        ///     SetBytes from bytes.
        /// </summary>
        /// <param name="pcColName">Column Name.</param>
        /// <param name="poBytes">Bytes.</param>
        public virtual void SetBytes(string pcColName, byte[] poBytes)
        {
            if (CurColumns.Contains(pcColName) && CurrentRow != null)
            {
                CurrentRow.BeginEdit();
                if (poBytes != null)
                {
                    // Bytes are stored as Base64 text, so the column must accept a string. Null
                    // stores DBNull.
                    var base64String = Convert.ToBase64String(poBytes, 0, poBytes.Length);
                    CurrentRow[pcColName] = base64String;
                }
                else
                {
                    CurrentRow[pcColName] = DBNull.Value;
                }
                CurrentRow.EndEdit();
            }
        }

        /// <summary>
        ///     SetCustomDefault
        /// </summary>
        /// <param name="pcColumns">Col Names.</param>
        /// <param name="pcValues">Col Values.</param>
        public void SetCustomDefault(string pcColumns, string pcValues)
        {
            CustomDefaultColumns = pcColumns;
            CustomDefaultValues = pcValues;
        }

        /// <summary>
        ///     SetField
        /// </summary>
        /// <param name="pcColName">Col Name.</param>
        /// <param name="pcValue">Col Value.</param>
        public virtual void SetField(string pcColName, string pcValue)
        {
            SetField(pcColName, pcValue, true);
        }

        /// <summary>
        ///     SetField
        /// </summary>
        /// <param name="pcColName">Col Name.</param>
        /// <param name="pcValue">Col Value.</param>
        /// <param name="plFireFieldChangedEvent"></param>
        public virtual void SetField(string pcColName, string pcValue, bool plFireFieldChangedEvent)
        {
            pcColName = StringHelper.UAndT(pcColName);

            var currentRow = CurrentRow;

            if (currentRow != null)
            {
                var lcOldValue = currentRow[pcColName].ToString().Trim();

                bool lsFieldNoChanged;
                if (CalrivexDataColumns.ContainsKey(pcColName))
                {
                    lsFieldNoChanged = ((CalrivexDataColumn) CalrivexDataColumns[pcColName]).CalrivexDataType.Compare(pcValue,
                                           lcOldValue) == 0;
                }
                else
                {
                    lsFieldNoChanged = (pcValue.Trim() == lcOldValue);
                }

                // A write is skipped when the typed comparison finds the value unchanged, except
                // when the field is DBNull. This lets an empty or equal value still replace a
                // null.
                if (!lsFieldNoChanged || currentRow[pcColName] == DBNull.Value)
                {
                    if (IsDataValid(pcColName, pcValue))
                    {
                        SetField(pcColName, pcValue, currentRow);

                        // Changing a sort column can move the row within DefaultView, so the
                        // cursor follows the row, not the index.
                        if (CurrentRow != currentRow)
                        {
                            GoTo(currentRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     SetField
        /// </summary>
        /// <param name="pcColName">Column Name.</param>
        /// <param name="pcValue">Value.</param>
        /// <param name="poDataRow">Data Row.</param>
        public virtual void SetField(string pcColName, string pcValue, DataRow poDataRow)
        {
            if (poDataRow.Table.Columns.Contains(pcColName))
            {
                var dataColumn = poDataRow.Table.Columns[pcColName];
                // A MaxLength of -1 means no limit. Longer text is silently cut, for example to 10
                // characters when MaxLength is 10.
                if ((dataColumn.MaxLength >= 0) && (dataColumn.MaxLength < pcValue.Length))
                {
                    pcValue = pcValue.Substring(0, dataColumn.MaxLength);
                }
                // The type is taken from this query's own columns even when poDataRow belongs to
                // another table with the same column name.
                var dataType = CalrivexDataType.GetCalrivexDataTypeByType(CurColumns[pcColName].DataType);
                var lcOldValue = GetString(pcColName, poDataRow);
                // Linked queries are cascaded before the write, while the old value is still
                // readable from the row.
                CascadeValuesToChild(poDataRow, pcColName, pcValue, lcOldValue);
                poDataRow.BeginEdit();
                poDataRow[pcColName] = dataType.TranslateValue(pcValue);
                poDataRow.EndEdit();
            }
        }

        /// <summary>
        ///     SetNextLocalId : Set the next local Id (IRECNO)
        /// </summary>
        private void SetNextLocalId()
        {
            // Max is taken over all rows in the table, not just the filtered view, so new numbers
            // follow the highest existing one. An empty or all-null column gives 1.
            var moResult = MyDataTable.Compute("Max(IRECNO)", "");
            if (moResult is DBNull)
            {
                moResult = 0;
            }
            // The cast requires IRECNO to be Int32, as AddLocalIdentity creates it. Change events
            // are not requested.
            SetField("IRECNO", (((int) moResult) + 1).ToString(), false);
        }

        /// <summary>
        ///     SortBy
        /// </summary>
        /// <param name="pcSort">Expression.</param>
        public void SortBy(string pcSort)
        {
            // Any exception here is swallowed, and SortBy returns without reporting it.
            try
            {
                if (MyDataTable != null)
                {
                    var lnRow = -1;
                    SortString = pcSort;
                    var currentRow = CurrentRow;
                    // The sort is applied to the view first so that the current row's position
                    // under the new order can be found before the table is rebuilt.
                    MyDataTable.DefaultView.Sort = pcSort;
                    if (currentRow != null)
                    {
                        GoTo(currentRow);
                        lnRow = RecNo;
                    }

                    // The rebuild makes the physical Rows order match the sort. The view sort is
                    // then cleared, so DefaultView and Rows agree and CurrentIndex means the same
                    // thing in both. The copy keeps the data while Rows is emptied.
                    var dtClone = MyDataTable.Copy();
                    MyDataTable.Rows.Clear();
                    MyDataTable.DefaultView.Sort = "";
                    var dvWorkTable = new DataView(dtClone, "", pcSort, DataViewRowState.CurrentRows);

                    foreach (DataRowView drv in dvWorkTable)
                    {
                        // ImportRow keeps each row's RowState and original values, so added and
                        // modified rows still save as before.
                        MyDataTable.ImportRow(drv.Row);
                    }

                    // Deleted rows are left out of the CurrentRows view, so they are re-imported
                    // separately after all live rows. This keeps pending deletions in the table.
                    var dvWorkTable1 = new DataView(dtClone, "", pcSort, DataViewRowState.Deleted);

                    foreach (DataRowView drv in dvWorkTable1)
                    {
                        MyDataTable.ImportRow(drv.Row);
                    }

                    // lnRow was read while the view was sorted, so it equals the row's position in
                    // the rebuilt table. It is -1 when there was no current row.
                    CurrentIndex = lnRow;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     SortBy
        /// </summary>
        /// <param name="pcColumnId">Col Id.</param>
        /// <param name="plAscending">Order By Ascending or not.</param>
        public void SortBy(string pcColumnId, bool plAscending)
        {
            var sortString = pcColumnId + (plAscending ? " asc" : " desc");
            SortBy(sortString);
        }

        /// <summary>
        ///     PageFirst
        /// </summary>
        public void PageFirst()
        {
            PageNo = 1;
        }

        /// <summary>
        ///     PageLast
        /// </summary>
        public void PageLast()
        {
            PageNo = PageCount;
        }

        /// <summary>
        ///     PageNext
        /// </summary>
        public void PageNext()
        {
            PageNo++;
        }

        /// <summary>
        ///     PagePrev
        /// </summary>
        public void PagePrev()
        {
            PageNo--;
        }

        /// <summary>
        ///     AddLocalBal : Add a quantity column To work with source Qty Field.
        /// </summary>
        /// <param name="pcSourceQtyField">pcSourceQty Field.</param>
        public void AddLocalBal(string pcSourceQtyField)
        {
            AddLocalBal(pcSourceQtyField, "IRECNO");
        }

        /// <summary>
        ///     AddLocalBal : Work with specific columns.
        /// </summary>
        /// <param name="pcSourceQtyField">pcSourceQtyField.</param>
        /// <param name="pcTargetField">pcTargetField.</param>
        public void AddLocalBal(string pcSourceQtyField, string pcTargetField)
        {
            if (IsOpened)
            {
                MyDataTable.Columns.Add(pcTargetField, typeof(decimal)).Caption = "Local Bal";
                // Clearing the cached column map makes the next lookup rebuild it, so the new
                // column gets an entry.
                Columns = null;
                var oldRec = CurrentIndex;
                CurrentIndex = 0;
                while (CurrentIndex < RecCount)
                {
                    // The source value is copied as text, once for each visible row. Filtered-out
                    // rows keep DBNull.
                    SetField(pcTargetField, GetString(pcSourceQtyField), false);
                    CurrentIndex++;
                }
                CurrentIndex = oldRec;
            }
        }

        /// <summary>
        ///     AddLocalIdentity : Add a local ID column and Valid all records with the their Id.
        /// </summary>
        public void AddLocalIdentity()
        {
            if (IsOpened)
            {
                MyDataTable.Columns.Add("IRECNO", typeof(int));
                Columns = null;
                var oldRec = CurrentIndex;
                CurrentIndex = 0;
                while (CurrentIndex < RecCount)
                {
                    // Rows are numbered in current view order. Because Max is taken over the
                    // table, visible rows get 1..n on a freshly added column.
                    SetNextLocalId();
                    CurrentIndex++;
                }
                CurrentIndex = oldRec;
            }
        }

        /// <summary>
        ///     AddPk
        /// </summary>
        /// <param name="pcFields">Field Names.</param>
        public void AddPk(string pcFields)
        {
            // The constraint is named "PrimaryKey", so a second call leaves the existing key
            // unchanged.
            if ((MyDataTable != null) && (!MyDataTable.Constraints.Contains("PrimaryKey")))
            {
                var field = StringHelper.StrToArray(pcFields, ",");
                Array cols = Array.CreateInstance(typeof(DataColumn), field.Length);

                var i = 0;
                foreach (string lcField in field)
                {
                    // A name that is not a column yields a null entry, and adding the constraint
                    // then fails.
                    cols.SetValue(MyDataTable.Columns[lcField], i++);
                }
                MyDataTable.Constraints.Add("PrimaryKey", (DataColumn[]) cols, true);
            }
        }

        /// <summary>
        ///     ApplyCustomDefaults
        /// </summary>
        protected virtual void ApplyCustomDefaults()
        {
            ReplaceFieldValues(CustomDefaultColumns, CustomDefaultValues);
        }

        /// <summary>
        ///     AddLinkQuery : field changes of this query cascade to the link's child query.
        /// </summary>
        /// <param name="poLinkQuery">Link to the child query.</param>
        public void AddLinkQuery(CalrivexLinkQuery poLinkQuery)
        {
            LinkQueries.Add(poLinkQuery);
        }

        private void CascadeValuesToChild(DataRow poParentRow, string pcColumn, string pcNewValue, string pcOldValue)
        {
            foreach (CalrivexLinkQuery liwbQuery in LinkQueries)
            {
                liwbQuery.CascadeFieldValues(this, poParentRow, pcColumn, pcNewValue, pcOldValue);
            }
        }

        /// <summary>
        ///     ClearEnvironment
        /// </summary>
        protected virtual void ClearEnvironment()
        {
            CurrentIndex = -1;
            CustomDefaultColumns = "";
            CustomDefaultValues = "";
        }

        /// <summary>
        ///     CloneFrom
        /// </summary>
        /// <param name="poSource">Source Query.</param>
        public virtual void CloneFrom(CalrivexQuery poSource)
        {
            // Clone copies the schema only, with no rows.
            MyDataTable = poSource.CurrentTable.Clone();
            MyDataTable.Constraints.Clear();
            // The random name keeps the clone's table name distinct from the source's.
            MyDataTable.TableName = "T" + StringHelper.GetRandom();
        }

        /// <summary>
        ///     Close
        /// </summary>
        public void Close()
        {
            ClearEnvironment();
            if (CurrentTable != null)
            {
                // Once the field is null, the next table access reads from FilePath again.
                MyDataTable = null;
            }
        }

        /// <summary>
        ///     Columns Changed
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        protected void ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
        }

        /// <summary>
        ///     Compute
        /// </summary>
        /// <param name="pcAggrFunction">Aggrgation Function.</param>
        /// <param name="pcExpr">Expression.</param>
        /// <param name="pcCriteria">Criteria.</param>
        /// <returns>The computed result, or the exception if the computation failed.</returns>
        public object Compute(string pcAggrFunction, string pcExpr, string pcCriteria)
        {
            object loResult = null;
            try
            {
                // The expression is placed in a temporary computed decimal column, because
                // DataTable.Compute aggregates only a column name.
                CurColumns.Add("ABCDEFGHIJKLMNOPQRSTUVWXYZ", typeof(decimal), pcExpr);
                loResult = CurrentTable.Compute(pcAggrFunction + "(ABCDEFGHIJKLMNOPQRSTUVWXYZ)", pcCriteria);
                CurColumns.Remove("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            }
            catch (Exception e)
            {
                // Failures are returned, not thrown, so callers must check whether the result is
                // an Exception. The temporary column is dropped so later calls can add it again.
                loResult = e;
                if (CurColumns.Contains("ABCDEFGHIJKLMNOPQRSTUVWXYZ")) CurColumns.Remove("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            }

            return loResult;
        }

        /// <summary>
        ///     CopyRow : Copy the current row data row.
        /// </summary>
        /// <returns>The row.</returns>
        public virtual DataRow CopyRow()
        {
            var source = CurrentRow;
            DataRow dr = null;

            if (source != null)
            {
                dr = MyDataTable.NewRow();
                dr.BeginEdit();
                foreach (DataColumn column in MyDataTable.Columns)
                {
                    var columnName = column.ColumnName;
                    // The copy is added to the table, but the cursor does not move to it.
                    dr[columnName] = source[columnName];
                }
                dr.EndEdit();
                MyDataTable.Rows.Add(dr);
                MarkNewRowRecordId(dr);
            }

            return dr;
        }

        /// <summary>
        ///     Mark the new row's record id for the clone query.
        /// </summary>
        /// <param name="poRow">Source Row</param>
        protected void MarkNewRowRecordId(DataRow poRow)
        {
            if ((poRow != null) && MyDataTable.Columns.Contains("RecordId"))
            {
                // LastRecordId starts at 0, so the first marked row gets 1, and each later row
                // gets the next number.
                poRow["RecordId"] = ++LastRecordId;
            }
        }

        /// <summary>
        ///     CreateFrom
        /// </summary>
        /// <param name="poDataColumns">IwnDataColumns.</param>
        public void CreateFrom(ArrayList poDataColumns)
        {
            MyDataTable = new DataTable(TableName);
            // Each DataColumn must not already belong to another table, or Columns.Add throws.
            foreach (DataColumn column in poDataColumns)
            {
                MyDataTable.Columns.Add(column);
            }
        }

        /// <summary>
        ///     Delete All Records
        /// </summary>
        public void DeleteAllRecord()
        {
            // Deleted rows leave the default view, so RecCount falls with each pass, and the loop
            // always removes the first visible row.
            while (RecCount > 0)
            {
                MoveFirst();
                DeleteCurrentRow();
            }
        }

        /// <summary>
        ///     DeleteCurrentRow
        /// </summary>
        /// <returns>The row.</returns>
        public virtual DataRow DeleteCurrentRow()
        {
            var currentRow = CurrentRow;

            // Added rows have no stored original, so they are removed outright. Other rows are
            // only marked Deleted so that the deletion is kept for a later save.
            if (currentRow.RowState == DataRowState.Added)
            {
                MyDataTable.Rows.Remove(currentRow);
            }
            else
            {
                currentRow.Delete();
            }

            // After a removal, the same index now points at the following row, or past the end.
            currentRow = CurrentRow; // Refresh

            if (currentRow != null)
            {
                if (currentRow.RowState == DataRowState.Deleted)
                {
                    currentRow = MoveNext();
                }
            }
            else
            {
                currentRow = MoveLast();
            }

            // An empty view leaves no current row.
            if (CurrentIndex >= RecCount)
            {
                CurrentIndex = -1;
            }

            return currentRow;
        }

        /// <summary>
        ///     FilterBy : Set Filter Criteria
        /// </summary>
        /// <param name="pcExpression">Expression.</param>
        public void FilterBy(string pcExpression)
        {
            // The filter changes RecCount and what each index refers to. CurrentIndex is not
            // adjusted.
            MyDataTable.DefaultView.RowFilter = pcExpression;
        }

        /// <summary>
        ///     SaveToXml : Save the Query Result to Xml File.
        /// </summary>
        /// <param name="dt"></param>
        public virtual void SaveToXml(DataTable dt)
        {
            DataToXml.CDataToXmlFile(dt, FilePath);
        }

        public virtual void SaveToXml()
        {
            DataToXml.CDataToXmlFile(MyDataTable, FilePath);
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="CalrivexQuery" /> class.
        /// </summary>
        ~CalrivexQuery()
        {
        }

        #region "Enum & Delegates"

        protected delegate void EvDictionaryChanged(Dictionary<string, object> dictionary);

        #endregion
    }
}
