/*
 * Exercises the ToolCommon helpers: base64 uploads written under the application folder, image
 * compression, DataTable and XML conversion, JSON serialization and lookup, deep cloning and
 * base64 text, string, date and collection extensions, log4net logging with an ENGINE level and a
 * custom layout, and NPOI cell styles. Box is a small serializable sample used by the JSON and
 * cloning tests. Png builds in-memory images for the image tests. The invariant culture keeps
 * number and date text stable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using EldaRo.ToolCommon.FileHelpers;
using EldaRo.ToolCommon.LogHelpers;
using EldaRo.ToolCommon.StringModel;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace EldaRo.Tests
{
    /// <summary>
    /// The cloning test passes this type through both serializers, and they are expected to give
    /// null for a type such as Thread that is not marked Serializable.
    /// </summary>
    [Serializable]
    public class Box
    {
        public string Name { get; set; }
        /// <summary>
        /// The list exists from construction, so a nested initializer such as Items = { 1, 2 } adds
        /// to it instead of needing a new list.
        /// </summary>
        public List<int> Items { get; set; } = new List<int>();
    }

    public class HelperTests
    {
        /// <summary>
        /// The upload helpers return site paths beginning with "/". Appending such a path to this
        /// folder reaches the file on disk.
        /// </summary>
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public HelperTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Returns PNG bytes of a solid teal image of the given size. The Graphics is disposed
        /// before Save so the fill is finished when the bitmap is written.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.Teal);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void Uploads_write_under_the_application_folder_and_refuse_climbing_out()
        {
            // The GUID folder keeps each run apart. Base64ToFile takes a name, a folder and an
            // extension, and returns the site path of the written file.
            var sitePath = Convert.ToBase64String(new byte[] { 65, 66 }).Base64ToFile("note", "upload/" + Guid.NewGuid().ToString("N"), "txt");
            Assert.StartsWith("/upload/", sitePath);
            Assert.Equal("AB", File.ReadAllText(BaseDirectory + sitePath));
            sitePath.DeleteFile();
            Assert.False(File.Exists(BaseDirectory + sitePath));

            // A ".." in either the file name or the folder makes the helper return a string
            // starting "error@" instead of writing outside the folder.
            Assert.StartsWith("error@", "QUI=".Base64ToFile("../../escaped.txt", "upload"));
            Assert.StartsWith("error@", "QUI=".Base64ToFile("x.txt", "../outside"));

            var png = Convert.ToBase64String(Png(4, 4)).Base64ToPng("picture", "images");
            // The PNG helper names the file after the given name plus a dash and 16 digits.
            Assert.Matches("^/images/picture-[0-9]{16}\\.png$", png);
            using (var image = Image.FromFile(BaseDirectory + png)) Assert.Equal(4, image.Width);
            png.DeleteFile();
            // These bytes are not an image, so the PNG helper reports "error@".
            Assert.StartsWith("error@", "QUI=".Base64ToPng("bad"));
        }

        [Fact]
        public void Compressing_halves_an_image_or_copies_a_small_file()
        {
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var stream = new MemoryStream(Png(200, 120)))
            {
                // From a stream, the 200×120 image is halved to 100×60 and saved as JPEG whatever
                // the input format.
                Assert.True(stream.CompressImage(target, sfsc: false));
            }
            using (var image = Image.FromFile(target))
            {
                Assert.Equal(new Size(100, 60), image.Size);
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }

            // A 20×10 file is small enough that CompressImage copies it byte for byte instead of
            // re-encoding it.
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(source, Png(20, 10));
            Assert.True(source.CompressImage(target));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
            File.Delete(source);
            File.Delete(target);
        }

        [Fact]
        public void Tables_go_to_xml_text_and_back()
        {
            var table = new DataTable("T");
            table.Columns.Add("A");
            table.Columns.Add("N", typeof(int));
            table.Rows.Add("x", 1);
            table.Rows.Add("y", 2);

            // The XML starts at DocumentElement. CXmlToDataTable reads values back as text, so the
            // int column returns "1" rather than 1. CXmlToDataSet keeps the table name "T".
            var xml = table.ConvertDataTableToXML();
            Assert.StartsWith("<DocumentElement>", xml);
            Assert.Equal("y", xml.ConvertXMLToDataSet().Tables[0].Rows[1]["A"]);
            Assert.Equal("1", xml.CXmlToDataTable().Rows[0]["N"]);
            Assert.Equal(2, xml.CXmlToDataSet().Tables["T"].Rows.Count);
            // Malformed or empty XML gives null rather than an exception.
            Assert.Null("<broken".ConvertXMLToDataSet());
            Assert.Null("<broken".CXmlToDataSet());
            Assert.Null("".CXmlToDataSet());
        }

        [Fact]
        public void Json_helpers_serialize_parse_and_search()
        {
            var box = new Box { Name = "b", Items = { 1, 2 } };
            // Obj2String keeps the property names as they are. The camel-case variant lowers their
            // first letter.
            Assert.Equal("{\"Name\":\"b\",\"Items\":[1,2]}", box.Obj2String());
            Assert.Equal("{\"name\":\"b\",\"items\":[1,2]}", box.Obj2StringCamelCase());

            Assert.Equal(3, "{\"Name\":\"n\",\"Items\":[3]}".GetModel<Box>().Items[0]);
            // Empty or malformed JSON gives null for GetModel.
            Assert.Null("".GetModel<Box>());
            Assert.Null("{broken".GetModel<Box>());
            // With a key, GetObj reads that top-level property. Without one, it converts the whole
            // text.
            Assert.Equal("d", "{\"a\":{\"b\":5},\"c\":\"d\"}".GetObj<string>("c"));
            Assert.Equal(5, "{\"n\":5}".GetObj<int>("n"));
            Assert.Equal("n", "{\"Name\":\"n\"}".GetObj<Box>().Name);
            // GetResultModel returns "result" only when "success" is true. Passing false switches
            // to the PascalCase names "Success" and "Result".
            Assert.Equal("r", "{\"success\":true,\"result\":{\"Name\":\"r\"}}".GetResultModel<Box>().Name);
            Assert.Equal("R", "{\"Success\":true,\"Result\":{\"Name\":\"R\"}}".GetResultModel<Box>(false).Name);
            Assert.Null("{\"success\":false,\"result\":{\"Name\":\"r\"}}".GetResultModel<Box>());

            Assert.Equal("{\"root\":{\"a\":\"1\"}}", JsonObjectHelper.Xml2Json("<?xml version=\"1.0\"?><root><a>1</a></root>", "root"));
            Assert.Equal("<root><a>1</a></root>", JsonObjectHelper.Json2Xml("{\"root\":{\"a\":\"1\"}}"));
            var document = new XmlDocument();
            document.LoadXml("<r><a>1</a><b>2</b></r>");
            // On an XmlNode, Xml2Json keeps only the named child, dropping "a".
            Assert.Equal("{\"b\":\"2\"}", document.DocumentElement.Xml2Json("b"));

            // GetValue searches nested objects and lists and matches the key without regard to
            // case, so "key" finds "KEY". A missing key gives null.
            var data = "{\"x\":{\"list\":[{\"k\":1},{\"deep\":{\"KEY\":\"v\"}}]}}".GetObj<ExpandoObject>();
            Assert.Equal("v", (string)JsonObjectHelper.GetValue(data, "key"));
            Assert.Null(JsonObjectHelper.GetValue(data, "none"));
        }

        [Fact]
        public void Serializers_clone_deeply_and_base64_round_trips()
        {
            var box = new Box { Name = "b", Items = { 1 } };

            // Both DeepClone helpers must copy the list too, not just the object holding it.
            var first = EldaRo.ToolCommon.SerializeHelper.DeepClone(box);
            var second = EldaRo.ToolCommon.StringModel.SerializeHelper.DeepClone(box);
            Assert.NotSame(box.Items, first.Items);
            Assert.Equal("b1", first.Name + first.Items[0]);
            Assert.Equal("b1", second.Name + second.Items[0]);
            Assert.Null(EldaRo.ToolCommon.SerializeHelper.CalrivexSerialization(new Thread(() => { })));

            Assert.Equal("aMOpbGxv", "héllo".EncodeBase64());
            Assert.Equal("héllo", "aMOpbGxv".DecodeBase64());
            // Input that is not valid base64 comes back unchanged.
            Assert.Equal("!!", "!!".DecodeBase64());
        }

        [Fact]
        public void String_and_list_helpers()
        {
            // "a=1,b=2" parses into id/name pairs and is written back as "[[id]=[name]]" items.
            // Parsing that form again gives CalrivexIdName entries whose Name is the value.
            var mapping = StringHelper.MappingFromArrayList("a=1,b=2".MappingToArrayList());
            Assert.Equal("[[a]=[1]],[[b]=[2]]", mapping);
            Assert.Equal("2", ((EldaRo.CalrivexDataQuery.CalrivexIdName)mapping.MappingToArrayList()[1]).Name);
            // Commas inside brackets do not split. The brackets themselves are removed.
            Assert.Equal(new[] { "x,y", "z", "w" }, "[x,y],z,[w]".StrToArray());
            // ValD drops the thousands comma and the trailing text, giving 1234.5.
            Assert.Equal(1234.5m, "1,234.5x".ValD());
            // Under de-DE the comma is the decimal separator, yet "1.5" must still read as 1.5.
            // The culture is then restored for the later checks.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(1.5m, "1.5".ValD());
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("1", "x[1]y".SubstringSingle("[", "]"));
            Assert.Equal(new[] { "a", "b" }, "(a)(b)".SubstringMultiple("(", ")"));
            // ValI truncates toward zero: -7.9 becomes -7.
            Assert.Equal(-7, "-7.9".ValI());
            Assert.True("yes".StrToBool());
            Assert.False("no".StrToBool());
            // AddStr wraps each item in brackets and joins them with commas. MergeCriteriaMapping
            // turns a plain list into the same form before appending.
            Assert.Equal("[a],[b],[c]", "".AddStr("a").AddStr("b").AddStr("c"));
            Assert.Equal("[a],[b],[c]", "a,b".MergeCriteriaMapping("c"));
            Assert.Equal("2024-02-29 13:05:06", new DateTime(2024, 2, 29, 13, 5, 6).DtToStr());
            // Text that cannot be parsed as a date gives 1 January 1900.
            Assert.Equal(new DateTime(1900, 1, 1), "not a date".StrToDt());
            Assert.Equal(120, new DateTime(2024, 1, 1).GetTimeSpanMinute(new DateTime(2024, 1, 1, 2, 0, 0)));

            var boxes = new[] { new Box { Name = "a" }, new Box { Name = "a" }, new Box { Name = "b" } };
            Assert.Equal(2, boxes.CalrivexDistinct(b => b.Name).Count());
            // With false, MergeDictionary keeps the first dictionary's value for a duplicate key.
            // MergeHashtable takes the second one's value.
            Assert.Equal(1, new Dictionary<string, int> { { "a", 1 } }.MergeDictionary(new Dictionary<string, int> { { "a", 2 }, { "b", 3 } }, false)["a"]);
            Assert.Equal(2, new Hashtable { { "a", 1 } }.MergeHashtable(new Hashtable { { "a", 2 } })["a"]);

            var chinese = 6.GetRandomChinese();
            Assert.Equal(6, chinese.Length);
            // Every character must fall in the CJK Unified Ideographs block, U+4E00 to U+9FFF.
            Assert.All(chinese, c => Assert.InRange(c, '\u4e00', '\u9fff'));
        }

        [Fact]
        public void Logging_goes_through_log4net_with_the_engine_level_and_pattern()
        {
            // TestLog collects the logged events so the test can search them afterwards.
            TestLog.Start();
            LogHelper.LogWarn(typeof(HelperTests), "warned by the helper");
            var log = LogManager.GetLogger("EldaRo.Tests.Engine");
            ((Logger)log.Logger).Level = Level.All;
            log.Engine("engine message");

            var engineEvent = TestLog.Events.Single(e => e.RenderedMessage == "engine message");
            Assert.Equal("ENGINE", engineEvent.Level.Name);
            Assert.True(TestLog.Contains("warned by the helper"));

            // ActivateOptions must follow the ConversionPattern assignment for log4net to build
            // the pattern. %Engine renders the current process name.
            var layout = new CustomPatternLayout { ConversionPattern = "%Engine|%level|%message" };
            layout.ActivateOptions();
            var writer = new StringWriter();
            layout.Format(writer, engineEvent);
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().ProcessName + "|ENGINE|engine message", writer.ToString());
        }

        [Fact]
        public void Cell_styles_apply_the_default_and_given_keys_and_are_shared()
        {
            // The same checks run for both .xls (HSSF) and .xlsx (XSSF) workbooks.
            foreach (IWorkbook workbook in new IWorkbook[] { new HSSFWorkbook(), new XSSFWorkbook() })
            {
                var row = workbook.CreateSheet("s").CreateRow(0);
                var css = CellStyleCss.Instants;

                var plain = css.Css(row.CreateCell(0));
                var same = css.Css(row.CreateCell(1));
                // A style string is a series of "key:value;" pairs. Without one, a cell gets the
                // default: white solid fill, left and vertically centred alignment, text format
                // "@", and no wrap.
                var styled = css.Css(row.CreateCell(2), "bgc:Yellow;align:Center;warp:true;df:0.00;");

                // Cells with the same style text share one CellStyle in the workbook rather than
                // each getting a new one.
                Assert.Equal(plain.CellStyle.Index, same.CellStyle.Index);
                Assert.Equal(IndexedColors.White.Index, plain.CellStyle.FillForegroundColor);
                Assert.Equal(FillPattern.SolidForeground, plain.CellStyle.FillPattern);
                Assert.Equal(HorizontalAlignment.Left, plain.CellStyle.Alignment);
                Assert.Equal(VerticalAlignment.Center, plain.CellStyle.VerticalAlignment);
                Assert.Equal("@", plain.CellStyle.GetDataFormatString());
                Assert.False(plain.CellStyle.WrapText);

                Assert.Equal(IndexedColors.Yellow.Index, styled.CellStyle.FillForegroundColor);
                Assert.Equal(HorizontalAlignment.Center, styled.CellStyle.Alignment);
                Assert.True(styled.CellStyle.WrapText);
                Assert.Equal("0.00", styled.CellStyle.GetDataFormatString());
                // The same pairs given in a different order must find the same cached style.
                Assert.Equal(styled.CellStyle.Index, css.GetCssStyle(workbook, "df:0.00;warp:true;bgc:Yellow;align:Center;").Index);
                Assert.NotEqual(plain.CellStyle.Index, styled.CellStyle.Index);

                // The new default replaces the old one entirely rather than merging with it, so
                // the white solid fill is gone.
                css.SetDefaultStyle("align:Right;");
                var right = css.Css(row.CreateCell(3));
                Assert.Equal(HorizontalAlignment.Right, right.CellStyle.Alignment);
                Assert.Equal(FillPattern.NoFill, right.CellStyle.FillPattern);
            }
        }
    }
}
