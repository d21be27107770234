/*
 * Turns a base64-encoded Excel workbook into a DataTable of strings, using the first sheet, a
 * header row for the column names, and the rows below it. ExcelReadBase64 first opens .xlsx data
 * in memory. If that fails, it writes the bytes to a dump file and passes the path to
 * NPOIOPCReader, then closes the returned package and deletes the dump in its finally block.
 * ExcelReadBase64_ follows the same reading steps but only tries the in-memory open. Both signal
 * failure by returning false instead of throwing.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.IO;

namespace ExportAccountSaaS
{
    public class ExcelOpt
    {
        //读取excel
        //suffix :xlsx ,xls
        public static Boolean ExcelReadBase64(string suffix, string base64String, out DataTable dt, int startLine = 0, int judgeCell = 0)//startLine 从0开始
        {
            // dt is replaced by a new table before any parsing, so on a false return the caller
            // gets whatever columns and rows were added before the error.
            dt = null;
            string dumpsPath = "";
            NPOI.OpenXml4Net.OPC.OPCPackage pkg = null;
            try
            {
                dt = new DataTable();

                byte[] bytes = Convert.FromBase64String(base64String);
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    IWorkbook wk = null;
                    if (suffix == "xlsx")
                    {
                        try
                        {
                            wk = new XSSFWorkbook(stream);
                        }
                        catch
                        {
                            // The dumps folder under the application base directory must already
                            // exist, because File.WriteAllBytes does not create it; that exception
                            // reaches the outer catch and yields false.
                            dumpsPath = AppDomain.CurrentDomain.BaseDirectory + "dumps\\" + DateTime.Now.ToString("MMddHHmmssfff") + ".xlsx";
                            File.WriteAllBytes(dumpsPath, bytes);
                            NPOIOPCReader reader = new NPOIOPCReader();
                            // pkg is filled by reference so the finally block can close the
                            // package the reader opened on the dump file before deleting it.
                            wk = reader.ReadExcelWithOPC(dumpsPath, ref pkg);
                        }
                    }
                    else if (suffix == "xls")
                    {
                        // Any suffix other than "xlsx" or "xls" leaves wk null, so the next line
                        // throws and the method returns false.
                        wk = new HSSFWorkbook(stream);
                    }

                    var sheet = wk.GetSheetAt(0); // 获取第一个sheet  
                    IFormulaEvaluator evaluator = wk.GetCreationHelper().CreateFormulaEvaluator();
                    var headerRow = sheet.GetRow(startLine);
                    // LastCellNum is one past the last cell index, so a header with cells A
                    // through D gives four columns; two header cells with the same text make
                    // Columns.Add throw and the method return false.
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        dt.Columns.Add(headerRow.GetCell(j) + "", typeof(string));
                    }
                    // Reading stops at the first row that is missing or blank in the judgeCell
                    // column, and later rows are ignored even if filled. Example: with startLine 0
                    // and judgeCell 0, rows 1 and 2 filled, row 3 blank in column A and row 4
                    // filled give two data rows.
                    for (int i = (startLine + 1); i <= sheet.LastRowNum; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row != null && row.GetCell(judgeCell) != null && !String.IsNullOrEmpty(row.GetCell(judgeCell) + ""))
                        {
                            var drr = dt.NewRow();
                            // Only as many cells as there are header columns are read, so cells to
                            // the right of the header's last cell are dropped.
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                if (row.GetCell(j) == null)
                                    drr[j] = "";//空字符串
                                else
                                    drr[j] = evaluator.EvaluateInCell(row.GetCell(j)) + "";//公式取计算值
                            }
                            dt.Rows.Add(drr);
                        }
                        else { break; }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (pkg != null)
                {
                    pkg.Close();//不然excel占用，导致本地无法删除（本地测试时） 
                }
                if (dumpsPath != "" && File.Exists(dumpsPath))
                    File.Delete(dumpsPath);
            }
        }
        /// <summary>
        /// Same steps as ExcelReadBase64 but with no fallback, so an .xlsx that XSSFWorkbook cannot
        /// open from the stream makes it return false.
        /// </summary>
        public static Boolean ExcelReadBase64_(string suffix, string base64String, out DataTable dt, int startLine = 0, int judgeCell = 0)//startLine 从0开始
        {
            dt = null;
           
            try
            {
                dt = new DataTable();
                IWorkbook wk = null;
                byte[] bytes = Convert.FromBase64String(base64String);
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    if (suffix == "xlsx")
                    {
                        wk = new XSSFWorkbook(stream);
                    }
                    else if (suffix == "xls")
                    {
                        wk = new HSSFWorkbook(stream);
                    }
                    var sheet = wk.GetSheetAt(0); // 获取第一个sheet  
                    IFormulaEvaluator evaluator = wk.GetCreationHelper().CreateFormulaEvaluator();
                    var headerRow = sheet.GetRow(startLine);
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        dt.Columns.Add(headerRow.GetCell(j) + "", typeof(string));
                    }
                    for (int i = (startLine + 1); i <= sheet.LastRowNum; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row != null && row.GetCell(judgeCell) != null && !String.IsNullOrEmpty(row.GetCell(judgeCell) + ""))
                        {
                            var drr = dt.NewRow();
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                if (row.GetCell(j) == null)
                                    drr[j] = "";//空字符串
                                else
                                    drr[j] = evaluator.EvaluateInCell(row.GetCell(j)) + "";//公式取计算值
                            }
                            dt.Rows.Add(drr);
                        }
                        else { break; }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
       
    }
}
