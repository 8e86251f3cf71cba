/*
 * Tests the query, data-source, condition, XML-node and id types of the Calrivex namespaces. Most
 * tests build the same three-row orders table through Orders, then check both where the row cursor
 * sits and what it returns. The constructor fixes the thread culture so that number and date text
 * parses the same on any machine. Each instance saves into its own temporary folder, which Dispose
 * removes.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EldaRo.CalrivexBase;
using EldaRo.CalrivexDataQuery;
using Xunit;

namespace EldaRo.Tests
{
    public class DataQueryTests : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form gives each test instance a folder name without hyphens that no
        /// other run shares.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "eldaro-" + Guid.NewGuid().ToString("N"));

        public DataQueryTests()
        {
            // With the invariant culture, "1.5" parses with a dot, and expectations such as
            // "10.00" and "01/02/2024 00:00:00" do not shift with the machine's regional settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The recursive delete removes any saved files as well; the existence check covers
            // tests that never wrote anything.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>Orders B (2 x 1.5), A (5 x 2.25) and C (1 x 10), in that order.</summary>
        private CalrivexQuery Orders()
        {
            var query = new CalrivexQuery("Orders", Path.Combine(_folder, "data", "orders.xml"));
            // The Blob column is never filled in this loop, so it stays empty in all three rows
            // until a test sets it.
            query.CreateFrom(new ArrayList
            {
                new DataColumn("Code", typeof(string)), new DataColumn("Qty", typeof(int)),
                new DataColumn("Price", typeof(decimal)), new DataColumn("Day", typeof(DateTime)),
                new DataColumn("Blob", typeof(string))
            });
            // The rows are inserted out of alphabetical order (B, A, C) on purpose, so that
            // sorting by Code visibly changes the row positions.
            foreach (var row in new[] { "B,2,1.5,2024-01-02", "A,5,2.25,2024-01-01", "C,1,10,2024-01-03" })
            {
                var values = row.Split(',');
                query.NewRow();
                query.SetField("Code", values[0]);
                // The lower-case "qty" and the text "2" rely on field lookup ignoring case and on
                // the value being converted to the int column type, which the first test checks.
                query.SetField("qty", values[1]);
                query.SetField("Price", values[2]);
                query.SetField("Day", values[3]);
            }
            // The cursor is left on the last new row, C, which is what the first assertions read.
            return query;
        }

        private static string Codes(CalrivexQuery query)
        {
            // The table's default view is read rather than the raw rows, so the text follows any
            // sort or filter applied through the query.
            return string.Join(",", query.CurrentTable.DefaultView.Cast<DataRowView>().Select(r => r["Code"]));
        }

        [Fact]
        public void Fields_are_typed_and_the_cursor_moves()
        {
            var query = Orders();

            Assert.Equal(3, query.RecCount);
            Assert.Equal("C", query.GetString("Code"));
            Assert.Equal(typeof(int), query.CurrentRow["Qty"].GetType());
            Assert.Equal(10m, query.GetDecimal("Price"));
            // The second argument is the number of decimals: 10 becomes "10.00".
            Assert.Equal("10.00", query.GetString("Price", 2));
            Assert.Equal(new DateTime(2024, 1, 3), query.GetDateTime("Day"));
            Assert.Equal("B", query.MoveFirst()["Code"]);
            Assert.Equal("A", query.MoveNext()["Code"]);
            // Go takes a zero-based position, so 2 is the third row, C.
            Assert.Equal("C", query.Go(2)["Code"]);
            Assert.True(query.GoToRecordByFieldsAndValues("Code,Qty", "A,5"));
            Assert.Equal(1, query.RecNo);
            Assert.False(query.GoToRecordByFieldsAndValues("Code", "Z"));
            // "05" still finds Qty 5, so the match goes by the column's type and not by comparing
            // text.
            Assert.True(query.GoToRecordByFieldsAndValues("Qty", "05"));
            Assert.Equal("A", query.GetString("Code"));
            Assert.Equal("C", query.GoToRecordByString("c", "Code")["Code"]);
            // GoTo takes a DataRow; in insertion order, Rows[0] is B.
            query.GoTo(query.Rows[0]);
            Assert.Equal("B", query.GetString("Code"));
        }

        [Fact]
        public void Sorting_filtering_and_paging_follow_the_view()
        {
            var query = Orders();
            // The cursor is put on C before sorting, so the next assertions can show it follows
            // the row and not the position.
            query.Go(2);

            query.SortBy("Code", true);
            Assert.Equal("A,B,C", Codes(query));
            Assert.Equal("C", query.GetString("Code"));
            // After the sort, Rows follows the view, so index 0 is now A.
            Assert.Equal("A", query.Rows[0]["Code"]);

            query.RecordsPerPage = 2;
            // Three rows at two per page give two pages; C sits at view index 2, on page 2.
            Assert.Equal(2, query.PageCount);
            Assert.Equal(2, query.PageNo);
            query.PageFirst();
            Assert.Equal(0, query.RecNo);
            // Within page 1, record 1 is the second row of the sorted view, B.
            query.GoToRecordInPage(1);
            Assert.Equal("B", query.GetString("Code"));

            // The filter keeps B (Qty 2) and A (Qty 5) in the view.
            query.FilterBy("Qty > 1");
            Assert.Equal(2, query.RecCount);
            // Compute ignores the view filter: 2*1.5 + 5*2.25 + 1*10 = 3 + 11.25 + 10 = 24.25,
            // with C still counted.
            Assert.Equal(24.25m, query.Compute("Sum", "Qty*Price", ""));
            // An unknown column in the expression or in the filter gives back an Exception object
            // rather than throwing.
            Assert.IsAssignableFrom<Exception>(query.Compute("Sum", "Nothing*2", ""));
            Assert.IsAssignableFrom<Exception>(query.Compute("Sum", "Qty", "Nothing > 1"));
            // The sum over the whole table is 2 + 5 + 1 = 8, which again includes the filtered-out
            // row C.
            Assert.Equal(8m, query.Compute("Sum", "Qty", ""));
        }

        [Fact]
        public void Deleting_restoring_and_copying_rows()
        {
            var query = Orders();
            // Accepting changes gives the rows originals to restore to. It also means a deleted
            // row stays in the table marked Deleted instead of vanishing, as a deleted DataRow in
            // the Added state does.
            query.CurrentTable.AcceptChanges();

            query.MoveFirst();
            query.SetField("Code", "Z");
            query.RestoreCurrentRow();
            Assert.Equal("B", query.GetString("Code"));

            // Deleting B leaves two rows, and the cursor moves on to A.
            query.DeleteCurrentRow();
            Assert.Equal(2, query.RecCount);
            Assert.Equal("A", query.GetString("Code"));

            // CopyRow appends a copy of the current row, bringing the count back to three.
            var copy = query.CopyRow();
            Assert.Equal("A", copy["Code"]);
            Assert.Equal(3, query.RecCount);

            var other = Orders();
            other.MoveFirst();
            // The values come from another query's row (B, Qty 2); GetDecimal reads the int Qty as
            // 2m.
            query.NewRowFrom(other.CurrentRow);
            Assert.Equal("B", query.GetString("Code"));
            Assert.Equal(2m, query.GetDecimal("Qty"));

            // This deletes the row just added, which DataTable removes outright, so the count
            // drops from four to three. The earlier B row is still at index 0, marked Deleted.
            query.DeleteCurrentRow();
            Assert.Equal(3, query.RecCount);
            Assert.Equal(DataRowState.Deleted, query.CurrentTable.Rows[0].RowState);
        }

        [Fact]
        public void Local_columns_keys_bytes_and_replaced_values()
        {
            var query = Orders();

            query.AddLocalIdentity();
            // As asserted, Bal takes each row's Qty as a decimal: 2, 5 and 1, not a running total.
            query.AddLocalBal("Qty", "Bal");
            Assert.Equal(new object[] { 1, 2, 3 }, query.Rows.Cast<DataRow>().Select(r => r["IRECNO"]).ToArray());
            Assert.Equal(new object[] { 2m, 5m, 1m }, query.Rows.Cast<DataRow>().Select(r => r["Bal"]).ToArray());

            // The bytes round-trip even though Blob is a string column.
            query.SetBytes("Blob", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, query.GetBytes("Blob"));

            // Field names and values pair up by position: Qty becomes 9 and Price 9.5.
            query.ReplaceFieldValues("Qty,Price", "9,9.5");
            // There is one field but two values; the assertions show Qty keeps 9, so a count
            // mismatch changes nothing.
            query.ReplaceFieldValues("Qty", "1,2");
            Assert.Equal(9, query.GetInt("Qty"));
            Assert.Equal(9.5m, query.GetDecimal("Price"));

            query.AddPk("Code");
            var clone = new CalrivexQuery();
            clone.CloneFrom(query);
            // The clone is expected to carry the columns but not the primary key.
            Assert.Empty(clone.CurrentTable.PrimaryKey);
            // The cursor is still on C, so copying it would duplicate the new Code key.
            Assert.Throws<ConstraintException>(() => query.CopyRow());
        }

        [Fact]
        public void A_saved_query_reads_back_from_its_file_and_keeps_edits()
        {
            var saved = Orders();
            // Writes the table to FilePath, under this instance's data folder.
            saved.SaveToXml();

            var query = new CalrivexQuery("Orders", saved.FilePath);
            Assert.True(query.IsOpened);
            // Reopening by path keeps the insertion order B, A, C and restores the int and
            // DateTime column types from the file.
            Assert.Equal("B,A,C", Codes(query));
            Assert.Equal(typeof(int), query.CurColumns["Qty"].DataType);
            Assert.Equal(typeof(DateTime), query.CurColumns["Day"].DataType);
            query.MoveFirst();
            query.SetField("Code", "Q");
            Assert.Equal("Q", query.CurrentTable.Rows[0]["Code"]);

            // A path with no file gives an unopened query instead of an exception.
            Assert.False(new CalrivexQuery("None", Path.Combine(_folder, "none.xml")).IsOpened);
        }

        [Fact]
        public void Data_sources_convert_from_strings_and_nodes_and_save_their_query()
        {
            Assert.Equal(CalrivexDsSourceType.View, CalrivexDataSource.ConvertFrom("view,Orders").DataSourceType);
            // A source kind that is not recognised falls back to Table.
            Assert.Equal(CalrivexDsSourceType.Table, CalrivexDataSource.ConvertFrom("other,Orders").DataSourceType);
            // The test expects this three-part string to give no source at all.
            Assert.Null(CalrivexDataSource.ConvertFrom("QUERY,a,b"));

            var node = new CalrivexDataSource("D1", "Orders", "Q1", CalrivexDsSourceType.Query) { AutoOpen = true }.GetXmlNode();
            // Writing the source to XML and parsing it back keeps all five fields.
            var back = CalrivexDataSource.ConvertFrom(CalrivexXmlNode.ParseGenericXml(node.ToXmlString()));
            Assert.Equal("D1|Orders|Query|Q1|True", string.Join("|", back.DSId, back.DSName, back.DataSourceType, back.DataSourceId, back.AutoOpen));

            // A unique id keeps this source's file apart from other runs. The file is not under
            // _folder, so the finally block deletes it itself.
            var id = "Source" + Guid.NewGuid().ToString("N");
            var source = new CalrivexDataSource(CalrivexDsSourceType.Table, id);
            var data = source.GetData();
            try
            {
                // GetData keeps its query, so Data returns the same instance.
                Assert.Same(data, source.Data);
                Assert.False(data.IsOpened);
                data.CreateFrom(new ArrayList { new DataColumn("Code", typeof(string)) });
                data.NewRow();
                data.SetField("Code", "X1");
                source.SaveData();
                // A second source with the same type and id reads back the saved X1 row, which
                // shows SaveData persisted it.
                var reread = new CalrivexDataSource(CalrivexDsSourceType.Table, id).GetData();
                reread.MoveFirst();
                Assert.Equal("X1", reread.GetString("Code"));
            }
            finally
            {
                File.Delete(data.FilePath);
            }
        }

        [Fact]
        public void A_parent_field_change_cascades_to_matching_child_rows_only()
        {
            var parent = new CalrivexQuery();
            parent.CreateFrom(new ArrayList { new DataColumn("OrderNo", typeof(string)), new DataColumn("Status", typeof(string)) });
            var child = new CalrivexQuery();
            child.CreateFrom(new ArrayList { new DataColumn("OrderNo", typeof(string)), new DataColumn("LineStatus", typeof(string)) });
            foreach (var order in new[] { "A", "B" })
            {
                parent.NewRow();
                parent.SetField("OrderNo", order);
            }
            foreach (var order in new[] { "A", "B", "A" })
            {
                child.NewRow();
                child.SetField("OrderNo", order);
                child.SetField("LineStatus", "new");
            }
            // The first pair lists the fields to match (child OrderNo to parent OrderNo); the
            // second says which child field takes which parent value.
            parent.AddLinkQuery(new CalrivexLinkQuery("OrderNo=OrderNo", "LineStatus=Status", child));

            parent.MoveFirst();
            // Parent row A changes, so only child rows 0 and 2 (order A) take "shipped"; the B
            // line keeps "new".
            parent.SetField("Status", "shipped");

            Assert.Equal("shipped,new,shipped", string.Join(",", child.Rows.Cast<DataRow>().Select(r => r["LineStatus"])));
        }

        [Fact]
        public void Data_types_map_names_to_sql_and_clr_types_and_compare_values()
        {
            var integer = new CalrivexDataType("Integer");
            var numeric = new CalrivexDataType("Currency");
            var date = new CalrivexDataType("Datetime");
            var text = new CalrivexDataType("Character 20");

            // Currency maps to NUMERIC (18, 2) and "Character 20" carries its length into NCHAR
            // (20).
            Assert.Equal("INT|NUMERIC (18, 2)|DATETIME|NCHAR (20)", string.Join("|", integer.CreateStr, numeric.CreateStr, date.CreateStr, text.CreateStr));
            Assert.Equal(new[] { SqlDbType.Int, SqlDbType.Decimal, SqlDbType.DateTime, SqlDbType.NChar }, new[] { integer.SqlType, numeric.SqlType, date.SqlType, text.SqlType });
            Assert.Equal(new[] { typeof(int), typeof(decimal), typeof(DateTime), typeof(string) }, new[] { integer.CSharpType, numeric.CSharpType, date.CSharpType, text.CSharpType });
            // Image has an SQL form but no CLR type.
            Assert.Null(new CalrivexDataType("Image").CSharpType);
            // An unknown type name falls back to NCHAR (10).
            Assert.Equal("NCHAR (10)", new CalrivexDataType("Unknown").CreateStr);

            // Integers compare as numbers (10 > 9) while text compares as characters ("10" < "9").
            // The text comparison also ignores a leading space and case.
            Assert.True(integer.Compare("10", "9") > 0);
            Assert.True(text.Compare("10", "9") < 0);
            Assert.Equal(0, text.Compare(" abc", "ABC"));
            Assert.True(date.Compare("2024-01-02", "2024-01-01") > 0);

            // An integer value drops the fraction, so "12.5" becomes "12".
            Assert.Equal("12", integer.TranslateValue("12.5"));
            Assert.Equal("12.5", numeric.TranslateValue("12.5"));
            Assert.Equal("01/02/2024 00:00:00", date.TranslateValue("2024-01-02"));
            Assert.Equal("12", integer.GetDefaultSqlStr("12.5"));
            // Text defaults are wrapped in single quotes, with the embedded quote doubled.
            Assert.Equal("'O''Neil'", text.GetDefaultSqlStr("O'Neil"));
            Assert.Equal("Integer", CalrivexDataType.GetCalrivexDataTypeByType(typeof(long)).TypeString);
        }

        [Fact]
        public void Data_columns_load_a_definition_row_and_write_it_back()
        {
            var definitions = new DataTable();
            foreach (var name in new[] { cn.ColumnId, cn.ColumnName, cn.DataType, cn.ColumnNumber }) definitions.Columns.Add(name);
            definitions.Rows.Add("QTY", "Quantity", "Integer", "2");
            definitions.Rows.Add("PRICE", "Price", "Numeric", "3");

            var column = new CalrivexDataColumn();
            // The id is trimmed and matched without regard to case, so " price " finds the PRICE
            // row.
            Assert.True(column.loadFromTableById(definitions, " price "));
            // The type name comes back upper-cased, and IdName joins id and name with a colon.
            Assert.Equal("Price|3|NUMERIC|PRICE:Price", string.Join("|", column.ColumnName, column.ColumnNumber, column.CalrivexDataType.DataType, column.IdName.FullString));
            Assert.False(column.loadFromTableById(definitions, "none"));

            column.loadFromTableById(definitions, "PRICE");
            column["ColumnName"] = "Unit price";
            // Because a row with this id exists, that row is overwritten rather than a new one
            // added.
            column.addToTable(definitions);
            Assert.Equal("Unit price", definitions.Rows[1][cn.ColumnName]);

            // An extra table column with no matching value shows that writing still succeeds.
            definitions.Columns.Add("Width", typeof(int));
            var added = new CalrivexDataColumn();
            added.Set(cn.ColumnId, "NEW");
            added.addToTable(definitions);
            Assert.Equal(3, definitions.Rows.Count);
            // The new row gets an empty string for the data type that was never set.
            Assert.Equal("", definitions.Rows[2][cn.DataType]);
            // As asserted, the base name is the part after the double underscore.
            Assert.Equal("Column", CalrivexDataColumn.GetBaseColumn("XM_Query__Column"));
        }

        /// <summary>
        /// Two-character operators are read before one-character ones. "=&gt;" reads as "&gt;", a
        /// value starting "=*" becomes " like ", and a missing source leaves all three parts empty.
        /// </summary>
        [Theory]
        [InlineData("a>=5", "a", ">=", "5")]
        [InlineData("a<=5", "a", "<=", "5")]
        [InlineData("a!=5", "a", "!=", "5")]
        [InlineData("a=5", "a", "=", "5")]
        [InlineData("a>5", "a", ">", "5")]
        [InlineData("a=>5", "a", ">", "5")]
        [InlineData("a<5", "a", "<", "5")]
        [InlineData("a like b*", "a", " like ", "b*")]
        [InlineData("a=*x*", "a", " like ", "*x*")]
        [InlineData("=5", "", "", "")]
        public void Conditions_parse_each_operator(string text, string source, string op, string target)
        {
            var condition = Condition.ConvertFrom(text);

            Assert.Equal(new[] { source, op, target }, new[] { condition.Source, condition.Op, condition.Target });
            // Like conditions map back to the "[source]=[target]" form with the wildcard kept.
            if (op == " like ") Assert.Equal("[a]=[" + target + "]", condition.ToMappingString());
        }

        [Fact]
        public void Condition_mappings_become_mapping_and_condition_strings()
        {
            // "junk" has no operator and is dropped, which leaves two conditions.
            var conditions = Condition.ConditionMappingToArrayList("a=1,b>2,junk");

            Assert.Equal(2, conditions.Count);
            Assert.Equal("[[a]=[1]],[[b]=[>2]]", Condition.ConditionMappingListToMappingString(conditions));
            // Each part split on "and" is wrapped in its own parentheses.
            Assert.Equal("(a=1) and (b>2)", Condition.ConditionMappingToConditionString("a=1 and b>2"));
        }

        [Fact]
        public void Xml_nodes_parse_write_back_and_report_missing_children()
        {
            var root = CalrivexXmlNode.ParseGenericXml("<Root><A>1 ;lt; 2</A><B><C>c</C></B></Root>");

            // Child lookup ignores case, and the stored ";lt;" reads back as "<".
            Assert.Equal("1 < 2", root.GetChildValue("a"));
            Assert.Equal("c", root.GetChildNode("B").GetChildValue("C"));
            // Without the flag the value stays in its stored form, and elements are separated by
            // CRLF.
            Assert.Equal("<Root>\r\n<A>1 ;lt; 2</A>\r\n<B>\r\n<C>c</C>\r\n</B>\r\n</Root>", root.ToXmlString(false));
            Assert.Equal("1 < 2", CalrivexXmlNode.ParseGenericXml(root.ToXmlString(false)).GetChildValue("A"));
            Assert.Equal("1 < 2", CalrivexXmlNode.ParseGenericXml(root.ToXmlString()).GetChildValue("A"));

            var message = "";
            // With the last argument true, each missing name is appended to message, separated by
            // CRLF; the found A adds nothing.
            root.GetChildNode("Missing", ref message, true);
            root.GetChildNode("A", ref message, true);
            root.GetChildNode("Other", ref message, true);
            Assert.Equal("Missing\r\nOther", message);

            Assert.Null(CalrivexXmlNode.ParseGenericXml("<open>"));
            // Two nodes with the same name and value still do not count as equal.
            Assert.NotEqual(new CalrivexXmlNode("n", "v"), new CalrivexXmlNode("n", "v"));
        }

        [Fact]
        public void Variables_ids_parameters_and_id_names_read_their_strings()
        {
            // Only the leading digits of "12abc" are used, giving 12m; Variable2Str upper-cases
            // the name.
            var variable = CalrivexRtVariable.Str2Variable("qty:Integer:12abc");
            Assert.Equal(12m, variable.VarValue);
            Assert.Equal("[QTY:Integer:12]", CalrivexRtVariable.Variable2Str(variable));
            // An unset Datetime prints as empty text, while its VarValue is 1 January 1900.
            Assert.Equal("", new CalrivexRtVariable("d", "Datetime").GetStringValue());
            Assert.Equal("2024-02-29 00:00:00", new CalrivexRtVariable("d", "Datetime").SetValue("2024-02-29").GetStringValue());
            Assert.Equal(new DateTime(1900, 1, 1), new CalrivexRtVariable("d", "Datetime").VarValue);
            // The lower-case "date" is accepted and formats like Datetime.
            Assert.Equal("2024-02-29 00:00:00", new CalrivexRtVariable("d", "date").SetValue("2024-02-29").GetStringValue());

            var ids = new IdCollection();
            ids.Add(new CalrivexIdName("a1", "x"));
            ids.Add(new CalrivexIdName("B2", "y"));
            // Ids match after trimming and regardless of case; an index past the end gives null
            // rather than throwing.
            Assert.True(ids.Contains(" A1 "));
            Assert.Equal("y", ((CalrivexIdName)ids["b2"]).Name);
            Assert.Null(ids[5]);
            ids.Remove("A1");
            // After A1 is removed, b2 moves to index 0.
            Assert.Equal(0, ids.IndexOf("b2"));

            var parameter = new QueryParameter("h:Display:N:7");
            // The string is split on colons into id, name, mandatory flag and default; "N" means
            // not mandatory.
            Assert.Equal("h|Display|False|7", string.Join("|", parameter.Id, parameter.Name, parameter.IsMandatory, parameter.Default));
            Assert.Equal("h:Display:N:7", parameter.ToString());
            // With only an id, the name and default are empty and the parameter counts as
            // mandatory ("Y").
            Assert.Equal("only::Y:", new QueryParameter("only").ToString());

            var idName = CalrivexIdName.FromFullString("A01:Widget");
            Assert.Equal("A01:Widget", idName.FullString);
            Assert.True(idName.Equals("a01"));
            // Equality and hashing ignore case and a leading space, so the set finds " a01".
            Assert.Contains(new CalrivexIdName(" a01", "Widget"), new HashSet<CalrivexIdName> { idName });
        }
    }
}
