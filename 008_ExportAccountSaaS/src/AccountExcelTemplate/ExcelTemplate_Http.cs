/*
 * Reads an Excel workbook of template sheets into string-only DataTables, then checks those tables
 * and adds derived values to them before an account-set import. ExcelRead returns one table per
 * sheet, keyed by sheet name. JYMB checks that exactly the four template sheets are present.
 * JYZTSZ checks the settings sheet, rewrites its build year-month as yyyyMM and builds a
 * level-to-code-length map. JYKJKM needs that map and the auxiliary table, and JYPZ needs the
 * rewritten year-month. Each public check returns false with a message in errMsg, which names a
 * sheet row or holds the text of any exception caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using System.IO;
using NPOI.XSSF.UserModel;
using System.Globalization;

namespace ExportAccountSaaS.AccountExcelTemplate
{
    /// <summary>
    /// Stateless static helpers: each method works only on the tables and dictionaries passed to
    /// it, and the checks report data faults through their return value and errMsg.
    /// </summary>
    class ExcelTemplate_Http
    {

        #region sheets数据抽取
        /// <summary>
        /// Opens the file with FileShare.ReadWrite so it can be read while another program has it
        /// open. The workbook class is chosen by the file name. Any exception, such as an unmatched
        /// extension leaving the workbook null or a sheet without its header row, makes the method
        /// return false while sheetsData keeps any sheets already read.
        /// </summary>
        public static bool ExcelRead(string fileName, out Dictionary<string, DataTable> sheetsData)
        {
            bool result = false;
            sheetsData = new Dictionary<string, DataTable>();
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    IWorkbook workbook = null;
                    // ".xlsx" is tested first because ".xls" is a substring of it. IndexOf > 0
                    // means a match at position 0 of the name is not counted.
                    if (fileName.IndexOf(".xlsx") > 0)
                    {
                        workbook = new XSSFWorkbook(fs);
                    }
                    else if (fileName.IndexOf(".xls") > 0)
                    {
                        workbook = new HSSFWorkbook(fs);
                    }
                    // One evaluator serves the whole workbook, so each formula cell read below is
                    // stored as its computed value rather than as its formula text.
                    IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                    for (int i = 0; i < workbook.NumberOfSheets; i++)
                    {
                        ISheet sheet = workbook.GetSheetAt(i);
                        //第一行标题行
                        DataTable dt = new DataTable();
                        string sheetName = sheet.SheetName;
                        int headRowNum = 0;//标题行
                        int bbdsNum = 0;//报表单上所占行数

                        // Sets the zero-based header row for each of the four template sheets: row
                        // 0 for the settings sheet, row 1 for the balance and auxiliary sheets,
                        // and row 2 for the voucher sheet. Any other sheet keeps row 0.
                        switch (sheetName)
                        {
                            case "账套设置":
                                headRowNum = 0;
                                bbdsNum = 0;

                                break;
                            case "科目余额表":
                                headRowNum = 1;
                                bbdsNum = 5;
                                break;
                            case "辅助核算":
                                headRowNum = 1;
                                bbdsNum = 1;
                                break;
                            case "凭证":
                                headRowNum = 2;
                                bbdsNum = 0;
                                break;
                            default:
                                break;
                        }
                        //标题
                        IRow headerRow = sheet.GetRow(headRowNum);

                        // Holds the last non-empty top-level caption so that it carries forward
                        // across the blank cells to the right of a merged caption.
                        string bbd = "";

                        // Every column is typed string, so all later checks parse text. A
                        // duplicate non-empty caption makes Columns.Add throw, and the whole read
                        // then returns false.
                        for (int j = 0; j < headerRow.LastCellNum; j++)
                        {
                            // The balance sheet has a two-row header. Wherever the lower row has
                            // text, the column is named top caption + "_" + lower caption. For
                            // example, a top cell "期初借方" merged over lower cells 数量, 原币金额 and 本币金额
                            // gives 期初借方_数量, 期初借方_原币金额 and 期初借方_本币金额, which are the names JYKMYE
                            // looks up.
                            if (sheetName == "科目余额表")
                            {
                                IRow headerRow2 = sheet.GetRow(headRowNum + 1);

                                if (!string.IsNullOrEmpty(headerRow2.GetCell(j) + ""))
                                {
                                    bbd = string.IsNullOrEmpty(headerRow.GetCell(j) + "") ? bbd : (headerRow.GetCell(j) + "");
                                    dt.Columns.Add((bbd + "_" + headerRow2.GetCell(j)), typeof(string));
                                    continue;
                                }
                            }
                            // Columns without a lower caption, and all columns of the other
                            // sheets, take the single header cell's text as their name.
                            dt.Columns.Add((headerRow.GetCell(j) + ""), typeof(string));
                        }

                        // Moves past the second header row of the balance sheet so that data
                        // starts on the row below it.
                        if (sheetName == "科目余额表") { headRowNum++; }

                        // Rows are read until the first null row or the first row whose cells
                        // under the header columns are all empty, so a blank line inside a sheet
                        // ends the data and anything after it is ignored.
                        for (int k = (headRowNum + 1); k <= sheet.LastRowNum; k++)
                        {
                            // Only cells under the header columns count when deciding whether the
                            // row is blank. Text further to the right does not keep the read
                            // going.
                            bool haveValue = false;
                            IRow row = sheet.GetRow(k);
                            if (row != null)
                            {
                                for (int l = 0; l < dt.Columns.Count; l++)
                                {
                                    if (row.GetCell(l) != null)
                                    {
                                        if (!string.IsNullOrEmpty(row.GetCell(l) + ""))
                                        {
                                            haveValue = true;
                                            break;
                                        }
                                    }
                                }
                                if (!haveValue)
                                {
                                    break;
                                }
                                DataRow dataRow = dt.NewRow();
                                for (int j = 0; j < dt.Columns.Count; j++)
                                {
                                    // A missing cell becomes an empty string, so every field holds
                                    // a string, never DBNull, for the Field<string> calls used
                                    // later.
                                    if (row.GetCell(j) == null) dataRow[j] = "";
                                    else dataRow[j] = evaluator.EvaluateInCell(row.GetCell(j)) + "";//公式取计算值
                                }
                                dt.Rows.Add(dataRow);
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Every sheet is stored under its name, including sheets outside the
                        // template. JYMB rejects those later.
                        sheetsData.Add(sheetName, dt);
                    }

                }
                // True is set only after every sheet has been read without an exception.
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        #region 各种类型校验
        /// <summary>
        /// 正整数
        /// </summary>
        private static bool JYNumbers(string s)
        {
            // Requires one or more digits with no sign, point or spaces. Leading zeros are
            // accepted.
            return System.Text.RegularExpressions.Regex.IsMatch(s, @"^\d+$");
        }
        /// <summary>
        /// 数字或字母
        /// </summary>
        private static bool JYNumbersOrLetter(string s)
        {
            // Only ASCII letters and digits pass, and the string must not be empty.
            return System.Text.RegularExpressions.Regex.IsMatch(s, @"^[0-9a-zA-Z]+$");
        }
        /// <summary>
        /// Accepts whatever int.TryParse accepts, including a sign, and rejects values outside the
        /// int range.
        /// </summary>
        private static bool JYInterger(string s)
        {
            int result;
            return int.TryParse(s, out result);
        }
        /// <summary>
        /// Zero passes. Negative values and values outside the int range fail.
        /// </summary>
        private static bool JYPositiveInterger(string s)
        {
            int result;
            return int.TryParse(s, out result) && result >= 0;
        }
        /// <summary>
        /// Parsing uses double.TryParse with the current culture.
        /// </summary>
        private static bool JYDouble(string s)
        {
            double result;
            return double.TryParse(s, out result);
        }
        /// <summary>
        /// Checks an amount or quantity string. On failure s is replaced with a reason suffix
        /// ("不合法" or "超长"), which callers append to their row message. Any column name containing
        /// 数量 allows 10 integer and 6 decimal characters; every other column allows 11 and 2.
        /// </summary>
        private static bool JYJESL(string colName, ref string s)
        {
            if (!JYDouble(s))
            {
                s = "不合法";
                return false;
            }

            int maxLength = 11;//整数位长度
            int minLength = 2;//小数位长度
            if (colName.Contains("数量"))//数量
            {
                maxLength = 10;
                minLength = 6;
            }
            // Lengths are counted on the text split at '.', so a leading minus sign counts toward
            // the integer part. "-12345678901" has 12 characters before any point and is reported
            // as "超长" under the 11-character limit.
            string[] limitLength = s.Split('.');
            if (limitLength[0].Length > maxLength)
            {
                s = "超长";
                return false;
            }
            if (limitLength.Length > 1)
            {
                if (limitLength[1].Length > minLength)
                {
                    s = "超长";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 借 贷
        /// </summary>
        private static bool JYKMFX(string kmfx)
        {
            if (!(new string[] { "借", "贷" }).Contains(kmfx))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The code must be all digits, and its length must equal one of the cumulative lengths in
        /// the map built by JYZTSZ. With levels 4-2-2 the allowed lengths are 4, 6 and 8, so
        /// "10010" fails the second test. As in JYJESL, s is replaced with the message text on
        /// failure.
        /// </summary>
        private static bool JYKMBM(Dictionary<int, int> kmlevelDic, ref string s)
        {
            if (!JYNumbers(s))
            {
                s = "科目编码不合法";
                return false;
            }
            if (!kmlevelDic.Values.Contains(s.Length))
            {
                s = "编码不符合科目编码规则设置";
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region 数据校验

        /// <summary>
        /// Dictionary keys are unique, so the count test together with the membership test means
        /// the workbook holds exactly the four template sheets, no more and no fewer.
        /// </summary>
        public static bool JYMB(Dictionary<string, DataTable> sheetDic, out string errMsg)
        {
            errMsg = "";
            List<string> sheets = new List<string> { "账套设置", "科目余额表", "辅助核算", "凭证" };
            if (sheetDic.Keys.Count != sheets.Count)
            {
                errMsg = "请上传模板文件";
                return false;
            }
            foreach (string name in sheetDic.Keys)
            {
                if (!sheets.Contains(name))
                {
                    errMsg = "请上传模板文件";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 账套设置
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="errMsg"></param>
        /// <param name="bmSzDic"></param>
        /// <returns></returns>
        public static bool JYZTSZ(ref DataTable dataTable, out string errMsg, out Dictionary<int, int> bmSzDic)
        {
            bool result = false;
            errMsg = "";
            bmSzDic = new Dictionary<int, int>();

            try
            {
                if (dataTable.Rows.Count < 4)
                {
                    errMsg = "请上传模板文件"; return false;
                }
                string bg_khmc = dataTable.Rows[0][1] + "";
                string bg_sh = dataTable.Rows[1][1] + "";
                string bg_jzny = dataTable.Rows[2][1] + "";
                string bg_kmbmsz = dataTable.Rows[3][1] + "";
                string bg_osHeaderText = "账套设置表";


                // Only rows 0 and 2 must have a value. The message uses that row's label without
                // its '*'.
                int[] list = new int[] { 0, 2 };
                foreach (int index in list)
                {
                    if (string.IsNullOrEmpty(dataTable.Rows[index][1] + ""))
                    {
                        errMsg = bg_osHeaderText + (dataTable.Rows[index][0] + "").Replace("*", "") + "不能为空";
                        return false;
                    }
                }
                //校验建账年月
                DateTime _jzny;
                // The year-month is accepted in the form yyyy年MM月 or yyyy年M月. A one-digit month
                // such as 3月 fails the first pattern and matches the second.
                if (!DateTime.TryParseExact(bg_jzny, "yyyy年MM月", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _jzny))
                {
                    if (!DateTime.TryParseExact(bg_jzny, "yyyy年M月", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _jzny))
                    {
                        errMsg = "账套设置表建账年月不合法"; return false;
                    }

                }
                // Writes the year-month back into the table as yyyyMM. JYPZ parses this form as
                // its jzny argument.
                dataTable.Rows[2][1] = _jzny.ToString("yyyyMM");

                //校验科目编码级次
                if (string.IsNullOrEmpty(bg_kmbmsz)) bg_kmbmsz = "4-2-2-2-2-2";

                // The setting must be digit groups joined by single hyphens, with no spaces or
                // trailing hyphen.
                if (!System.Text.RegularExpressions.Regex.IsMatch(bg_kmbmsz, @"^\d+(?:-\d+)*$"))
                {
                    errMsg = "账套设置表科目编码设置不合法"; return false;
                }
                string[] bmszlist = bg_kmbmsz.Split('-');
                int zt_km = 0;
                int zt_level = 1;
                // Adds up the level lengths. For example, 4-2-2-2-2-2 gives {1:4, 2:6, 3:8, 4:10,
                // 5:12, 6:14}. A zero level such as "4-0", or a group too large for int, is
                // rejected.
                foreach (string s in bmszlist)
                {
                    int itemLength = 0;
                    if (!int.TryParse(s, out itemLength) || itemLength <= 0)
                    {
                        errMsg = "账套设置表科目编码设置不合法"; return false;
                    }
                    zt_km += itemLength;
                    bmSzDic.Add(zt_level, zt_km);
                    zt_level++;
                }
                result = true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return result;
        }


        /// <summary>
        /// fzhslx supplies the allowed auxiliary type names through its values. index is the sheet
        /// row number of the first data row: the header is on the second sheet row, so data starts
        /// on row 3. A column missing from the table makes the indexer throw, and that message is
        /// returned.
        /// </summary>
        public static bool JYFZHS(Dictionary<string, string> fzhslx, DataTable dataTable, out string errMsg)
        {
            bool result = false;
            errMsg = "";
            try
            {
                string bg_osHeaderText = "辅助核算表";
                int index = 3;

                foreach (DataRow row in dataTable.Rows)
                {
                    string[] list = new string[] { "*辅助核算类型", "*辅助编码", "*辅助名称" };
                    foreach (string jy_item in list)
                    {
                        if (string.IsNullOrEmpty(row[jy_item] + ""))
                        {
                            errMsg = bg_osHeaderText + "第" + index + "行" + jy_item.Replace("*", "") + "不能为空";
                            return false;
                        }
                    }
                    if (!fzhslx.Values.Contains(row["*辅助核算类型"] + ""))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "辅助核算类型不合法";
                        return false;
                    }
                    if (!JYNumbers(row["*辅助编码"] + ""))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "辅助编码不合法";
                        return false;
                    }
                    if (!string.IsNullOrEmpty(row["税号"] + ""))
                    {
                        // The tax number is optional. When present it must be 15, 18 or 20
                        // characters long and use only letters and digits.
                        if (!(new int[] { 15, 18, 20 }).Contains((row["税号"] + "").Length) || !JYNumbersOrLetter(row["税号"] + ""))
                        {
                            errMsg = bg_osHeaderText + "第" + index + "行" + "税号必须为15、18、20位长度的数字或字母组合";
                            return false;
                        }
                    }

                    // The unit text is limited to 50 characters.
                    if (!string.IsNullOrEmpty(row["计量单位"] + "") && (row["计量单位"] + "").Length > 50)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "计量单位超长";
                        return false;
                    }
                    index++;
                }

                //辅助编码重复
                var rows = dataTable.AsEnumerable().Select((value, i) => new { value, index = i });
                // Duplicates are keyed by code and type together, so the same code may appear
                // under two types. Only the first duplicate group is reported, naming its first
                // and last rows. The zero-based positions plus 3 give sheet rows.
                var group = rows.GroupBy(x => new { hszbm = x.value.Field<string>("*辅助编码"), fzhslx = x.value.Field<string>("*辅助核算类型") })
         .Where(x => x.Count() > 1).FirstOrDefault();
                if (group != null)
                {
                    errMsg = string.Format("{0}第{1}行和第{3}行{2}",
                        bg_osHeaderText, group.FirstOrDefault().index + 3, "辅助编码重复", group.LastOrDefault().index + 3);
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Checks the balance table and the voucher table against the level map, the auxiliary
        /// table and each other, then builds titleTable with one row per subject code. Both tables
        /// gain derived columns in place. The voucher table's 计量单位 and 外币币种 columns are also
        /// renamed, so this method must run once per pair of tables. Only one of the two tables may
        /// be empty.
        /// </summary>
        public static bool JYKJKM(Dictionary<int, int> kmlevelDic, DataTable fzhsTable,
            ref DataTable kmyeTable, ref DataTable pzTable, out DataTable titleTable, out string errMsg)
        {
            bool result = false;
            errMsg = "";
            titleTable = new DataTable();
            try
            {
                if (kmyeTable.Rows.Count == 0 && pzTable.Rows.Count == 0) { errMsg = "上传数据为空"; return false; }

                //判断科目和辅助核算的联系是否正确
                var fzhslx = fzhsTable.AsEnumerable().GroupBy(x => x.Field<string>("*辅助核算类型"));


                #region 数据格式校验
                // The same row checks run on the balance table first and then on the voucher
                // table. The key is the table name used in messages.
                Dictionary<string, DataTable> kjkmDic = new Dictionary<string, DataTable>();
                kjkmDic.Add("科目余额表", kmyeTable);
                kjkmDic.Add("凭证表", pzTable);
                foreach (KeyValuePair<string, DataTable> item in kjkmDic)
                {
                    string jzdmc = item.Key;
                    DataTable dtTable = item.Value;
                    // Adds the derived columns (level, parent code, leaf flag, auxiliary lists),
                    // which the checks below read.
                    if (!AddTitleColTable(kmlevelDic, jzdmc, ref dtTable, out errMsg))
                    {
                        return false;
                    }
                    // Both sheets have their first data row on sheet row 4.
                    int index = 4;//标题行+1
                    foreach (DataRow row in dtTable.Rows)
                    {
                        // AddTitleColTable marks every row as a leaf. A row becomes non-leaf when
                        // any row in the same table names its code as parent. The whole table is
                        // scanned, so row order does not matter.
                        if (dtTable.AsEnumerable().Select(x => x.Field<string>("上级科目编码")).Contains(row["*科目编码"] + ""))
                        {
                            row["是否叶子"] = "N";
                        }
                        string[] colList = new string[] { "*科目编码", "*科目名称", "*科目类别", "*科目方向" };
                        foreach (string colItem in colList)
                        {
                            if (string.IsNullOrEmpty(row[colItem] + ""))
                            {
                                errMsg = jzdmc + "第" + index + "行" + colItem.Replace("*", "") + "不能为空";
                                return false;
                            }
                        }
                        //科目编码
                        string kmbm = row["*科目编码"] + "";
                        // JYKMBM runs before the level is used below, so a code whose length fits
                        // no level is rejected here. This comes before its level of 0 could make
                        // the parent lookup meaningless.
                        if (!JYKMBM(kmlevelDic, ref kmbm))
                        {
                            errMsg = jzdmc + "第" + index + "行" + kmbm;
                            return false;
                        }
                        //科目方向
                        if (!JYKMFX(row["*科目方向"] + ""))
                        {
                            errMsg = jzdmc + "第" + index + "行" + "科目方向不合法";
                            return false;
                        }
                        //级次>1 跟上级科目比较 比较方式
                        if (int.Parse(row["科目级次"] + "") > 1)
                        {
                            //上级
                            DataRow parentRow = dtTable.AsEnumerable().Where(x => x.Field<string>("*科目编码") + "" == row["上级科目编码"] + "").FirstOrDefault();
                            if (parentRow != null)
                            {
                                foreach (string sjbmcolItem in new string[] { "*科目类别", "数量核算", "外币核算" })
                                {
                                    if (sjbmcolItem.Contains("数量核算") || sjbmcolItem.Contains("外币核算"))
                                    {
                                        if (string.IsNullOrEmpty(parentRow[sjbmcolItem] + "")) continue;
                                    }
                                    if (row[sjbmcolItem] + "" != parentRow[sjbmcolItem] + "")
                                    {
                                        errMsg = jzdmc + "第" + index + "行与上级" + sjbmcolItem.Replace("*", "") + "不一致";
                                        return false;
                                    }
                                }
                            }
                        }

                        //辅助核算信息
                        string[] colCodeList = new string[] { "客户编码", "供应商编码", "部门编码", "员工编码", "项目编码", "存货编码" };
                        // Each filled auxiliary code column is matched to the type group whose
                        // name is contained in the column name. If the types include 客户, for
                        // example, 客户编码 looks up codes of type 客户. Either a missing type or a
                        // missing code gives the same "不存在" message.
                        for (int i = 0; i < colCodeList.Length; i++)
                        {
                            string fzcol = colCodeList[i];
                            if (!string.IsNullOrEmpty(row[fzcol] + ""))
                            {
                                var tempGroup = fzhslx.Where(x => fzcol.Contains(x.Key)).FirstOrDefault();
                                if (tempGroup == null)
                                {
                                    errMsg = jzdmc + "第" + index + "行" + fzcol + "不存在";
                                    return false;
                                }
                                if (tempGroup.Where(x => x.Field<string>("*辅助编码") + "" == row[fzcol] + "").FirstOrDefault() == null)
                                {
                                    errMsg = jzdmc + "第" + index + "行" + fzcol + "不存在";
                                    return false;
                                }
                            }
                        }
                        index++;
                    }

                }

                //判断科目余额中是否有相同项 判断科目余额中是否存在同名
                int indexNum = 4;
                // Two balance rows clash when they share the subject code, all six auxiliary codes
                // and the currency. The message lists the code and the non-empty auxiliary codes
                // joined by "_", and gives the sheet row of the group's first row.
                var rows = kmyeTable.AsEnumerable().Select((value, index) => new { value, index });
                var group = rows.GroupBy(x => new
                {
                    km = x.value.Field<string>("*科目编码"),
                    kh = x.value.Field<string>("客户编码"),
                    gys = x.value.Field<string>("供应商编码"),
                    bmbm = x.value.Field<string>("部门编码"),
                    yg = x.value.Field<string>("员工编码"),
                    xm = x.value.Field<string>("项目编码"),
                    ch = x.value.Field<string>("存货编码"),
                    wb = x.value.Field<string>("外币核算")
                }).Where(x => x.Count() > 1).FirstOrDefault();
                if (group != null)
                {
                    List<string> kmList = new List<string>();
                    kmList.Add(group.Key.km);
                    if (!string.IsNullOrEmpty(group.Key.kh)) kmList.Add(group.Key.kh);
                    if (!string.IsNullOrEmpty(group.Key.gys)) kmList.Add(group.Key.gys);
                    if (!string.IsNullOrEmpty(group.Key.bmbm)) kmList.Add(group.Key.bmbm);
                    if (!string.IsNullOrEmpty(group.Key.yg)) kmList.Add(group.Key.yg);
                    if (!string.IsNullOrEmpty(group.Key.xm)) kmList.Add(group.Key.xm);
                    if (!string.IsNullOrEmpty(group.Key.ch)) kmList.Add(group.Key.ch);

                    errMsg = string.Format("科目余额表第{0}行{1}存在重复项目", (group.FirstOrDefault().index + indexNum), string.Join("_", kmList));
                    return false;
                }


                // For each balance row, two checks follow. The first: one code must not carry two
                // names. The second: rows with the same code length and the same prefix, minus the
                // last two characters, must not share a name. For example, 100201 and 100202 both
                // named the same fail, because their first four characters match.
                foreach (var row in rows)
                {
                    string kmbm_ = row.value.Field<string>("*科目编码");
                    string kmmc_ = row.value.Field<string>("*科目名称");
                    int len = kmbm_.Length - 2;
                    var list = rows.Where(p => p.value.Field<string>("*科目编码") == kmbm_ && p.value.Field<string>("*科目名称") != kmmc_).ToList();
                    if (list.Count() > 0)
                    {
                        errMsg = string.Format("科目余额表第{0}行存在相同科目编码不通科目名称的情况", row.index + indexNum);
                        return false;
                    }
                    list = rows.Where(p => p.value.Field<string>("*科目名称") == kmmc_ && p.value.Field<string>("*科目编码").Length == kmbm_.Length && p.value.Field<string>("*科目编码").Substring(0, len) == kmbm_.Substring(0, len) && p.value.Field<string>("*科目编码") != kmbm_).ToList();
                    if (list.Count() > 0)
                    {
                        errMsg = string.Format("科目余额表第{0}行存在相同科目名称", row.index + indexNum);
                        return false;
                    }
                }

                //判断当前凭证对应科目余额的对应行 科目名称 科目类别 科目方向 外币核算 辅助核算类型

                var jzrows = pzTable.AsEnumerable().Select((value, index) => new { value, index });

                string[] jzList = { "*科目名称", "*科目类别", "*科目方向", "数量核算", "辅助核算类型" };
                foreach (string jzItem in jzList)
                {
                    // Pairs every balance row with every voucher row of the same code. The pair
                    // must agree on name, category, direction, quantity column and auxiliary type
                    // list. Voucher codes missing from the balance table are not compared here.
                    // The first mismatch found is reported, with both tables' row numbers.
                    var mismatches = rows.Join(jzrows, km => km.value.Field<string>("*科目编码"), pz => pz.value.Field<string>("*科目编码"), (km, pz) => new { km, pz })
                        .Where(c => c.km.value.Field<string>(jzItem) != c.pz.value.Field<string>(jzItem))
                        .Select(c => string.Format("{0}科目余额表第{1}行与凭证表第{2}行{3}不一致", c.km.value.Field<string>("*科目编码")
                        , (c.km.index + indexNum), (c.pz.index + indexNum), jzItem.Replace("*", "")));
                    if (mismatches != null && mismatches.Count() > 0)
                    {
                        errMsg = mismatches.FirstOrDefault().ToString();
                        return false;
                    }
                }

                // Voucher rows are compared with balance rows only, not with other voucher rows. A
                // voucher code absent from the balance table passes the first check, and can fail
                // the second only against a balance row.
                foreach (var row in jzrows)
                {
                    string kmbm_ = row.value.Field<string>("*科目编码");
                    string kmmc_ = row.value.Field<string>("*科目名称");
                    int len = kmbm_.Length - 2;
                    var list = rows.Where(p => p.value.Field<string>("*科目编码") == kmbm_ && p.value.Field<string>("*科目名称") != kmmc_).ToList();
                    if (list.Count() > 0)
                    {
                        errMsg = string.Format("凭证表第{0}行存在相同科目编码不通科目名称的情况", row.index + indexNum);
                        return false;
                    }
                    list = rows.Where(p => p.value.Field<string>("*科目名称") == kmmc_ && p.value.Field<string>("*科目编码").Length == kmbm_.Length && p.value.Field<string>("*科目编码").Substring(0, len) == kmbm_.Substring(0, len) && p.value.Field<string>("*科目编码") != kmbm_).ToList();
                    if (list.Count() > 0)
                    {
                        errMsg = string.Format("凭证表第{0}行存在相同科目名称", row.index + indexNum);
                        return false;
                    }
                }


                //生成科目表 并且判断末级科目
                result = GetKJKMTable(kmyeTable, pzTable, out titleTable, out errMsg);
                if (result)
                {
                    var errorGroup = titleTable.AsEnumerable().Join(jzrows, km => km.Field<string>("*科目编码"), pz => pz.value.Field<string>("*科目编码"), (km, pz) => new { km, pz })
                    .Where(c => c.km.Field<string>("是否叶子") == "N")
                    .Select(c => string.Format("凭证表中第{0}行为非末级科目", (c.pz.index + indexNum)));

                    if (errorGroup != null && errorGroup.Count() > 0)
                    {
                        errMsg = errorGroup.FirstOrDefault().ToString();
                        return false;
                    }
                }
                #endregion

                return result;

            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 交验后填充 科目余额表和凭证表
        /// </summary>
        /// <param name="kmlevelDic"></param>
        /// <param name="bgName"></param>
        /// <param name="table"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool AddTitleColTable(Dictionary<int, int> kmlevelDic, string bgName, ref DataTable table, out string errMsg)
        {
            errMsg = "";
            try
            {
                string[] addCol = new string[]{"上级科目编码", "是否叶子", "科目级次", "是否数量核算", "是否外币核算","辅助核算类型","辅助核算项目"};
                foreach (string item in addCol)
                {
                    table.Columns.Add(item, typeof(string));
                }
                if (bgName == "凭证表")
                {
                    table.Columns["计量单位"].ColumnName = "数量核算";
                    table.Columns["外币币种"].ColumnName = "外币核算";
                }

                foreach (DataRow row in table.Rows)
                {
                    //假设全下级//判断科目级次
                    int level = kmlevelDic.Where(x => x.Value == (row["*科目编码"] + "").Length).FirstOrDefault().Key;
                    row["科目级次"] = level;
                    //上级科目
                    row["上级科目编码"] = row["科目级次"] + "" == "1" ? "0" : (row["*科目编码"] + "").Substring(0, kmlevelDic.Where(x => x.Key == level - 1).FirstOrDefault().Value);

                    //是否数量核算
                    row["是否数量核算"] = "N";
                    // The Y/N flags only record whether the quantity and currency columns have
                    // text.
                    if (!string.IsNullOrEmpty(row["数量核算"] + "")) { row["是否数量核算"] = "Y"; }
                    //是否外币核算
                    row["是否外币核算"] = "N";
                    if (!string.IsNullOrEmpty(row["外币核算"] + "")) { row["是否外币核算"] = "Y"; }
                    //是否叶子
                    row["是否叶子"] = "Y";

                    //辅助核算项目
                    List<string> fzhslx = new List<string>();
                    List<string> fzhsxm = new List<string>();
                    if (!string.IsNullOrEmpty(row["客户编码"] + ""))
                    {
                        fzhslx.Add("1");
                        fzhsxm.Add(row["客户编码"] + "");
                    }
                    if (!string.IsNullOrEmpty(row["供应商编码"] + ""))
                    {
                        fzhslx.Add("2");
                        fzhsxm.Add(row["供应商编码"] + "");
                    }
                    if (!string.IsNullOrEmpty(row["存货编码"] + ""))
                    {
                        fzhslx.Add("3");
                        fzhsxm.Add(row["存货编码"] + "");
                    }
                    if (!string.IsNullOrEmpty(row["部门编码"] + ""))
                    {
                        fzhslx.Add("4");
                        fzhsxm.Add(row["部门编码"] + "");
                    }
                    if (!string.IsNullOrEmpty(row["员工编码"] + ""))
                    {
                        fzhslx.Add("5");
                        fzhsxm.Add(row["员工编码"] + "");
                    }
                    if (!string.IsNullOrEmpty(row["项目编码"] + ""))
                    {
                        fzhslx.Add("6");
                        fzhsxm.Add(row["项目编码"] + "");
                    }
                    row["辅助核算类型"] = string.Join(",", fzhslx);
                    row["辅助核算项目"] = string.Join(",", fzhsxm);

                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }

            return false;
        }


        /// <summary>
        /// 会计科目样表
        /// 科目余额
        /// 凭证
        /// 判断是否末级科目
        /// </summary>
        /// <param name="kmyeTable"></param>
        /// <param name="pzTable"></param>
        /// <returns></returns>
        private static bool GetKJKMTable(DataTable kmyeTable, DataTable pzTable, out DataTable km_Table, out string errMsg)
        {
            km_Table = new DataTable();
            errMsg = "";
            Dictionary<string, string> kmAndFzhs = new Dictionary<string, string>();
            try
            {
                string[] colList = new string[] { "*科目编码", "*科目名称", "*科目方向", "*科目类别", "数量核算", "外币核算", "上级科目编码", "是否叶子", "科目级次", "辅助核算类型", "是否数量核算", "是否外币核算" };
                foreach (string item in colList)
                {
                    km_Table.Columns.Add(item, typeof(string));
                }

                foreach (DataRow row in kmyeTable.Rows)
                {
                    DataRow km_Row = km_Table.NewRow();
                    foreach (string item in colList)
                    {
                        km_Row[item] = row[item];
                    }
                    string fzhslx = "";
                    // The checks run in order 1 to 6, and each match overwrites the one before. A
                    // row with both customer and project codes records "6".
                    if (row["客户编码"].ToString() != "") fzhslx = "1";
                    if (row["供应商编码"].ToString() != "") fzhslx = "2";
                    if (row["存货编码"].ToString() != "") fzhslx = "3";
                    if (row["部门编码"].ToString() != "") fzhslx = "4";
                    if (row["员工编码"].ToString() != "") fzhslx = "5";
                    if (row["项目编码"].ToString() != "") fzhslx = "6";
                    if (fzhslx != "" && !kmAndFzhs.Keys.Contains(row["*科目编码"].ToString())) kmAndFzhs.Add(row["*科目编码"].ToString(), fzhslx);

                    km_Table.Rows.Add(km_Row);
                }
                foreach (DataRow row in pzTable.Rows)
                {
                    // A voucher row adds a subject row only when no balance row has the same code
                    // and currency. Codes or currencies found only in vouchers still reach the
                    // subject table.
                    if (kmyeTable.AsEnumerable().Where(x => x.Field<string>("*科目编码") == row["*科目编码"].ToString() && x.Field<string>("外币核算") == row["外币核算"].ToString()).Count() == 0)
                    {
                        DataRow km_Row = km_Table.NewRow();
                        foreach (string item in colList)
                        {
                            km_Row[item] = row[item];
                        }
                        km_Table.Rows.Add(km_Row);
                    }
                }
                // Within each code group, the distinct non-empty currencies are joined with commas
                // into the group's first row. Two rows of one code with currencies A and B give
                // "A,B". Only that first row is then kept, so the merged value survives the copy.
                // CopyToDataTable needs at least one row, and JYKJKM's empty check provides it.
                var newCodeGroup = km_Table.AsEnumerable().GroupBy(x => x.Field<string>("*科目编码"));
                foreach (var codeGroup in newCodeGroup)
                {
                    var wbhsGroup = codeGroup.Select(x => x.Field<string>("外币核算")).Where(x => !string.IsNullOrEmpty(x)).ToList().Distinct();
                    var wbhsRow = codeGroup.FirstOrDefault();
                    wbhsRow["外币核算"] = string.Join(",", wbhsGroup);
                }
                km_Table = newCodeGroup.Select(x => x.FirstOrDefault()).CopyToDataTable();

                foreach (DataRow row in km_Table.Rows)
                {
                    // A subject row with no auxiliary type list takes the fallback digit. This
                    // covers a code whose first row had no auxiliary codes while another balance
                    // row of that code did.
                    if (row["上级科目编码"] + "" == "0") row["上级科目编码"] = "";
                    if (row["辅助核算类型"] + "" == "")
                    {
                        if (kmAndFzhs.Keys.Contains(row["*科目编码"] + "")) row["辅助核算类型"] = kmAndFzhs[row["*科目编码"] + ""];
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return false;
        }


        /// <summary>
        /// Checks the twelve balance amount columns named by ExcelRead's two-level header, in four
        /// groups of quantity, original amount and base amount. Sheet rows start at 4. A missing
        /// column makes the indexer throw, and that message is returned.
        /// </summary>
        public static bool JYKMYE(ref DataTable dataTable, out string errMsg)
        {
            bool result = false;
            errMsg = "";
            try
            {
                string bg_osHeaderText = "科目余额表";
                int index = 4;
                foreach (DataRow row in dataTable.Rows)
                {
                    string[] zlList = new string[] { "期初借方", "期初贷方", "借方本年累计", "贷方本年累计" };
                    foreach (string zlItem in zlList)
                    {
                        string[] numList = new string[] { "_数量", "_原币金额", "_本币金额" };
                        foreach (string numItem in numList)
                        {
                            string numId = zlItem + numItem;
                            if (!string.IsNullOrEmpty(row[numId] + ""))
                            {
                                string temp = row[numId] + "";
                                // The column name decides the limits: the _数量 columns contain 数量
                                // and get 10 integer and 6 decimal characters. The amount columns
                                // get 11 and 2.
                                if (!JYJESL(numId, ref temp))
                                {
                                    errMsg = bg_osHeaderText + "第" + index + "行" + numId.Replace("*", "") + temp;
                                    return false;
                                }
                            }
                        }

                    }
                    //场景：期间下某科目第一次录入的时候，期初和累计同时存在
                    var qcjf = new List<string>() { row["期初借方_数量"] + "", row["期初借方_原币金额"] + "", row["期初借方_本币金额"] + "" };
                    var qcdf = new List<string>() { row["期初贷方_数量"] + "", row["期初贷方_原币金额"] + "", row["期初贷方_本币金额"] + "" };
                    if (qcjf.Any(x => (!string.IsNullOrEmpty(x) && !(double.Parse(x) == 0))) && qcdf.Any(x => (!string.IsNullOrEmpty(x) && !(double.Parse(x) == 0))))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "同时存在借方数据和贷方数据";
                        return false;
                    }

                    //所选的四种只能有负有正
                    List<string> qcjf1 = new List<string>() { row["期初借方_数量"] + "", row["期初借方_原币金额"] + "", row["期初借方_本币金额"] + "" };
                    List<string> qcdf1 = new List<string>() { row["期初贷方_数量"] + "", row["期初贷方_原币金额"] + "", row["期初贷方_本币金额"] + "" };
                    List<string> bnjf1 = new List<string>() { row["借方本年累计_数量"] + "", row["借方本年累计_原币金额"] + "", row["借方本年累计_本币金额"] + "" };
                    List<string> bndf1 = new List<string>() { row["贷方本年累计_数量"] + "", row["贷方本年累计_原币金额"] + "", row["贷方本年累计_本币金额"] + "" };
                    List<List<string>> zbglist = new List<List<string>>();
                    zbglist.Add(qcjf1);
                    zbglist.Add(qcdf1);
                    zbglist.Add(bnjf1);
                    zbglist.Add(bndf1);
                    // In each group, the non-empty values must be all ≥ 0 or all ≤ 0, and zero
                    // fits either side. 5, 100, -100 fails; 0, -3 passes.
                    foreach (List<string> glist in zbglist)
                    {
                        if (glist.Count(x => !string.IsNullOrEmpty(x)) != glist.Count(x => !string.IsNullOrEmpty(x) && double.Parse(x) >= 0)
                            && !(glist.Count(x => !string.IsNullOrEmpty(x)) == glist.Count(x => !string.IsNullOrEmpty(x) && double.Parse(x) <= 0)))
                        {
                            errMsg = bg_osHeaderText + "第" + index + "行" + "数量，原币金额和本币金额" + "需同正同负";
                            return false;
                        }
                    }
                    index++;
                }

                result = true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// jzny is the yyyyMM value that JYZTSZ wrote into the settings table. Two computed
        /// columns, 单价 and 汇率, are added, so a second call on the same table throws and its message
        /// is returned. Each row is checked and normalised first. Checks across rows and line
        /// renumbering follow.
        /// </summary>
        public static bool JYPZ(string jzny, ref DataTable dataTable, out string errMsg)
        {
            bool result = false;
            errMsg = "";
            try
            {
                string bg_osHeaderText = "凭证表";
                int index = 4;
                dataTable.Columns.Add("单价", typeof(string));
                dataTable.Columns.Add("汇率", typeof(string));
                foreach (DataRow row in dataTable.Rows)
                {
                    // An empty voucher type defaults to "记" before the grouping below uses it.
                    if (string.IsNullOrEmpty(row["凭证类型"] + ""))
                    {
                        row["凭证类型"] = "记";
                    }
                    string[] colList = new string[] { "*记账日期", "*凭证号", "*摘要" };
                    foreach (string colItem in colList)
                    {
                        if (string.IsNullOrEmpty(row[colItem] + ""))
                        {
                            errMsg = bg_osHeaderText + "第" + index + "行" + colItem.Replace("*", "") + "不能为空";
                            return false;
                        }
                    }

                    DateTime journalDate = DateTime.Now;
                    // Six date forms are accepted, with hyphens or slashes. The date is stored
                    // back as yyyy-MM-dd, the only form the ParseExact calls below read.
                    if (!DateTime.TryParseExact(row["*记账日期"] + "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate) &&
                         !DateTime.TryParseExact(row["*记账日期"] + "", "yyyy-M-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate) &&
                          !DateTime.TryParseExact(row["*记账日期"] + "", "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate) &&
                           !DateTime.TryParseExact(row["*记账日期"] + "", "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate) &&
                            !DateTime.TryParseExact(row["*记账日期"] + "", "yyyy/M/dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate) &&
                             !DateTime.TryParseExact(row["*记账日期"] + "", "yyyy/M/d", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out journalDate))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "记账日期不合法";
                        return false;
                    }

                    //记账日期
                    if (DateTime.ParseExact(jzny, "yyyyMM", CultureInfo.InvariantCulture) > journalDate)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "记账日期处于建账年月之前";
                        return false;
                    }
                    row["*记账日期"] = journalDate.ToString("yyyy-MM-dd");

                    //凭证类型
                    if ((row["凭证类型"] + "").Length > 2)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "凭证类型超长"; return false;
                    }
                    //凭证号
                    if (!System.Text.RegularExpressions.Regex.IsMatch(row["*凭证号"] + "", @"^[0-9]*[1-9][0-9]*$"))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "凭证号不合法";
                        return false;
                    }
                    if ((row["*凭证号"] + "").Length > 5)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "凭证号超长"; return false;
                    }
                    //分录序号
                    if (!string.IsNullOrEmpty(row["分录序号"] + "") && !System.Text.RegularExpressions.Regex.IsMatch(row["分录序号"] + "", @"^[0-9]*[1-9][0-9]*$"))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "分录序号不合法";
                        return false;
                    }
                    if ((row["分录序号"] + "").Length > 4)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "分录序号超长"; return false;
                    }

                    //校验数据格式
                    string[] jycolList = new string[] { "*借方金额", "*贷方金额", "数量", "原币金额" };
                    // 数量 gets quantity limits in JYJESL. The other three columns get amount
                    // limits.
                    foreach (string colItem in jycolList)
                    {
                        if (!string.IsNullOrEmpty(row[colItem] + ""))
                        {
                            string temp = row[colItem] + "";
                            if (!JYJESL(colItem, ref temp))
                            {
                                errMsg = bg_osHeaderText + "第" + index + "行" + colItem.Replace("*", "") + temp;
                                return false;
                            }
                        }
                    };

                    //附单据数
                    if (!string.IsNullOrEmpty(row["附单据数"] + "") && !JYPositiveInterger(row["附单据数"] + ""))
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "附单据数不合法";
                        return false;
                    }
                    if (!string.IsNullOrEmpty(row["附单据数"] + "") && (row["附单据数"] + "").Length > 4)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "附单据数超长"; return false;
                    }


                    //借贷
                    if (!string.IsNullOrEmpty(row["*借方金额"] + "") && double.Parse(row["*借方金额"] + "") != 0 && !string.IsNullOrEmpty(row["*贷方金额"] + "") && double.Parse(row["*贷方金额"] + "") != 0)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "同时存在借方金额、贷方金额";
                        return false;
                    }
                    // je is the debit amount if it parses, otherwise the credit amount. It is the
                    // base for unit price and exchange rate. An empty debit cell makes the first
                    // TryParse fail, and a zero debit is passed over, so the credit value is used.
                    decimal je = new decimal();
                    //金额
                    if (!decimal.TryParse(row["*借方金额"] + "", out je))
                    {
                        if (!decimal.TryParse(row["*贷方金额"] + "", out je))
                        {
                            errMsg = bg_osHeaderText + "第" + index + "行" + "借贷金额不合法";
                            return false;
                        }
                    }
                    if (je == decimal.Zero) decimal.TryParse(row["*贷方金额"] + "", out je);
                    decimal jfje = new decimal();
                    decimal dfje = new decimal();
                    decimal.TryParse(row["*借方金额"] + "", out jfje);
                    decimal.TryParse(row["*贷方金额"] + "", out dfje);
                    // Blank or zero on both sides is rejected. Parse failures leave the values at
                    // zero.
                    if (jfje == decimal.Zero && dfje == decimal.Zero)
                    {
                        errMsg = bg_osHeaderText + "第" + index + "行" + "借贷金额不能同时为0";
                        return false;
                    }

                    //单价
                    if (string.IsNullOrEmpty(row["数量"] + "") || decimal.Parse(row["数量"] + "") == decimal.Zero)
                    {
                        row["单价"] = "0";
                    }
                    else
                    {
                        row["单价"] = decimal.Round(je / decimal.Parse(row["数量"] + ""), 6);
                    }

                    //汇率
                    if (string.IsNullOrEmpty(row["原币金额"] + "") || decimal.Parse(row["原币金额"] + "") == decimal.Zero)
                    {
                        row["汇率"] = "0";
                    }
                    else
                    {
                        row["汇率"] = decimal.Round(je / decimal.Parse(row["原币金额"] + ""), 6);
                    }

                    index++;
                }

                // Resets index to 4 for use as an offset: a zero-based position plus 4 gives the
                // sheet row in the messages below.
                index = 4;

                //判断同一会计年度内凭证类型和凭证号不重复
                var rows = dataTable.AsEnumerable().Select((value, i) => new { value, index = i });
                // The first grouping keeps one row per date, stripped voucher number and type. The
                // second then flags a voucher number and type reused on different dates within the
                // same month. Example: 记-1 on two different days in one month is an error; 记-1 on
                // one day across several lines is not.
                var voucherPerDay = rows.GroupBy(x => new
                {
                    jzrq = x.value.Field<string>("*记账日期"),
                    pzh = x.value.Field<string>("*凭证号").TrimStart(new char[] { '0' }),
                    pzlx = x.value.Field<string>("凭证类型")
                }).Select(group => group.FirstOrDefault());

                var voucherNumberPerMonth = voucherPerDay.GroupBy(x => new
                {
                    nd = DateTime.ParseExact(x.value.Field<string>("*记账日期"), "yyyy-MM-dd", CultureInfo.InvariantCulture).Year,
                    yf = DateTime.ParseExact(x.value.Field<string>("*记账日期"), "yyyy-MM-dd", CultureInfo.InvariantCulture).Month,
                    pzh = x.value.Field<string>("*凭证号").TrimStart(new char[] { '0' }),
                    pzlx = x.value.Field<string>("凭证类型"),
                });

                // The row reported is the first one kept for the clashing number.
                foreach (var gitem in voucherNumberPerMonth)
                {
                    if (gitem.Count() > 1)
                    {
                        errMsg = string.Format("凭证表第{0}行同一期间已存在相同的凭证字号", gitem.FirstOrDefault().index + index);
                        return false;
                    }
                }

                //同一个凭证号中具有相同会计年度同一会计期

                var lineNumberPerMonth = rows.GroupBy(x => new
                {
                    nd = DateTime.ParseExact(x.value.Field<string>("*记账日期"), "yyyy-MM-dd", CultureInfo.InvariantCulture).Year,
                    yf = DateTime.ParseExact(x.value.Field<string>("*记账日期"), "yyyy-MM-dd", CultureInfo.InvariantCulture).Month,
                    pzh = x.value.Field<string>("*凭证号"),
                    pzlx = x.value.Field<string>("凭证类型"),
                    flxh = x.value.Field<string>("分录序号")
                });

                foreach (var gitem in lineNumberPerMonth)
                {
                    if (!string.IsNullOrEmpty(gitem.Key.flxh) && gitem.Count() > 1)
                    {
                        errMsg = string.Format("凭证表第{0}行同一期间已存在相同的凭证字号", gitem.FirstOrDefault().index + index);
                        return false;
                    }
                }

                //制单人
                var vouchers = rows.GroupBy(x => new
                {
                    jzrq = x.value.Field<string>("*记账日期"),
                    pzh = x.value.Field<string>("*凭证号"),
                    pzlx = x.value.Field<string>("凭证类型"),
                });

                // At least one line of each voucher must name a maker, and that one line is
                // enough.
                var voucherWithoutMaker = vouchers.Where(x => x.All(y => string.IsNullOrEmpty(y.value.Field<string>("制单人")))).FirstOrDefault();
                if (voucherWithoutMaker != null)
                {
                    errMsg = string.Format("凭证表第{0}行制单人不能为空", (voucherWithoutMaker).FirstOrDefault().index + index);
                    return false;
                }

                //每个凭证借贷平衡
                var unbalancedVoucher = vouchers.Where(x => x.Sum(y => string.IsNullOrEmpty(y.value.Field<string>("*借方金额")) ? Decimal.Zero : decimal.Parse(y.value.Field<string>("*借方金额"))) != x.Sum(y => (string.IsNullOrEmpty(y.value.Field<string>("*贷方金额")) ? Decimal.Zero : decimal.Parse(y.value.Field<string>("*贷方金额"))))).FirstOrDefault();
                if (unbalancedVoucher != null)
                {
                    errMsg = string.Format("凭证表中【{0}】【{1}】借贷不平衡", unbalancedVoucher.FirstOrDefault().value.Field<string>("*记账日期"), unbalancedVoucher.FirstOrDefault().value.Field<string>("*凭证号"));
                    return false;
                }

                // Renumbers each voucher's lines from 1. Lines with a given number come first,
                // then lines without one in their original order. The order is by number, so "2"
                // sorts before "10". Line numbers are rewritten in place.
                foreach (var voucher in vouchers)
                {
                    var lineGroups = voucher.GroupBy(x => !string.IsNullOrEmpty(x.value.Field<string>("分录序号")));
                    int num = 1;

                    var numberedLines = lineGroups.FirstOrDefault(x => x.Key);
                    #region 借贷排序
                    if (numberedLines != null)
                    {
                        // int.Parse succeeds because these values passed the digit and length
                        // checks above. Writing an int into the string column stores its text.
                        foreach (var line in numberedLines.OrderBy(x => int.Parse(x.value.Field<string>("分录序号"))))
                        {
                            line.value["分录序号"] = num;
                            num++;
                        };
                    }

                    var unnumberedLines = lineGroups.FirstOrDefault(x => !x.Key);
                    if (unnumberedLines != null)
                    {
                        foreach (var line in unnumberedLines.OrderBy(x => string.IsNullOrEmpty(x.value.Field<string>("分录序号"))))
                        {
                            line.value["分录序号"] = num;
                            num++;
                        };
                    }
                    #endregion
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            // Reached only after a caught exception, so the method returns false with the
            // exception text in errMsg.
            return result;
        }
        #endregion


    }
}
