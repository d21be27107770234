/*
 * Converts JSON text from an accounting source into the export models. Vouchers become Docs lines,
 * the chart of accounts becomes Title records, account and auxiliary balances become TitleBalance
 * and AssistantBalance records, and auxiliary items become Assistant records. Each public method
 * parses its own text with Newtonsoft.Json. The list methods append to a list the caller passes by
 * ref, so the caller owns it and can collect several pages or months in it, while ToTitle builds
 * fresh lists and returns them through out parameters. The methods keep no shared state, and
 * ToTitleBalance2 is the only one that reads the passed list back. Source fields go through
 * ComonBase.ConvertData.ConvertToString, and fields with no source get fixed strings.
 */
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExportAccountEDZ
{
    class YiDaiZhangConvert
    {
        /// <summary>
        /// 转换凭证
        /// </summary>
        /// <param name="text"></param>
        /// <param name="list"></param>
        public static void ToDocs(string text, ref List<Docs> list)
        {
            // The text must be an object whose result member is an array of vouchers, and each
            // voucher carries a details array. If result is missing, ja is null and the foreach
            // throws.
            JObject jo = JObject.Parse(text);
            JArray ja = (JArray)jo["result"];

            // int.Parse throws when totalCount is missing or is not an integer.
            int totalCount = int.Parse(jo["totalCount"].ToString());
            foreach (var a in ja)
            {
                // The counter restarts at 1 for every voucher, so rowNum numbers the lines within
                // a voucher as 1, 2, 3 and so on.
                int x = 1;
                JArray jaa = (JArray)a["details"];
                string datestr= a["voucherDate"].ToString();
                // A voucherDate containing '-' is parsed as a date string such as 2024-03-31. Any
                // other text is read as a long and passed to Timestamp.GetDateTimeByTimestamp. In
                // both cases only the yyyy-MM-dd form reaches journalDate.
                var date= datestr.Contains("-")? DateTime.Parse(datestr): Timestamp.GetDateTimeByTimestamp(Convert.ToInt64(datestr), true);
                foreach (var aa in jaa)
                {
                    string type = "";
                    string no = "";

                    // The assistant method resets type and no for each line and fills them as
                    // comma lists whose positions match.
                    assistant(aa["assistantAccounts"],ref type,ref no);
                    // Voucher-level values (maker, date, period, receipt count, number, type)
                    // repeat on every line, and amounts, quantities, price, summary and account
                    // code come from the detail. aa["glAccount"]["code"] needs a glAccount object,
                    // because indexing a missing one throws. Foreign-currency amounts and
                    // exchangeRate are fixed at "0", and billNo is empty.
                    list.Add(new Docs()
                    {
                        creditAmount = ComonBase.ConvertData.ConvertToString(aa["basePostedCr"]),
                        debitAmount = ComonBase.ConvertData.ConvertToString(aa["basePostedDr"]),
                        assistantType = type,
                        assistantCode = no,
                        makerName = ComonBase.ConvertData.ConvertToString(a["writtenPerson"]),
                        journalDate = date.ToString("yyyy-MM-dd"),
                        period = ComonBase.ConvertData.ConvertToString(a["period"]),
                        rowNum = (x++).ToString(),
                        billNo = "",
                        debitAmountQ = ComonBase.ConvertData.ConvertToString(aa["postedDrQty"]),
                        debitAmountF = "0",
                        receiptNum = ComonBase.ConvertData.ConvertToString(a["accessoryNo"]),
                        unitPrice = ComonBase.ConvertData.ConvertToString(aa["price"]),
                        exchangeRate = "0",
                        summary = ComonBase.ConvertData.ConvertToString(aa["comments"]),
                        titleCode = ComonBase.ConvertData.ConvertToString(aa["glAccount"]["code"]),
                        number = ComonBase.ConvertData.ConvertToString(a["voucherNo"]),
                        creditAmountQ = ComonBase.ConvertData.ConvertToString(aa["postedCrQty"]),
                        creditAmountF = "0",
                        type = ComonBase.ConvertData.ConvertToString(a["voucherType"])
                    });
                }

            }
        }

        /// <summary>
        /// Returns "" for a null token and the token's ToString otherwise.
        /// </summary>
        private static string OVal(JToken t)
        {
            if (t == null) return "";
            return t.ToString();
        }


        /// <summary>
        /// 辅助项
        /// </summary>
        /// <param name="e"></param>
        /// <param name="type"></param>
        /// <param name="no"></param>
        private static void assistant(JToken e,ref string type,ref string no)
        {
            // i collects Chinese labels for the matched dimensions in the same order, but only
            // type and no are passed back.
            string i = "";
            type = "";
            no = "";
            // When e is null, both outputs stay "".
            if (e != null)
            {
                // Each of the six dimensions counts only if its object exists, has an id other
                // than "0" and has a no. The order is fixed: product 005, department 003, customer
                // 001, vendor 002, employee 004, project 006. For example, departmentId
                // {id:7,no:"D01"} plus custId {id:3,no:"C9"} gives type "003,001" and no "D01,C9".
                if (e["productId"] != null && e["productId"]["id"] != null && e["productId"]["id"].ToString() != "0" && e["productId"]["no"] != null)
                {
                    i += "存货,";
                    type +="005,";
                    no +=e["productId"]["no"].ToString()+",";
                }
                if (e["departmentId"] != null && e["departmentId"]["id"] != null && e["departmentId"]["id"].ToString() != "0" && e["departmentId"]["no"] != null)
                {
                    i += "部门,";
                    type +="003,";
                    no +=e["departmentId"]["no"].ToString()+",";
                }
                if (e["custId"] != null && e["custId"]["id"] != null && e["custId"]["id"].ToString() != "0" && e["custId"]["no"] != null)
                {
                    i += "客户,";
                    type +="001,";
                    no +=e["custId"]["no"].ToString()+",";
                }
                if (e["vendorId"] != null && e["vendorId"]["id"] != null && e["vendorId"]["id"].ToString() != "0" && e["vendorId"]["no"] != null)
                {
                    i += "供应商,";
                    type +="002,";
                    no +=e["vendorId"]["no"].ToString()+",";
                }
                if (e["employeeId"] != null && e["employeeId"]["id"] != null && e["employeeId"]["id"].ToString() != "0" && e["employeeId"]["no"] != null)
                {
                    i += "员工,";
                    type +="004,";
                    no +=e["employeeId"]["no"].ToString()+",";
                }
                if (e["projectId"] != null && e["projectId"]["id"] != null && e["projectId"]["id"].ToString() != "0" && e["projectId"]["no"] != null)
                {
                    i += "项目,";
                    type +="006,";
                    no +=e["projectId"]["no"].ToString()+",";
                }
                // TrimEnd removes every trailing comma, so "003,001," becomes "003,001". A no
                // value that itself ends in a comma would lose it too.
                i = i.TrimEnd(',');
                type = type.TrimEnd(',');
                no = no.TrimEnd(',');
            }
        }

        /// <summary>
        /// 转换科目
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="text"></param>
        /// <param name="title"></param>
        /// <param name="AssistantAccountList"></param>
        public static bool ToTitle(out string errMsg, string text, out List<Title> title, out List<string> AssistantAccountList)
        {
            // Parses the chart of accounts from a JSON array. It returns false at the first
            // account whose subTypeCode GetTitleType does not know; errMsg is set, and titles
            // already added stay in the list. Any exception also returns false, with its message
            // in errMsg.
            errMsg = "";
            // The out lists are created before the try, so the caller gets non-null lists even
            // when parsing throws.
            title = new List<Title>();
            AssistantAccountList = new List<string>();
            try {
                //科目解析
                JArray jaTitle = JArray.Parse(text);
                foreach (var a in jaTitle)
                {
                    // treePath is split on '^' and empty parts are dropped. A missing treePath
                    // gives a one-element array, and a length of 1 leads to a null pCode.
                    var arrPtitle = a["treePath"] == null ? new string[1] : a["treePath"].ToString().Split(new string[] { "^" }, StringSplitOptions.RemoveEmptyEntries);
                    // treeStr becomes the path with its last segment removed. For example,
                    // "^1001^100101^" is trimmed to "^1001^100101" and then cut after its last '^'
                    // to "^1001^".
                    string treeStr = ComonBase.ConvertData.ConvertToString(a["treePath"]).TrimEnd('^');
                    treeStr = treeStr.Substring(0, treeStr.LastIndexOf('^') + 1);
                    List<string> assistantTypes = new List<string>();//辅助类型
                    // assistantTypes must be present. A missing array makes the foreach throw, and
                    // the catch turns that into false.
                    var assistantTypesJA = (JArray)a["assistantTypes"];
                    foreach (var at in assistantTypesJA) assistantTypes.Add(at["assistantAccountTypeNo"].ToString());
                    // pCode example: with treePath segments ["1001","100101"] and code "100101",
                    // the last segment matches, so the parent is "1001". If the last segment
                    // differs, the array is searched for the account whose treePath equals treeStr
                    // exactly. If none is found, FirstOrDefault yields null and the indexer
                    // throws, which the catch reports.
                    title.Add(new Title()
                    {
                        pCode = arrPtitle.Length == 1 ? null : arrPtitle[arrPtitle.Length - 1] == ComonBase.ConvertData.ConvertToString(a["glAccountCode"]) ? arrPtitle[arrPtitle.Length - 2] : jaTitle.FirstOrDefault(x => ComonBase.ConvertData.ConvertToString(x["treePath"]) == treeStr)["glAccountCode"].ToString(),
                        assistantType = string.Join(",", assistantTypes),
                        mustRelate = "Y",
                        level = ComonBase.ConvertData.ConvertToString(a["treeLevel"]),
                        status = "Y",
                        fcurCode = "",
                        direction = ComonBase.ConvertData.ConvertToString(a["drCrDirection"]),
                        fullName = "",
                        remark = "",
                        useQuantity = "N",
                        unit = ComonBase.ConvertData.ConvertToString(a["measuringUnit"]),

                        type = GetTitleType(ComonBase.ConvertData.ConvertToString(a["subTypeCode"])),
                        name = ComonBase.ConvertData.ConvertToString(a["glAccountName"]),
                        last = ComonBase.ConvertData.ConvertToStringBool(a["isLeaf"]) == "true" ? "Y" : "N",
                        code = ComonBase.ConvertData.ConvertToString(a["glAccountCode"]),
                        useFcur = "N"
                    });
                    // The type is checked after the Add, so the failing account's own Title is
                    // already in the list when false is returned.
                    if (title[title.Count - 1].type == "")
                    {
                        errMsg = "未知会计准则，对应科目类型失败";
                        return false;
                    }
                    // The flag is compared in lower case, so both the text "true" and a JSON boolean
                    // match. The ids of matching accounts are collected in AssistantAccountList.
                    if (ComonBase.ConvertData.ConvertToStringBool(a["isAssistantAccount"]) == "true")
                    {
                        // glAccountId is read directly, so a flagged account without it throws and
                        // ends in the catch.
                        AssistantAccountList.Add(a["glAccountId"].ToString());
                    }

                }
                // true is returned only after every account got a known type.
                return true;
            }
            catch (Exception ex) {
                // A parse error, a missing required member or an unfound parent all end here.
                errMsg = ex.Message;
                return false;
            }



        }

        /// <summary>
        /// Maps the subtype code to a Chinese category label. Any other code, including null, gives
        /// "", which ToTitle treats as failure.
        /// </summary>
        public static string GetTitleType(string p)
        {
            switch (p)
            {
                case "zichan": return "资产";
                case "fuzhai": return "负债";
                case "quanyi": return "权益";
                case "chengben": return "成本";
                case "sunyi": return "损益";
                case "jingzichan": return "净资产";
                case "shouru": return "收入";
                case "feiyong": return "费用";
                case "gongtong": return "共同";
                default: return "";
            }
        }
        /// <summary>
        /// Maps "1" to "5" to category labels. Unlike GetTitleType, it returns unknown input
        /// unchanged instead of "".
        /// </summary>
        private static string GetTitleType2(string p)
        {
            switch (p)
            {
                case "1": return "资产";
                case "2": return "负债";
                case "3": return "权益";
                case "4": return "成本";
                case "5": return "损益";
                default: return p;
            }
        }
        /// <summary>
        /// 科目余额
        /// </summary>
        /// <param name="text"></param>
        /// <param name="dt"></param>
        /// <param name="list"></param>
        public static void ToTitleBalance(string text, DateTime dt, ref List<TitleBalance> list)
        {
            // Every dictionary in a record is keyed by the two-digit month. For example, dt of
            // March 2024 gives key "03" and year "2024".
            string year = dt.ToString("yyyy");
            string month = dt.ToString("MM");
            JArray ja = JArray.Parse(text);
            foreach (var a in ja)
            {
                // When drCrDirection is "1", the balance and quantity go to the debit side. Any
                // other value, including a missing one, puts them on the credit side.
                bool isD = ComonBase.ConvertData.ConvertToString(a["drCrDirection"]) == "1";
                // The source's baseEndingBalance and endingQty fill the opening-balance slots.
                // Posted debit and credit amounts and quantities fill the year totals. Period
                // amounts, end balances and foreign-currency values are "0". A record is always
                // appended, so calling again for the same account adds a second record rather than
                // merging.
                list.Add(new TitleBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { month, isD ? ComonBase.ConvertData.ConvertToString(a["baseEndingBalance"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { month, "0" } },
                    debitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["basePostedDr"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurCode = "",
                    fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, isD ? ComonBase.ConvertData.ConvertToString(a["endingQty"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["postedDrQty"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { month,!isD? ComonBase.ConvertData.ConvertToString(a["baseEndingBalance"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["basePostedCr"]) } },
                    titleCode = ComonBase.ConvertData.ConvertToString(a["glAccountCode"]),
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["postedCrQty"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, "0" } },
                    year = year,
                    unit = ComonBase.ConvertData.ConvertToString(a["measuringUnit"]),
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, !isD ? ComonBase.ConvertData.ConvertToString(a["endingQty"]) : "0" } }
                });

            }
        }
        /// <summary>
        /// 科目余额
        /// </summary>
        /// <param name="text"></param>
        /// <param name="dt"></param>
        /// <param name="list"></param>
        public static void ToTitleBalance2(string text, DateTime dt, ref List<TitleBalance> list)
        {
            // Merges months into existing records instead of always adding. When a record for the
            // same code and year exists, this month's values are added to its dictionaries.
            // Otherwise a new record is built, under glAccountCode, from a differently named field
            // set (Initial, Debit, Credit, ...), with "" rather than "0" as filler.
            string year = dt.ToString("yyyy");
            string month = dt.ToString("MM");
            JArray ja = JArray.Parse(text);
            foreach (var a in ja)
            {
                 // Fields are read with ToString, so a missing member throws here instead of
                 // becoming an empty value, and nothing in this method catches it.
                 bool isD = a["drCrDirection"].ToString() == "1";
                string code = a["glAccountCode"].ToString();
                // The first record with the same titleCode and year is used, including records
                // added by ToTitleBalance.
                TitleBalance model = list.Where(o => o.titleCode == code && o.year == year).FirstOrDefault();
                if (model != null)
                {
                    // Dictionary.Add throws ArgumentException when the month key already exists.
                    // Each month can therefore be merged into a record only once, and loading the
                    // same month twice fails partway, leaving some dictionaries already extended.
                    // This branch reads baseEndingBalance, posted amounts and quantities, and
                    // leaves unit and fcurCode untouched.
                    model.fcurDebitOpeningBalance.Add(month, "0");
                    model.debitOpeningBalance.Add(month, isD ? a["baseEndingBalance"].ToString() : "0");
                    model.creditAmount.Add(month, "0");
                    model.debitAmount.Add(month, "0");
                    model.fcurDebitAmount.Add(month, "0");
                    model.quantityCreditEndBalance.Add(month, "0");
                    model.debitEndBalance.Add(month, "0");
                    model.quantityCreditAmount.Add(month, "0");
                    model.creditEndBalance.Add(month, "0");
                    model.fcurCreditOpeningBalance.Add(month, "0");
                    model.debitYearTotalAmount.Add(month, a["basePostedDr"].ToString());
                    model.fcurDebitEndBalance.Add(month, "0");
                    model.quantityDebitEndBalance.Add(month, "0");
                    model.quantityDebitAmount.Add(month, "0");
                    model.fcurCreditEndBalance.Add(month, "0");
                    model.fcurCreditAmount.Add(month, "0");
                    model.quantityDebitOpeningBalance.Add(month, isD ? a["endingQty"].ToString() : "0");
                    model.quantityDebitYearTotalAmount.Add(month, a["postedDrQty"].ToString());
                    model.creditOpeningBalance.Add(month, !isD ? a["baseEndingBalance"].ToString() : "0");
                    model.creditYearTotalAmount.Add(month, a["basePostedCr"].ToString());
                    model.quantityCreditYearTotalAmount.Add(month, a["postedCrQty"].ToString());
                    model.fcurDebitYearTotalAmount.Add(month, "0");
                    model.fcurCreditYearTotalAmount.Add(month, "0");
                    model.quantityCreditOpeningBalance.Add(month, !isD ? a["endingQty"].ToString() : "0");
                }
                else
                {
                    // Initial, InitialFC and InitialQut go to the debit or credit opening slot by
                    // direction, and the other side gets "". Year totals come from Debit/Credit,
                    // DebitQut/CreditQut and DebitFC/CreditFC, so a row must carry these members
                    // to start a new record.
                    list.Add(new TitleBalance()
                    {
                        fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, isD ? a["InitialFC"].ToString() : "" } },
                        debitOpeningBalance = new Dictionary<string, string>() { { month, isD ? a["Initial"].ToString() : "" } },
                        creditAmount = new Dictionary<string, string>() { { month, "" } },
                        debitAmount = new Dictionary<string, string>() { { month, "" } },
                        fcurDebitAmount = new Dictionary<string, string>() { { month, "" } },
                        quantityCreditEndBalance = new Dictionary<string, string>() { { month, "" } },
                        debitEndBalance = new Dictionary<string, string>() { { month, "" } },
                        quantityCreditAmount = new Dictionary<string, string>() { { month, "" } },
                        creditEndBalance = new Dictionary<string, string>() { { month, "" } },
                        fcurCreditOpeningBalance = new Dictionary<string, string>() { { month,!isD? a["InitialFC"].ToString():"" } },
                        debitYearTotalAmount = new Dictionary<string, string>() { { month, a["Debit"].ToString() } },
                        fcurDebitEndBalance = new Dictionary<string, string>() { { month, "" } },
                        quantityDebitEndBalance = new Dictionary<string, string>() { { month, "" } },
                        quantityDebitAmount = new Dictionary<string, string>() { { month, "" } },
                        fcurCode = "",
                        fcurCreditEndBalance = new Dictionary<string, string>() { { month, "" } },
                        fcurCreditAmount = new Dictionary<string, string>() { { month, "" } },
                        quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, isD ? a["InitialQut"].ToString() : "" } },
                        quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, a["DebitQut"].ToString() } },
                        creditOpeningBalance = new Dictionary<string, string>() { { month, !isD ? a["Initial"].ToString() : "" } },
                        creditYearTotalAmount = new Dictionary<string, string>() { { month, a["Credit"].ToString() } },
                        titleCode = code,
                        quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, a["CreditQut"].ToString() } },
                        fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, a["DebitFC"].ToString() } },
                        year = year,
                        unit = "",
                        fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, a["CreditFC"].ToString() } },
                        quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, !isD ? a["InitialQut"].ToString() : "" } }
                    });
                }

            }
        }

        public static void ToAssistantBalance(string text, DateTime dt, ref List<AssistantBalance> list)
        {
            string year = dt.ToString("yyyy");
            string month = dt.ToString("MM");
            JObject jo = JObject.Parse(text);
            JArray ja = (JArray)jo["data"];
            // A missing or empty data array adds nothing.
            if (ja == null || ja.Count == 0) return;
            // The last row is the account's summary row. Its glAccountCode becomes titleCode for
            // every other row, because those rows are not read for a code.
            string code = ja.Last["glAccountCode"].ToString();
            foreach (var a in ja)
            {
                // Only the last element itself is skipped, so data with a single row adds nothing.
                if (object.Equals(ja.Last, a)) continue;//最后一行为本科目汇总行
                bool isD = ComonBase.ConvertData.ConvertToString(a["drCrDirection"]) == "1";
                JToken jid = a["relationDetail"];
                string type = "";
                string no = "";
                if (jid != null)
                {
                    // For each child of relationDetail, the first token supplies type and no, and
                    // they are joined in the same order. Two children with types A and B and nos 1
                    // and 2 give "A,B" and "1,2".
                    foreach (JToken j in jid.Children())
                    {
                        type = type + ComonBase.ConvertData.ConvertToString(j.First["type"]) + ",";
                        no = no + ComonBase.ConvertData.ConvertToString(j.First["no"]) + ",";
                    }
                    type = type.TrimEnd(',');
                    no = no.TrimEnd(',');
                }
                // Amount and balance placement follows ToTitleBalance (ending balance to the
                // opening slot by direction, posted values to the year totals, the rest "0"), with
                // the joined dimension pair added and unit left empty.
                list.Add(new AssistantBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { month, isD ? ComonBase.ConvertData.ConvertToString(a["baseEndingBalance"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { month, "0" } },
                    debitAmount = new Dictionary<string, string>() { { month, "0" } },
                    assistantType = type,
                    assistantCode = no,
                    fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["basePostedDr"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurCode = "",
                    fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, isD ? ComonBase.ConvertData.ConvertToString(a["endingQty"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["postedDrQty"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { month, !isD ? ComonBase.ConvertData.ConvertToString(a["baseEndingBalance"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["basePostedCr"]) } },
                    titleCode = code,
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ComonBase.ConvertData.ConvertToString(a["postedCrQty"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, "0" } },
                    year = year,
                    unit = "",
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, !isD ? ComonBase.ConvertData.ConvertToString(a["endingQty"]) : "0" } }
                });


            }
        }


        /// <summary>
        /// type both selects the array under resultObj and becomes assistantType on every item.
        /// </summary>
        public static void ToAssistant(string text, string type, ref List<Assistant> list)
        {
            JObject jo = JObject.Parse(text);
            // A missing resultObj makes the indexer throw. A missing type key leaves ja null, and
            // the foreach then throws.
            JArray ja = (JArray)jo["resultObj"][type];
            foreach (var a in ja)
            {

                // Every item is stored as a top-level leaf: level "0", no parent, last "Y", and no
                // extension.
                list.Add(new Assistant()
                {
                    parentCode = "",
                    assistantType = type,
                    assistantLevel = "0",
                    taxpayerNum = "",
                    specification = ComonBase.ConvertData.ConvertToString(a["specNo"]),
                    inventoryType = "",
                    fullName = "",
                    remark = "",
                    unit = ComonBase.ConvertData.ConvertToString(a["measureUnit"]),
                    name = ComonBase.ConvertData.ConvertToString(a["name"]),
                    last = "Y",
                    code = ComonBase.ConvertData.ConvertToString(a["no"]),
                    hasExt = "N"
                });


            }
        }
    }
}
