/*
 * Opens an .xlsx file on disk as an XSSFWorkbook through an OPC package. It tries three ways in
 * turn: by path, through a read-only FileStream, and from the file's bytes in memory. The opened
 * package is passed back by reference so the caller can close it. A separate routine searches the
 * raw bytes for the content-types entry name with a plain byte-pattern search and writes
 * everything from that point on to a temporary .xlsx file.
 */
using System;
using System.IO;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.OpenXml4Net.OPC;

namespace ExportAccountSaaS
{
    public class NPOIOPCReader
    {
        /// <summary>
        /// OPC直接读取方式
        /// </summary>
        /// <param name="filePath">Excel文件路径</param>
        /// <param name="pkg">打开的OPC包</param>
        /// <returns>读取的工作簿</returns>
        public XSSFWorkbook ReadExcelWithOPC(string filePath,ref OPCPackage pkg)
        {
            try
            {
                // 打开OPC包
                Console.WriteLine("方法1：使用OPCPackage.Open...");
                pkg = OPCPackage.Open(filePath);
                return new XSSFWorkbook(pkg);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"方法1失败: {ex.Message}");
                // 按路径打开的包占用文件，先关闭
                if (pkg != null) pkg.Revert();
                try
                {
                    // 尝试2：使用FileStream
                    Console.WriteLine("方法2：使用FileStream + OPCPackage...");
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        pkg = OPCPackage.Open(fs);
                        return new XSSFWorkbook(pkg);
                    }
                }
                catch (Exception ex2)
                {
                    Console.WriteLine($"方法2失败: {ex2.Message}");
                    // 方法3：使用MemoryStream读取
                    Console.WriteLine("方法3：使用MemoryStream + OPCPackage...");
                    // Exceptions from this last attempt are not caught here and pass to the
                    // caller.
                    return ReadWithMemoryStream(filePath, ref pkg);
                }
            }
        }

        /// <summary>
        /// 使用MemoryStream读取
        /// </summary>
        private XSSFWorkbook ReadWithMemoryStream(string filePath, ref OPCPackage pkg)
        {
            byte[] fileData = File.ReadAllBytes(filePath);

            using (MemoryStream ms = new MemoryStream(fileData))
            {
                pkg = OPCPackage.Open(ms);
                return new XSSFWorkbook(pkg);
            }
        }

        /// <summary>
        /// 尝试修复损坏的OPC包
        /// </summary>
        private string RepairOPCPackage(string filePath)
        {
            // 简单的修复思路：检查ZIP文件结构
            byte[] zipData = File.ReadAllBytes(filePath);

            // 查找[Content_Types].xml
            string targetFile = "[Content_Types].xml";
            byte[] targetBytes = Encoding.UTF8.GetBytes(targetFile);

            // 简单的查找
            int position = FindBytes(zipData, targetBytes);
            // FindBytes returns -1 when there is no match, and a match at offset 0 is also
            // rejected by this test. Example: a match at offset 30 drops the first 30 bytes and
            // writes the rest.
            if (position > 0)
            {
                Console.WriteLine($"找到[Content_Types].xml在位置: {position}");
                // 提取从该位置开始的数据
                byte[] repairedData = new byte[zipData.Length - position];
                Array.Copy(zipData, position, repairedData, 0, repairedData.Length);

                // The data goes to the temp file name with ".xlsx" appended, not to the file that
                // GetTempFileName itself creates.
                string tempFile = Path.GetTempFileName() + ".xlsx";
                File.WriteAllBytes(tempFile, repairedData);
                return tempFile;
            }

            throw new InvalidDataException("无法修复OPC包");
        }

        /// <summary>
        /// 查找字节序列
        /// </summary>
        private int FindBytes(byte[] source, byte[] pattern)
        {
            // Each start offset is compared byte by byte until the first mismatch; if the pattern
            // is longer than the source, the loop never runs and -1 is returned.
            for (int i = 0; i <= source.Length - pattern.Length; i++)
            {
                bool found = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (source[i + j] != pattern[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found) return i;
            }
            return -1;
        }


    }

}
