/*
 * Turns JSON arrays returned by the accounting service into export model lists: auxiliary items,
 * the chart of accounts, account balances, auxiliary balances and voucher entries. Each public
 * method walks a JArray and appends the converted records to a list passed by reference, except
 * vouchers, which get a new list. The chart and the home-currency balance tree are walked
 * recursively through "children", parent before child, while the quantity, foreign-currency and
 * auxiliary balances are flat rows. The quantity, foreign-currency and auxiliary balance
 * conversions read each account's currency code from the static ExportAccountYQDZ.TitleList, so
 * GetTitle must have loaded the chart before they run.
 */
using ComonBase;
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExportAccountYQDZ
{
    /// <summary>
    /// All members are static and keep no state of their own; the only shared state they read is
    /// ExportAccountYQDZ.TitleList and ExportAccountYQDZHttp.TitleTypeList.
    /// </summary>
    class ConvertYQDZ
    {
        /// <summary>
        /// AssistantType转换为数据库AssistantType类型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="arr"></param>
        /// <param name="assistant"></param>
        public static void ConvertToAssistant(string type, JArray arr, ref List<Assistant> assistant)
        {
            // One Assistant is appended per array element, and the type code passed in by the
            // caller, not a field of the item, is what ends up in assistantType.
            foreach (var item in arr)
            {
                //公司客户-c;
                //供应商-s;
                //项目-p;
                //职员-e;
                //部门-d;
                //存货-i
                Assistant a = new Assistant();
                // Types c, s, p, d and e share one field set, and i reads the inventory fields
                // (inventoryType, specification, unit) but no taxpayerNum. A type outside these
                // six matches no case, so an Assistant with no fields set is still added below.
                switch (type)
                {
                    case "c":
                    case "s":
                    case "p":
                    case "d":
                    case "e":

                        a.code = ConvertData.ConvertToString(item["code"]);
                        a.fullName = ConvertData.ConvertToString(item["fullName"]);
                        a.name = ConvertData.ConvertToString(item["name"]);
                        a.remark = ConvertData.ConvertToString(item["remark"]);
                        // taxpayerNum is only read when the item has that key; otherwise it keeps
                        // the Assistant's default value.
                        if (item["taxpayerNum"]!=null)
                            a.taxpayerNum = ConvertData.ConvertToString(item["taxpayerNum"]);
                        a.assistantType = type;
                        break;
                    case "i":
                        a.code = ConvertData.ConvertToString(item["code"]);
                        a.fullName = ConvertData.ConvertToString(item["fullName"]);
                        a.inventoryType = ConvertData.ConvertToString(item["inventoryType"]);
                        a.name = ConvertData.ConvertToString(item["name"]);
                        a.remark = ConvertData.ConvertToString(item["remark"]);
                        a.specification = ConvertData.ConvertToString(item["specification"]);
                        a.unit = ConvertData.ConvertToString(item["unit"]);
                        a.assistantType = type;
                        break;
                }
                assistant.Add(a);
            }
        }

        /// <summary>
        /// 科目表转换为数据库标准格式
        /// </summary>
        /// <param name="type"></param>
        /// <param name="arr"></param>
        /// <param name="title"></param>
        public static void ConvertToTitle(string type, JArray arr, ref List<Title> title)
        {
            // Looks up the display name of the chart type. When TitleTypeList has no entry with
            // this code, the raw code is used instead, so type "x" with no match gives name "x".
            var t = ExportAccountYQDZHttp.TitleTypeList.Where(o => o.code == type).FirstOrDefault();
            string name = t == null ? type : t.name;

            foreach (var item in arr)
            {
                // Each root is flattened together with all its descendants into the one list.
                Title_set(item, type, name, ref title);
            }
        }
        /// <summary>
        /// 科目表元素（递归）
        /// </summary>
        /// <param name="j"></param>
        private static void Title_set(JToken j, string type, string name, ref List<Title> titleb)
        {
            // Appends the node before recursing into its children, so the list is in pre-order: a
            // parent precedes its sub-accounts, and siblings keep their JSON order.
            Title a = new Title();
            a.pCode = ConvertData.ConvertToString(j["pCode"]);
            a.assistantType = ConvertData.ConvertToString(j["assistantType"]);
            // mustRelate is not taken from the JSON and is always blank.
            a.mustRelate = "";
            a.level = ConvertData.ConvertToString(j["level"]);
            // Only a status of "1" maps to "Y"; every other value gives "N".
            a.status = ConvertData.ConvertToString(j["status"]) == "1" ? "Y" : "N";
            a.fcurCode = ConvertData.ConvertToString(j["fcurCode"]);
            a.direction = ConvertData.ConvertToString(j["direction"]);
            a.fullName = ConvertData.ConvertToString(j["fullName"]);
            a.remark = ConvertData.ConvertToString(j["remark"]);
            // The flags useQuantity, last and useFcur become "Y" only when ConvertToStringBool
            // yields exactly "true", and "N" otherwise.
            a.useQuantity = ConvertData.ConvertToStringBool(j["useQuantity"]) == "true" ? "Y" : "N";
            a.unit = ConvertData.ConvertToString(j["unit"]);
            // Every node of one chart gets the same type name resolved in ConvertToTitle, not a
            // value read from the node.
            a.type = name;
            a.name = ConvertData.ConvertToString(j["name"]);
            a.last = ConvertData.ConvertToStringBool(j["last"]) == "true" ? "Y" : "N";
            a.code = ConvertData.ConvertToString(j["code"]);
            a.useFcur = ConvertData.ConvertToStringBool(j["useFcur"]) == "true" ? "Y" : "N";
            titleb.Add(a);
            // Recursion stops at nodes whose children array is empty.
            foreach (var item in j["children"])
                Title_set(item, type, name, ref titleb);
        }

        /// <summary>
        /// 科目表余额转换为数据库标准格式
        /// </summary>
        /// <param name="type"></param>
        /// <param name="arr"></param>
        /// <param name="titleb"></param>
        public static void ConvertToTitleBalance(string type, JArray arr, ref List<TitleBalance> titleb, string year, string month)
        {
            // The type string picks one converter for every item. "quantityWithFcur" shares the
            // quantity converter, and an unrecognised type adds nothing. Only the "all" converter
            // descends into children.
            foreach (var item in arr)
            {
                //综合本位币-all
                //数量金额余额-quantity
                //外币余额-fcur
                if (type == "all")
                    titleBalance_all(item, ref titleb, year, month);
                else if (type == "quantity" || type == "quantityWithFcur")
                    titleBalance_quantity(item, ref titleb, year, month);
                else if (type == "fcur")
                    titleBalance_fcur(item, ref titleb, year, month);
            }
        }

        /// <summary>
        /// 清理内存
        /// </summary>
        private static void clear_neicun()
        {
            // Forces a full collection, waits for finalizers, then collects again so that objects
            // released by those finalizers are reclaimed too. This runs at the start of every
            // balance node converted, including each recursive call of the "all" converter.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// 综合本位币余额
        /// 得保证是有序
        /// </summary>
        /// <param name="j"></param>
        /// <param name="tbMain"></param>
        private static void titleBalance_all(JToken j, ref List<TitleBalance> tbMain, string year, string month)
        {
            clear_neicun();
            // Unlike ValueOf(), this indexer throws when "fcurCode" is missing.
            string fcurCode = j["fcurCode"].ToString();
            string unit = ValueOf(j, "unit");
            // Nodes carrying a currency code or a unit are left out of the home-currency list.
            // Because this returns before the children loop, their whole subtree is left out too.
            if (!string.IsNullOrWhiteSpace(fcurCode) || !string.IsNullOrWhiteSpace(unit)) return;
            // Amounts in this format sit in a nested openingBalance object. ValueOf returns ""
            // when that object is absent or empty, so none of the amount maps get an entry.
            var openingBalance = j["openingBalance"];
            // Direction "1" sends the opening balance to the debit side, and any other value sends
            // it to the credit side. Debit and credit year totals are taken regardless of
            // direction.
            bool d = j["direction"].ToString() == "1" ? true : false;

            TitleBalance s = new TitleBalance();
            s.year = year;
            s.titleCode = ValueOf(j, "code");
            s.unit = ValueOf(j, "unit");
            // For direction "1" and openingBalance {"openingBalance":"100","debitTotal":"50"},
            // debitOpeningBalance gets month→"100", debitYearTotalAmount gets month→"50", and both
            // credit maps stay empty. Blank values add no key for the month.
            if (d && ValueOf(openingBalance, "openingBalance") != "")
                s.debitOpeningBalance.Add(month, ValueOf(openingBalance, "openingBalance"));
            if (!d && ValueOf(openingBalance, "openingBalance") != "")
                s.creditOpeningBalance.Add(month, ValueOf(openingBalance, "openingBalance"));
            if (ValueOf(openingBalance, "debitTotal") != "")
                s.debitYearTotalAmount.Add(month, ValueOf(openingBalance, "debitTotal"));
            if (ValueOf(openingBalance, "creditTotal") != "")
                s.creditYearTotalAmount.Add(month, ValueOf(openingBalance, "creditTotal"));
            // fcurCode is blank here because nodes with a currency code were already filtered out
            // above.
            s.fcurCode = "";
            // The parent is added before its children are visited, which keeps the list ordered
            // from parent to sub-account.
            tbMain.Add(s);

            var k = j["children"];
            foreach (var item in k)
            {
                titleBalance_all(item, ref tbMain, year, month);
            }

        }
        /// <summary>
        /// 数量金额余额
        /// </summary>
        /// <param name="j"></param>
        /// <param name="tbMain"></param>
        private static void titleBalance_quantity(JToken j, ref List<TitleBalance> tbMain, string year, string month)
        {
            clear_neicun();
            // Reads a flat row: amounts sit directly on the item, and the account code comes from
            // accountTitleCode rather than from code as in the nested "all" format.
            TitleBalance s = new TitleBalance();
            bool d = ValueOf(j, "direction") == "1" ? true : false;
            s.titleCode = ValueOf(j, "accountTitleCode");
            s.unit = ValueOf(j, "unit");
            if (d && ValueOf(j, "openingBalance") != "")
                s.debitOpeningBalance.Add(month, ValueOf(j, "openingBalance"));
            if (!d && ValueOf(j, "openingBalance") != "")
                s.creditOpeningBalance.Add(month, ValueOf(j, "openingBalance"));
            if (ValueOf(j, "debitTotal") != "")
                s.debitYearTotalAmount.Add(month, ValueOf(j, "debitTotal"));
            if (ValueOf(j, "creditTotal") != "")
                s.creditYearTotalAmount.Add(month, ValueOf(j, "creditTotal"));

            // Quantities follow the same direction rule as amounts: the opening quantity goes to
            // one side only, while year totals are copied to both sides when present.
            if (d && ValueOf(j, "openingBalanceQuantity") != "")
                s.quantityDebitOpeningBalance.Add(month, ValueOf(j, "openingBalanceQuantity"));
            if (!d && ValueOf(j, "openingBalanceQuantity") != "")
                s.quantityCreditOpeningBalance.Add(month, ValueOf(j, "openingBalanceQuantity"));
            if (ValueOf(j, "debitTotalQuantity") != "")
                s.quantityDebitYearTotalAmount.Add(month, ValueOf(j, "debitTotalQuantity"));
            if (ValueOf(j, "creditTotalQuantity") != "")
                s.quantityCreditYearTotalAmount.Add(month, ValueOf(j, "creditTotalQuantity"));

            s.year = year;

            // The currency code comes from the chart loaded by GetTitle, matched on account code,
            // and an account missing from the chart gets "". TitleList starts as null, so GetTitle
            // must have run before this.
            Title t = ExportAccountYQDZ.TitleList.Where(o => o.code == s.titleCode).FirstOrDefault();
            s.fcurCode = t != null ? t.fcurCode : "";
            // Foreign-currency totals and openings are copied whenever present, even for accounts
            // whose chart entry has a blank currency.
            if (ValueOf(j, "debitTotalFcur") != "")
                s.fcurDebitYearTotalAmount.Add(month, ValueOf(j, "debitTotalFcur"));
            if (ValueOf(j, "creditTotalFcur") != "")
                s.fcurCreditYearTotalAmount.Add(month, ValueOf(j, "creditTotalFcur"));
            if (d && ValueOf(j, "openingBalanceFcur") != "")
                s.fcurDebitOpeningBalance.Add(month, ValueOf(j, "openingBalanceFcur"));
            if (!d && ValueOf(j, "openingBalanceFcur") != "")
                s.fcurCreditOpeningBalance.Add(month, ValueOf(j, "openingBalanceFcur"));
            tbMain.Add(s);
        }

        /// <summary>
        /// 外币余额
        /// </summary>
        /// <param name="j"></param>
        /// <param name="tbMain"></param>
        private static void titleBalance_fcur(JToken j, ref List<TitleBalance> tbMain, string year, string month)
        {
            clear_neicun();
            TitleBalance s = new TitleBalance();
            bool d = ValueOf(j, "direction") == "1" ? true : false;
            s.titleCode = ValueOf(j, "accountTitleCode");
            // Foreign-currency rows carry no unit and no quantities. Otherwise the fields, the
            // direction rule and the chart lookup for fcurCode match the quantity converter.
            s.unit = "";
            if (d && ValueOf(j, "openingBalance") != "")
                s.debitOpeningBalance.Add(month, ValueOf(j, "openingBalance"));
            if (!d && ValueOf(j, "openingBalance") != "")
                s.creditOpeningBalance.Add(month, ValueOf(j, "openingBalance"));
            if (ValueOf(j, "debitTotal") != "")
                s.debitYearTotalAmount.Add(month, ValueOf(j, "debitTotal"));
            if (ValueOf(j, "creditTotal") != "")
                s.creditYearTotalAmount.Add(month, ValueOf(j, "creditTotal"));
            s.year = year;

            Title t = ExportAccountYQDZ.TitleList.Where(o => o.code == s.titleCode).FirstOrDefault();
            s.fcurCode = t != null ? t.fcurCode : "";

            if (ValueOf(j, "debitTotalFcur") != "")
                s.fcurDebitYearTotalAmount.Add(month, ValueOf(j, "debitTotalFcur"));
            if (ValueOf(j, "creditTotalFcur") != "")
                s.fcurCreditYearTotalAmount.Add(month, ValueOf(j, "creditTotalFcur"));
            if (d && ValueOf(j, "openingBalanceFcur") != "")
                s.fcurDebitOpeningBalance.Add(month, ValueOf(j, "openingBalanceFcur"));
            if (!d && ValueOf(j, "openingBalanceFcur") != "")
                s.fcurCreditOpeningBalance.Add(month, ValueOf(j, "openingBalanceFcur"));
            tbMain.Add(s);
        }

        /// <summary>
        /// 判断JToken是否为空，或则名称对应值是否为空，不要使用两个条件，返回非空值
        /// </summary>
        /// <param name="j"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string ValueOf(JToken j, string name)
        {
            // Returns "" for a null token, a token whose text is empty, or a missing key, so
            // callers can test a value against "" without null checks; otherwise it returns the
            // value's text. For example, for {"a":1}, name "b" gives "" and name "a" gives "1".
            if (j == null || j.ToString() == "") return "";
            else if (j[name] == null) return "";
            else return j[name].ToString();
        }

        /// <summary>
        /// 导出凭证，返回内部数据对象
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="docs"></param>
        public static void ConvertToDoc(JArray arr, out List<Docs> docs)
        {
            // docs is always assigned a new list, so any list the caller held is replaced.
            docs = new List<Docs>();
            foreach (var item in arr)
            {
                // Each voucher holds a header and a list of entries, and one Docs row is produced
                // per entry. Two vouchers with three and two entries give five rows.
                var doc = item["accountDocument"];
                var entArr = item["entryDtoList"];
                foreach (var ent in entArr)
                {
                    // Amounts, quantities, rates and the account code come from the nested
                    // accountEntry, while assistantCode and fcurCode are read from the entry
                    // wrapper itself.
                    var en = ent["accountEntry"];

                    Docs docitem = new Docs();
                    docitem.creditAmount = ConvertData.ConvertToString(en["creditAmount"]);
                    docitem.debitAmount = ConvertData.ConvertToString(en["debitAmount"]);
                    docitem.assistantType = ConvertData.ConvertToString(en["assistantType"]);
                    docitem.assistantCode = ConvertData.ConvertToString(ent["assistantCode"]);

                    // Header fields (maker, accountPeriod, receiptNum, number, type, journalDate)
                    // are repeated on every row of the same voucher.
                    docitem.makerName = ConvertData.ConvertToString(doc["makerName"]);
                    docitem.period = ConvertData.ConvertToString(doc["accountPeriod"]);
                    // billNo is not in the source data and is always blank.
                    docitem.billNo = "";
                    docitem.debitAmountQ = ConvertData.ConvertToString(en["debitAmountQ"]);
                    docitem.debitAmountF = ConvertData.ConvertToString(en["debitAmountF"]);
                    docitem.receiptNum = ConvertData.ConvertToString(doc["receiptNum"]);
                    docitem.unitPrice = ConvertData.ConvertToString(en["unitPrice"]);
                    docitem.exchangeRate = ConvertData.ConvertToString(en["exchangeRate"]);
                    docitem.summary = ConvertData.ConvertToString(en["summary"]);
                    docitem.titleCode = ConvertData.ConvertToString(en["accountTitleCode"]);
                    docitem.number = ConvertData.ConvertToString(doc["number"]);
                    docitem.creditAmountQ = ConvertData.ConvertToString(en["creditAmountQ"]);
                    docitem.creditAmountF = ConvertData.ConvertToString(en["creditAmountF"]);
                    docitem.type = ConvertData.ConvertToString(doc["type"]);
                    docitem.rowNum = ConvertData.ConvertToString(en["rowNum"]);
                    docitem.journalDate = ConvertData.ConvertToString(doc["journalDate"]);
                    docitem.fcurCode = ConvertData.ConvertToString(ent["fcurCode"]);

                    docs.Add(docitem);
                }
            }

        }
        public static void ConvertToAssistantBalance(JArray arr, ref List<AssistantBalance> assistantBalance, string year, string month)
        {
            foreach (var item in arr)
            {
                // Rows without an assistantCode are skipped, so only balances tied to an auxiliary
                // item are kept.
                if (ValueOf(item, "assistantCode") != "")
                {
                    AssistantBalance ab = new AssistantBalance();

                    // The main fields use ConvertData's two-argument overload, while the presence
                    // checks and the foreign-currency values use ValueOf.
                    bool d = ConvertData.ConvertToString(item, "direction") == "1" ? true : false;
                    ab.titleCode = ConvertData.ConvertToString(item, "accountTitleCode");
                    ab.year = year;
                    ab.assistantType = ConvertData.ConvertToString(item, "assistantType");
                    ab.assistantCode = ConvertData.ConvertToString(item, "assistantCode");
                    ab.unit = ConvertData.ConvertToString(item, "unit");
                    // Direction "1" puts the opening balance and opening quantity on the debit
                    // side, and any other value puts them on the credit side. Debit and credit
                    // totals are copied whenever present.
                    if (d && ValueOf(item, "openingBalance") != "")
                        ab.debitOpeningBalance.Add(month, ConvertData.ConvertToString(item, "openingBalance"));
                    if (ValueOf(item, "debitTotal") != "")
                        ab.debitYearTotalAmount.Add(month, ConvertData.ConvertToString(item, "debitTotal"));

                    if (d && ValueOf(item, "openingBalanceQuantity") != "")
                        ab.quantityDebitOpeningBalance.Add(month, ConvertData.ConvertToString(item, "openingBalanceQuantity"));
                    if (ValueOf(item, "debitTotalQuantity") != "")
                        ab.quantityDebitYearTotalAmount.Add(month, ConvertData.ConvertToString(item, "debitTotalQuantity"));

                    if (!d && ValueOf(item, "openingBalance") != "")
                        ab.creditOpeningBalance.Add(month, ConvertData.ConvertToString(item, "openingBalance"));
                    if (ValueOf(item, "creditTotal") != "")
                        ab.creditYearTotalAmount.Add(month, ConvertData.ConvertToString(item, "creditTotal"));

                    if (ValueOf(item, "creditTotalQuantity") != "")
                        ab.quantityCreditYearTotalAmount.Add(month, ConvertData.ConvertToString(item, "creditTotalQuantity"));

                    if (!d && ValueOf(item, "openingBalanceQuantity") != "")
                        ab.quantityCreditOpeningBalance.Add(month, ConvertData.ConvertToString(item, "openingBalanceQuantity"));

                    // The currency code comes from the chart loaded by GetTitle, as for the title
                    // balances, and an account not in the chart gets "".
                    Title t = ExportAccountYQDZ.TitleList.Where(o => o.code == ab.titleCode).FirstOrDefault();
                    ab.fcurCode = t != null ? t.fcurCode : "";

                    if (ValueOf(item, "debitTotalFcur") != "")
                        ab.fcurDebitYearTotalAmount.Add(month, ValueOf(item, "debitTotalFcur"));
                    if (ValueOf(item, "creditTotalFcur") != "")
                        ab.fcurCreditYearTotalAmount.Add(month, ValueOf(item, "creditTotalFcur"));
                    if (d && ValueOf(item, "openingBalanceFcur") != "")
                        ab.fcurDebitOpeningBalance.Add(month, ValueOf(item, "openingBalanceFcur"));
                    if (!d && ValueOf(item, "openingBalanceFcur") != "")
                        ab.fcurCreditOpeningBalance.Add(month, ValueOf(item, "openingBalanceFcur"));

                    assistantBalance.Add(ab);
                }

            }
        }
    }
}
