/*
 * Tests ZipTxtImporter. The path overload of ZipStream yields the inner zips by name. Their values
 * go back into the other overload as Base64 strings, which yields the GB2312 text files. GetJArray
 * turns a named file into rows with properties a0, a1 and so on, whatever the case of the name. It
 * returns true even when the file is missing or empty and reports that only in msg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExportAccountBRAMEREX;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRAMEREX.Tests
{
    public class ZipTxtImporterTests
    {
        [Fact]
        public void Reads_a_zip_by_path_then_an_inner_zip_from_Base64_as_GB2312_text()
        {
            Assert.True(ZipTxtImporter.ZipStream(Path.Combine(AppContext.BaseDirectory, "TestData", "sample_years.zip"), out string msg, out Dictionary<string, string> zips), msg);
            Assert.Equal(new[] { "book_2022.zip", "book_2023.zip" }, zips.Keys);
            Assert.True(ZipTxtImporter.ZipStream(zips["book_2023.zip"], out msg, out List<TxtContentModel> txts), msg);
            Assert.Equal(10, txts.Count);
            Assert.StartsWith("1001\t库存现金\t1\t", txts.Single(t => t.fileName == "KJKM.TXT").content);
            // Any case of the name finds the file.
            Assert.True(ZipTxtImporter.GetJArray(txts, "kmye.txt", out JArray jar, out msg));
            Assert.Equal(8, jar.Count);
            Assert.Equal("1001|03", jar[0]["a0"] + "|" + jar[0]["a15"]);
        }

        [Fact]
        public void Unreadable_input_returns_false_with_the_message()
        {
            Assert.False(ZipTxtImporter.ZipStream("no-such.zip", out string msg, out Dictionary<string, string> _));
            Assert.Contains("no-such.zip", msg);
            Assert.False(ZipTxtImporter.ZipStream("@@@@", out msg, out List<TxtContentModel> _));
            Assert.NotEqual("", msg);
        }

        [Theory]
        [InlineData("A.TXT", "x", "文件名不存在", "")]
        [InlineData("B.TXT", "", "文件为空", "")]
        [InlineData("b.txt", "\"1001\"\t\"库存现金\"\r\n\n2\r\n", "", "1001|库存现金,2")]
        public void GetJArray_gives_a0_a1_per_line_without_quotes_and_CR(string name, string content, string message, string rows)
        {
            var txts = new List<TxtContentModel> { new TxtContentModel { fileName = "B.TXT", content = content } };
            Assert.True(ZipTxtImporter.GetJArray(txts, name, out JArray jar, out string msg));
            Assert.Equal(message, msg);
            // Each row's values are joined with "|" and rows with ",". The blank "\n" line yields
            // no row and the quotes are dropped, so the content gives "1001|库存现金,2".
            Assert.Equal(rows, string.Join(",", jar.Select(r => string.Join("|", ((JObject)r).PropertyValues()))));
        }
    }
}
