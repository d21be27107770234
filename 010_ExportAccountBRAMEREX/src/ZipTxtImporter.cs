/*
 * Reads ZIP archives with SharpZipLib one entry at a time into memory. From a file path, each
 * entry becomes a Base64 string keyed by its name; from a Base64 string, each entry becomes
 * GB2312-decoded text. GetJArray then picks one decoded text file from that list and turns each
 * tab-separated line into a JSON object. Every method catches exceptions, returns false and puts
 * the exception message in its out string.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ExportAccountBRAMEREX
{
    public class ZipTxtImporter
    {
        /// <summary>
        /// Two entries with the same name make Dictionary.Add throw, so the call returns false and
        /// zipList keeps only the entries read before the duplicate.
        /// </summary>
        public static bool ZipStream(string zipfilepath, out string outMsg, out Dictionary<string, string> zipList)
        {
            outMsg = "";
            zipList = new Dictionary<string, string>();
            try
            {

                using (ZipInputStream zipFile = new ZipInputStream(File.OpenRead(zipfilepath)))
                {


                    ZipEntry theEntry;
                    while ((theEntry = zipFile.GetNextEntry()) != null)
                    {
                        String contentBase64 = "";
                        using (MemoryStream mStream = new MemoryStream())
                        {
                            byte[] data = new byte[4096];
                            int size = 0;
                            // Read returns 0 at the end of the current entry, not of the whole
                            // archive, so this loop collects exactly one entry's bytes.
                            while ((size = zipFile.Read(data, 0, data.Length)) > 0)
                            {
                                mStream.Write(data, 0, size);
                            }
                            contentBase64 = Convert.ToBase64String(mStream.ToArray());
                            mStream.Close();
                        }
                        zipList.Add(theEntry.Name, contentBase64);

                    }
                    zipFile.IsStreamOwner = false;
                    zipFile.Close();

                }
                return true;
            }
            catch (Exception ex)
            {
                outMsg = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Overload that takes the archive itself as Base64 text; invalid Base64 throws in
        /// FromBase64String and becomes a false return.
        /// </summary>
        public static bool ZipStream(string base64String, out string outMsg, out List<TxtContentModel> txtList)
        {
            outMsg = "";
            txtList = new List<TxtContentModel>();
            try
            {
                byte[] arr = Convert.FromBase64String(base64String);
                using (MemoryStream input = new MemoryStream(arr))
                {
                    //创建解压缩流
                    using (ZipInputStream zipFile = new ZipInputStream(input))
                    {

                        ZipEntry theEntry;

                        while ((theEntry = zipFile.GetNextEntry()) != null)
                        {
                            string text = "";
                            using (MemoryStream mStream = new MemoryStream())
                            {
                                byte[] data = new byte[4096];
                                int size = 0;
                                while ((size = zipFile.Read(data, 0, data.Length)) > 0)
                                {
                                    mStream.Write(data, 0, size);
                                }
                                // Every entry is decoded as GB2312, whatever its actual encoding.
                                text = Encoding.GetEncoding("GB2312").GetString(mStream.ToArray());
                                mStream.Close();
                            }
                            txtList.Add(new TxtContentModel() { fileName = theEntry.Name, content = text });

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                outMsg = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// A missing or empty file still returns true with errorMsg set, so callers must check
        /// errorMsg as well as the result; false means an exception was caught.
        /// </summary>
        public static bool GetJArray(List<TxtContentModel> txtList, string fileName, out JArray jar,out string errorMsg)
        {
            jar = new JArray();
            errorMsg = "";
            try
            {
                // The name match ignores case by upper-casing both sides; if several entries
                // match, the first one wins.
                var fileModel = txtList.FirstOrDefault(x => x.fileName.ToUpper() == fileName.ToUpper());
                if(fileModel == null) {
                    errorMsg = "文件名不存在"; 
                    return true;
                }
                var rowsList = fileModel.rowsList;
                if(rowsList == null || rowsList.Count == 0)
                {
                    errorMsg = "文件为空";
                    return true;
                }
                foreach (var row in rowsList)
                {
                    JObject rowTemplate = new JObject();
                    for (int i = 0; i < row.Column.Length; i++)
                    {
                        // Keys follow column position, so the row "x\t\"y\"\r" becomes
                        // {"a0":"x","a1":"y"}; rows with different column counts get different
                        // numbers of keys.
                        var key = $"a{i}";

                        // Removing '\r' drops the CR that CRLF line endings leave after the split
                        // on '\n'; every double quote is removed, not only the surrounding ones.
                        rowTemplate.Add(key, row.Column[i].Replace("\"","").Replace("\r", ""));

                    }
                    jar.Add(rowTemplate);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }
    }
}
