using ComonBase;
using ExportAccountBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ExportAccountZENTAVEL2
{
    /// <summary>
    /// All members are static, and the only state is the two parent-lookup lists below, which each
    /// title conversion overwrites.
    /// </summary>
    public class ConvertNingMengYun
    {
        /// <summary>
        /// Holds the Id, parent Id and code (Co) of the title array ToTitle is converting, and
        /// Title reads it to turn a Pid into the parent's code. It is reassigned for every array,
        /// so a parent is only found if it sits in the same array as its child.
        /// </summary>
        static List<TitlePInfo> TitlePInfoList;
        /// <summary>
        /// Plays the same role for ToTitlePro and TitlePro, keyed by asubId, parentId and asubCode.
        /// </summary>
        static List<TitlePInfoPro> TitlePInfoProList;

        /// <summary>
        /// Minimal shape for deserializing abbreviated title rows; Json.NET fills only these three
        /// properties and ignores the other keys of each row.
        /// </summary>
        class TitlePInfo
        {
            public string Id { get; set; }
            public string Pid { get; set; }
            public string Co { get; set; }
        }
        /// <summary>
        /// Camel-case counterpart of TitlePInfo, filled from the data arrays that ToTitlePro reads.
        /// </summary>
        class TitlePInfoPro
        {
            public string asubId { get; set; }
            public string parentId { get; set; }
            public string asubCode { get; set; }
        }
        /// <summary>
        /// Pairs a types string with a list of codes; both start out empty rather than null.
        /// </summary>
        class types_acode
        {
            public string types = "";
            public List<string> codes = new List<string>();
        }


        /// <summary>
        /// Returns the assistant type code unchanged. Titles, assistants and assistant types pass
        /// their type codes through it, so a mapping added here reaches all three.
        /// </summary>
        private static string GetAssistantType(string type)
        {
            return type;
        }
        /// <summary>
        /// Maps the numeric account category code 1 to 9 to its Chinese category name: 1 asset, 2
        /// liability, 3 common, 4 equity, 5 cost, 6 profit and loss, 7 net assets, 8 income, 9
        /// expense. Any other value, including empty, yields "", which Title and TitlePro treat as
        /// a failed conversion.
        /// </summary>
        private static string GetTitleType(string type)
        {
            switch (type)
            {
                case "1":
                    return "资产";
                case "2":
                    return "负债";
                case "3":
                    return "共同";
                case "4":
                    return "权益";
                case "5":
                    return "成本";
                case "6":
                    return "损益";
                case "7":
                    return "净资产";
                case "8":
                    return "收入";
                case "9":
                    return "费用";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Builds two outputs from the same rows array. assistantType gets one entry per row, built
        /// field by field, and typelist is deserialized by Json.NET from the same rows, so both
        /// lists follow row order. A missing rows key makes the foreach throw, and nothing here
        /// catches it.
        /// </summary>
        public static void ToAssistantType(string text,out List<AssistantType> assistantType, out List<AAType> typelist)
        {
            assistantType = new List<AssistantType>();
            JObject jb = JObject.Parse(text);
            JArray data = (JArray)jb["rows"];
            foreach (var itemData in data)
            {
                assistantType.Add(new AssistantType()
                {
                    name = ConvertData.ConvertToString(itemData["AA_TYPE_NAME"]),
                    type = GetAssistantType(ConvertData.ConvertToString(itemData["AA_TYPE"])),
                    remark = "",
                });
            }
            // Re-serializes the rows token and lets Json.NET map its keys onto AAType properties
            // by name, dropping keys that have no matching property.
            typelist = JsonConvert.DeserializeObject<List<AAType>>((jb["rows"]).ToString());
        }
        /// <summary>
        /// Converts one abbreviated title row into a Title, appends it to title, and returns false
        /// when its AT category is unknown. It relies on TitlePInfoList holding the row's own
        /// array, which ToTitle sets before calling it.
        /// </summary>
        private static bool Title(ref List<int> lenlist, JToken t, ref List<Title> title, out string errMsg)
        {
            // Uses NingMengYunDz's currency list when it is set and otherwise NingMengYunCw's. The
            // list is only consulted when the row lists currency ids.
            List<CurrencyInfo> ss = null;
            if (NingMengYunDz.CurrencyInfoList != null)
                ss = NingMengYunDz.CurrencyInfoList;
            else
                ss = NingMengYunCw.CurrencyInfoList;
            errMsg = "";
            // Reading Co with ToString throws when the key is missing, and ToTitle's catch turns
            // that into a false result.
            var code = t["Co"].ToString();
            var pid = ConvertData.ConvertToString(t["Pid"]);
            var pcode = "";
            // A Pid of "0" marks a top-level title with no parent code. Otherwise the parent is
            // looked up by Id in the current array, and if it is absent pCode stays empty instead
            // of failing.
            if (pid != "0")
            {
                var p = TitlePInfoList.Where(o => o.Id == pid).FirstOrDefault();
                pcode = p == null ? "" : p.Co;
            }

            // FCIDS is a comma-separated list of currency ids. Empty segments are dropped, so
            // "3,,5" yields ids 3 and 5. Each id is compared with a currency's id in string form,
            // and ids with no matching currency are skipped silently.
            var ff = ConvertData.ConvertToString(t["FCIDS"]) ?? "";
            var fcids = ff.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            List<string> strs = new List<string>();
            foreach (var id in fcids)
            {
                var info = ss.Where(o => o.id.ToString() == id).FirstOrDefault();
                if (info != null)
                    strs.Add(info.name);
            }


            // ASCD holds the comma-separated assistant type codes of the title, which are joined
            // back with commas after passing through GetAssistantType. A missing ASCD key throws
            // on ToString.
            var bb = t["ASCD"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var aas = new List<string>();
            foreach (var itemAss in bb)
                aas.Add(GetAssistantType(itemAss));
            // S "0" becomes status "Y" and anything else "N". Dir "2" becomes direction "-1",
            // while other values such as "1" pass through. Q "1" turns on quantity accounting.
            // useFcur is "Y" whenever FCIDS is non-empty, even if none of its ids matched a
            // currency, so fcurCode can be empty while useFcur is "Y".
            title.Add(new Title()
            {
                pCode = pcode,
                assistantType = string.Join(",", aas),
                mustRelate = "Y",
                level = ConvertData.ConvertToString(t["AL"]),
                status = ConvertData.ConvertToString(t["S"]) == "0" ? "Y" : "N",
                fcurCode = string.Join(",", strs),
                direction = ConvertData.ConvertToString(t["Dir"]) == "2" ? "-1" : ConvertData.ConvertToString(t["Dir"]),
                fullName = "",
                remark = "",
                useQuantity = ConvertData.ConvertToString(t["Q"]) == "1" ? "Y" : "N",
                unit = ConvertData.ConvertToString(t["MU"]),
                type = GetTitleType(ConvertData.ConvertToString(t["AT"])),
                name = ConvertData.ConvertToString(t["AN"]),
                last = ConvertData.ConvertToStringBool(t["IsLeafNode"]) == "true" ? "Y" : "N",
                code = ConvertData.ConvertToString(t["Co"]),
                useFcur = ff != "" ? "Y" : "N",
            });
            // The entry is appended before this check, so on failure the list still ends with the
            // title whose category was not recognised.
            if (title[title.Count - 1].type == "")
            {
                // The message says the accounting standard is unknown and the title type could not
                // be mapped.
                errMsg = "未知会计准则，对应科目类型失败";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses text, walks every array found under the d key and converts each row through
        /// Title. It returns false on the first unknown category or on any exception, and title
        /// keeps whatever was converted before the failure.
        /// </summary>
        public static bool ToTitle(out string errMsg, string text, out List<Title> title)
        {
            errMsg = "";
            List<int> lenlist = new List<int>();
            title = new List<Title>();
            try
            {
                JObject jb = JObject.Parse(text);
                JToken d = jb["d"];
                // When d is an object, its children are properties and First is each property's
                // value. Every property whose value is an array is therefore treated as a batch of
                // title rows, and other values are skipped.
                foreach (JToken token in d.Children())
                {
                    if (token.First.Type != JTokenType.Array) continue;
                    var a = (JArray)token.First;
                    // The lookup list is replaced before this array's rows are converted, so Title
                    // resolves parents only among rows of this same array.
                    TitlePInfoList = JsonConvert.DeserializeObject<List<TitlePInfo>>((a).ToString());
                    if (a != null)
                    {
                        foreach (var itemT in a)
                        {
                            // Stops at the first failure, and later arrays are not processed.
                            if (!Title(ref lenlist, itemT, ref title, out errMsg))
                                return false;
                        }
                    }
                }
                // Reaching this point means every array converted; a d with no arrays also returns
                // true, with an empty title list.
                return true;
                
            }
            catch
            {
                // Any exception, such as malformed JSON or a missing d key, ends in false. errMsg
                // is only set by Title, so in this case it stays "".
                return false;
            }
        }

        /// <summary>
        /// Does the same conversion as Title for camelCase rows. Parents are resolved through
        /// TitlePInfoProList, and currencies always come from NingMengYunCwJpro with no fallback.
        /// </summary>
        private static bool TitlePro(ref List<int> lenlist, JToken t, ref List<Title> title, out string errMsg)
        {
            List<CurrencyInfo> ss = NingMengYunCwJpro.CurrencyInfoList;
            errMsg = "";
            var pid = ConvertData.ConvertToString(t["parentId"]);
            var pcode = "";
            if (pid != "0")
            {
                var p = TitlePInfoProList.Where(o => o.asubId == pid).FirstOrDefault();
                pcode = p == null ? "" : p.asubCode;
            }

            // fcIds handling mirrors Title: empty segments are dropped, unknown ids are skipped,
            // and useFcur depends only on the raw string being non-empty.
            var ff = ConvertData.ConvertToString(t["fcIds"]) ?? "";
            var fcids = ff.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            List<string> strs = new List<string>();
            foreach (var id in fcids)
            {
                var info = ss.Where(o => o.id.ToString() == id).FirstOrDefault();
                if (info != null)
                    strs.Add(info.name);
            }


            // A missing aatypes key throws on ToString, and ToTitlePro's catch reports that as
            // false.
            var bb = t["aatypes"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var aas = new List<string>();
            foreach (var itemAss in bb)
                aas.Add(GetAssistantType(itemAss));
            title.Add(new Title()
            {
                pCode = pcode,
                assistantType = string.Join(",", aas),
                mustRelate = "Y",
                level = ConvertData.ConvertToString(t["asubLevel"]),
                status = ConvertData.ConvertToString(t["status"]) == "0" ? "Y" : "N",
                fcurCode = string.Join(",", strs),
                direction = ConvertData.ConvertToString(t["direction"]) == "2" ? "-1" : ConvertData.ConvertToString(t["direction"]),
                fullName = "",
                remark = "",
                useQuantity = ConvertData.ConvertToString(t["quantityAccounting"]) == "1" ? "Y" : "N",
                unit = ConvertData.ConvertToString(t["measureUnit"]),
                type = GetTitleType(ConvertData.ConvertToString(t["asubType"])),
                name = ConvertData.ConvertToString(t["asubName"]),
                last = ConvertData.ConvertToStringBool(t["isLeafNode"]) == "true" ? "Y" : "N",
                code = ConvertData.ConvertToString(t["asubCode"]),
                useFcur = ff != "" ? "Y" : "N",
            });
            // As in Title, the failing entry stays at the end of title.
            if (title[title.Count - 1].type == "")
            {
                errMsg = "未知会计准则，对应科目类型失败";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Mirrors ToTitle over the data key. Each array found there refreshes TitlePInfoProList
        /// before its rows go through TitlePro, and any exception is reported as false with errMsg
        /// left "".
        /// </summary>
        public static bool ToTitlePro(out string errMsg, string text, out List<Title> title)
        {
            errMsg = "";
            List<int> lenlist = new List<int>();
            title = new List<Title>();
            try
            {
                JObject jb = JObject.Parse(text);
                JToken d = jb["data"];
                foreach (JToken token in d.Children())
                {
                    if (token.First.Type != JTokenType.Array) continue;
                    var a = (JArray)token.First;
                    TitlePInfoProList = JsonConvert.DeserializeObject<List<TitlePInfoPro>>((a).ToString());
                    if (a != null)
                    {
                        foreach (var itemT in a)
                        {
                            if (!TitlePro(ref lenlist, itemT, ref title, out errMsg))
                                return false;
                        }
                    }
                }
                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Flattens each voucher into one Docs entry per line, appended to list. Any exception
        /// stops conversion and is passed on to the caller.
        /// </summary>
        public static void ToDocs(string text, ref List<Docs> list, List<Title> TitleList)
        {


            try
            {
                JObject jb = JObject.Parse(text);

                JArray vouchers = (JArray)jb["vouchers"];
                // A missing vouchers key leaves vouchers null and the loop throws, and the
                // rethrowing catch passes that on.
                foreach (var voucher in vouchers)
                {
                    // Row numbers restart at 1 for every voucher and count its lines in order.
                    int rownum = 1;
                    JArray voucherlines = (JArray)voucher["voucherline"];
                    foreach (var line in voucherlines)
                    {
                        JToken lineitem = null;
                        JArray aaDetail = (JArray)line["aaDetail"];
                        List<string> aaNums = new List<string>();
                        // Each aaDetail entry contributes its AANum, and these are later joined
                        // with commas into assistantCode. A line without an aaDetail key throws
                        // here.
                        foreach (var ci in aaDetail)
                            aaNums.Add(ci["AANum"] + "");

                        lineitem = aaDetail.First;
                        // The default assistant type is the first detail's AAType mapped through
                        // GetAAType. A line with an empty aaDetail array gets "" before the title
                        // override.
                        string assistantType = lineitem != null ? GetAAType(lineitem["AAType"] + "") : "";

                        // A title whose code equals ASUB_CODE replaces that default with its own
                        // assistantType, so the Title list takes precedence over the detail data.
                        var _title = TitleList.Where(o => o.code == line["ASUB_CODE"] + "").FirstOrDefault();
                        if (_title != null)
                            assistantType = _title.assistantType;
                        var credit = ConvertData.ConvertToString(line["CREDIT"]);
                        var debit = ConvertData.ConvertToString(line["DEBIT"]);
                        var fc_rate = ConvertData.ConvertToString(line["FC_RATE"]);
                        var fc = ConvertData.ConvertToString(line["FC_AMOUNT"]);
                        var fc_name = ConvertData.ConvertToString(line["FC_NAME"]);
                        // A side's quantity is "0" only when its amount string is exactly
                        // "0.00000000", and otherwise it is QUANTITY. A side's foreign amount is
                        // "0.0" when its amount parses to zero, and otherwise it is FC_AMOUNT. For
                        // DEBIT "100.00000000", CREDIT "0.00000000" and FC_AMOUNT "15",
                        // debitAmountF is "15" and creditAmountF is "0.0". receiptNum falls back
                        // to "0" when ATTACHMENTS is absent or empty.
                        list.Add(new Docs()
                        {
                            creditAmount = ConvertData.ConvertToString(line["CREDIT"]),
                            debitAmount = ConvertData.ConvertToString(line["DEBIT"]),
                            assistantType = assistantType,
                            assistantCode = string.Join(",", aaNums),
                            makerName = ConvertData.ConvertToString(voucher["PREPARED_BY"]),
                            period = Convert.ToDateTime(voucher["V_DATE"] + "").ToString("yyyyMM"),
                            billNo = "",
                            debitAmountQ = ConvertData.ConvertToString(line["DEBIT"]) == "0.00000000" ? "0" : (line["QUANTITY"] + ""),
                            debitAmountF = Convert.ToDouble(debit) == 0 ? "0.0" : fc,
                            receiptNum = ConvertData.ConvertToString(string.IsNullOrEmpty(voucher["ATTACHMENTS"] + "") ? "0" : (voucher["ATTACHMENTS"] + "")),
                            unitPrice = ConvertData.ConvertToString(line["PRICE"]),
                            exchangeRate = fc_rate,
                            summary = ConvertData.ConvertToString(line["DESCRIPTION"]),
                            titleCode = ConvertData.ConvertToString(line["ASUB_CODE"]),
                            number = ConvertData.ConvertToString(voucher["V_NUM"]),
                            creditAmountQ = ConvertData.ConvertToString(line["CREDIT"]) == "0.00000000" ? "0" : ConvertData.ConvertToString(line["QUANTITY"]),
                            creditAmountF = Convert.ToDouble(credit) == 0 ? "0.0" : fc,
                            type = ConvertData.ConvertToString(voucher["VG_NAME"]),
                            rowNum = (rownum++) + "",
                            journalDate = Convert.ToDateTime(voucher["V_DATE"] + "").ToString("yyyy-MM-dd"),
                            fcurCode = fc_name
                        });
                    }
                }
            }
            catch (Exception ex)
            { throw; }
        }
        public static void ToDocsPro(string text, ref List<Docs> list, List<Title> TitleList)
        {
            try
            {
                JObject jb = JObject.Parse(text);
                // data.data and voucherLines are re-parsed from their string form, so they must
                // hold JSON arrays. A missing inner key gives "" and JArray.Parse throws.
                var da = jb["data"]["data"];
                JArray vouchers = JArray.Parse(da + "");
                foreach (var voucher in vouchers)
                {
                    int rownum = 1;
                    JArray voucherlines = JArray.Parse(voucher["voucherLines"]+"");
                    foreach (var line in voucherlines)
                    {
                        List<string> aatypes = new List<string>();
                        List<string> aanums = new List<string>();
                        // aacode is a comma-separated list of assistant entry ids. Each id found
                        // by aaeId adds its aaType and aaNum at the same position of the two
                        // lists, so assistantType and assistantCode stay aligned. Unknown ids are
                        // skipped, including the single "" that an empty aacode produces.
                        var aacode = line["aacode"] + "";
                        string[] aaids = aacode.Split(",");
                        foreach (var aaid in aaids)
                        {
                            var ass = NingMengYunCwJpro.AssistantInfoList.Where(o => o.aaeId == aaid).FirstOrDefault();
                            if (ass != null)
                            {
                                aatypes.Add(ass.aaType);
                                aanums.Add(ass.aaNum);
                            }
                        }
                        var credit = ConvertData.ConvertToString(line["credit"]);
                        var debit = ConvertData.ConvertToString(line["debit"]);
                        var fc_rate = ConvertData.ConvertToString(line["fcRate"]);
                        var fc = ConvertData.ConvertToString(line["fcAmount"]);
                        var fc_name = ConvertData.ConvertToString(line["fcName"]);
                        
                        list.Add(new Docs()
                        {
                            creditAmount = ConvertData.ConvertToString(line["credit"]),
                            debitAmount = ConvertData.ConvertToString(line["debit"]),
                            assistantType = string.Join(",", aatypes),
                            assistantCode = string.Join(",", aanums),
                            makerName = ConvertData.ConvertToString(voucher["preparedBy"]),
                            period = Convert.ToDateTime(voucher["vdate"] + "").ToString("yyyyMM"),
                            billNo = "",
                            debitAmountQ = ConvertData.ConvertToString(line["debit"]) == "0.00000000" ? "0" : (line["quantity"] + ""),
                            debitAmountF = Convert.ToDouble(debit) == 0 ? "0.0" : fc,
                            receiptNum = ConvertData.ConvertToString(string.IsNullOrEmpty(voucher["attachments"] + "") ? "0" : (voucher["attachments"] + "")),
                            unitPrice = ConvertData.ConvertToString(line["price"]),
                            exchangeRate = fc_rate,
                            summary = ConvertData.ConvertToString(line["description"]),
                            titleCode = ConvertData.ConvertToString(line["asubCode"]),
                            number = ConvertData.ConvertToString(voucher["vnum"]),
                            creditAmountQ = ConvertData.ConvertToString(line["credit"]) == "0.00000000" ? "0" : ConvertData.ConvertToString(line["quantity"]),
                            creditAmountF = Convert.ToDouble(credit) == 0 ? "0.0" : fc,
                            type = ConvertData.ConvertToString(voucher["vgName"]),
                            rowNum = (rownum++) + "",
                            journalDate = Convert.ToDateTime(voucher["vdate"] + "").ToString("yyyy-MM-dd"),
                            fcurCode = fc_name
                        });
                    }
                }
            }
            catch (Exception ex)
            { throw; }
        }
        /// <summary>
        /// Appends one first-level leaf Assistant per entry of rows, coded by AA_NUM and typed by
        /// AA_TYPE. Fields the source lacks are set to "" or to fixed flags. A missing rows key
        /// throws.
        /// </summary>
        public static void ToAssistant(string text, ref List<Assistant> list)
        {
            JObject jb = JObject.Parse(text);
            JArray rows = (JArray)jb["rows"];
            foreach (var t in rows)
            {
                list.Add(new Assistant()
                {
                    parentCode = "",
                    assistantType = GetAssistantType(ConvertData.ConvertToString(t["AA_TYPE"])),
                    assistantLevel = "1",
                    taxpayerNum = "",
                    specification = ConvertData.ConvertToString(t["STOCK_MODEL"]),
                    inventoryType = "",
                    fullName = "",
                    remark = "",
                    unit = ConvertData.ConvertToString(t["UNIT"]),
                    name = ConvertData.ConvertToString(t["AA_NAME"]),
                    last = "Y",
                    code = ConvertData.ConvertToString(t["AA_NUM"]),
                    hasExt = "N",
                });
            }
        }
        /// <summary>
        /// Camel-case version of ToAssistant reading data.data. Each row must be a JSON object
        /// because it is cast to JObject.
        /// </summary>
        public static void ToAssistantPro(string text, ref List<Assistant> list)
        {
            JObject jb = JObject.Parse(text);
            JArray rows = (JArray)jb["data"]["data"];
            foreach (var _t in rows)
            {
                JObject _Content = (JObject)_t;
                // stockModel and unit are optional and become "" when the property is absent,
                // while aaType, aaName and aaNum are read directly.
                var stockModel = _Content.Property("stockModel") == null ? "" : ConvertData.ConvertToString(_t["stockModel"]);
                var unit = _Content.Property("unit") == null ? "" : ConvertData.ConvertToString(_t["unit"]);
                list.Add(new Assistant()
                {
                    parentCode = "",
                    assistantType = GetAssistantType(ConvertData.ConvertToString(_t["aaType"])),
                    assistantLevel = "1",
                    taxpayerNum = "",
                    specification = stockModel,
                    inventoryType = "",
                    fullName = "",
                    remark = "",
                    unit = unit,
                    name = ConvertData.ConvertToString(_t["aaName"]),
                    last = "Y",
                    code = ConvertData.ConvertToString(_t["aaNum"]),
                    hasExt = "N",
                });
            }
        }
        /// <summary>
        /// Builds one TitleBalance per title row of Items, taking opening balances and year totals
        /// for the month of dt. Movement and end-balance fields are fixed at "0". Rows marked
        /// AssistingAccounting 2 are left to ToAssistantBalance, and exceptions propagate to the
        /// caller.
        /// </summary>
        public static void ToTitleBalance(string text, DateTime dt, ref List<TitleBalance> list)
        {
            List<CurrencyInfo> ss = null;
            if (NingMengYunDz.CurrencyInfoList != null)
                ss = NingMengYunDz.CurrencyInfoList;
            else
                ss = NingMengYunCw.CurrencyInfoList;
            // year has four digits and month two. month keys every one-entry dictionary below, so
            // dt decides the period the figures belong to.
            string year = dt.ToString("yyyy");
            string month = dt.ToString("MM");
            // alevel is the level of the previously kept row, and it starts at 1 for the first
            // row.
            int alevel = 1;
            int asuclevel = 1;
            JObject jbEx = JObject.Parse(text);
            JArray data = (JArray)jbEx["Items"];
            foreach (var itemB in data)
            {
                // A missing or non-numeric AssistingAccounting or AsubLevel throws
                // FormatException, because null + "" gives "" and Convert.ToInt32 rejects it.
                int assistingAccounting = Convert.ToInt32(itemB["AssistingAccounting"]+"");
                if (assistingAccounting == 2)
                    continue;
                asuclevel = Convert.ToInt32(itemB["AsubLevel"]+"");
                // When a row with AssistingAccounting 0 is deeper than the row before it, the
                // entry just added for that predecessor is removed. With parents listed before
                // their children, only leaf titles keep a balance: for 1001 at level 1 followed by
                // 100101 at level 2, the 1001 entry is dropped. list must not be empty when this
                // fires, because RemoveAt(-1) throws.
                if (assistingAccounting ==0 && asuclevel > alevel)
                {
                    list.RemoveAt(list.Count - 1);
                }
                // Skipped rows never update alevel, so level comparisons only see rows that
                // produced an entry.
                alevel = asuclevel;
                // Direction "1" puts Initial, InitialFC and InitialQut on the debit opening side,
                // "2" puts them on the credit side, and any other value zeroes both. For Direction
                // "2" and Initial "500", creditOpeningBalance is {month: "500"} and
                // debitOpeningBalance is {month: "0"}.
                var direction = ConvertData.ConvertToString(itemB["Direction"]);
                var fcurCode = ConvertData.ConvertToString(itemB["Fcid"]);
                // Fcid is compared with currency ids as strings, and no match, including an empty
                // Fcid, leaves fcurCode empty. The currency list must be set, since Where on null
                // throws.
                var _fcurCode = ss.Where(o => o.id.ToString() == fcurCode).FirstOrDefault();
                list.Add(new TitleBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["InitialFC"]) : "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["Initial"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { month, "0" } },
                    debitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["InitialFC"]) : "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["Debit"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurCode = _fcurCode == null ? "" : _fcurCode.name,
                    fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["InitialQut"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["DebitQut"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["Initial"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["Credit"]) } },
                    titleCode = ConvertData.ConvertToString(itemB["AsubCode"]),
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["CreditQut"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["DebitFC"]) } },
                    year = year,
                    unit = "",
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["CreditFC"]) } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["InitialQut"]) : "0" } },
                });
            }
        }
        /// <summary>
        /// Any exception here stops conversion and is passed on to the caller, as in
        /// ToTitleBalance.
        /// </summary>
        public static void ToTitleBalancePro(string text, DateTime dt, ref List<TitleBalance> list)
        {
            try
            {
                // Follows the same flow as ToTitleBalance over camelCase keys, with currencies
                // taken only from NingMengYunCwJpro.
                List<CurrencyInfo> ss = NingMengYunCwJpro.CurrencyInfoList;
                string year = dt.ToString("yyyy");
                string month = dt.ToString("MM");
                int alevel = 1;
                int asuclevel = 1;
                JObject jbEx = JObject.Parse(text);
                // A missing data key throws on the inner index, and a missing items key yields
                // null, so the loop throws.
                JArray data = (JArray)jbEx["data"]["items"];
                foreach (var itemB in data)
                {
                    int assistingAccounting = Convert.ToInt32(itemB["assistingAccounting"] + "");
                    if (assistingAccounting == 2)
                        continue;
                    asuclevel = Convert.ToInt32(itemB["asubLevel"] + "");
                    // As in ToTitleBalance, a row with assistingAccounting 0 that is deeper than
                    // its predecessor removes the predecessor's entry.
                    if (assistingAccounting == 0 && asuclevel > alevel)
                    {
                        list.RemoveAt(list.Count - 1);
                    }
                    alevel = asuclevel;
                    var direction = ConvertData.ConvertToString(itemB["direction"]);
                    var fcurCode = ConvertData.ConvertToString(itemB["fcid"]);
                    var _fcurCode = ss.Where(o => o.id.ToString() == fcurCode).FirstOrDefault();
                    list.Add(new TitleBalance()
                    {
                        fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initialFC"]) : "0" } },
                        debitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initial"]) : "0" } },
                        creditAmount = new Dictionary<string, string>() { { month, "0" } },
                        debitAmount = new Dictionary<string, string>() { { month, "0" } },
                        fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                        quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                        creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initialFC"]) : "0" } },
                        debitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debit"]) } },
                        fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                        fcurCode = _fcurCode == null ? "" : _fcurCode.name,
                        fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initialQut"]) : "0" } },
                        quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debitQut"]) } },
                        creditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initial"]) : "0" } },
                        creditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["credit"]) } },
                        titleCode = ConvertData.ConvertToString(itemB["asubCode"]),
                        quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["creditQut"]) } },
                        fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debitFC"]) } },
                        year = year,
                        unit = "",
                        fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["creditFC"]) } },
                        quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initialQut"]) : "0" } },
                    });
                }
            }
            catch (Exception ex)
            { throw; }
            
        }

        /// <summary>
        /// Maps three account names to single-letter assistant types: accounts payable to "s",
        /// accounts receivable to "c" and inventory goods to "i". Any other name is returned
        /// unchanged, so an unmapped name becomes the type itself unless a matching title overrides
        /// it.
        /// </summary>
        private static string GetAAType(string name)
        {
            switch (name)
            {
                case "应付账款":
                    return "s";
                case "应收账款":
                    return "c";
                case "库存商品":
                    return "i";
                default:
                    return name;
            }
        }
        /// <summary>
        /// Builds one AssistantBalance per Items row with AssistingAccounting "2", which are the
        /// rows ToTitleBalance skips. It uses the same month-keyed dictionaries, direction rules
        /// and currency lookup. The title code and assistant codes are packed into AsubCode and
        /// AsubName as underscore-separated segments and are unpacked here.
        /// </summary>
        public static void ToAssistantBalance(string text, DateTime dt, ref List<AssistantBalance> list, List<Title> TitleList)
        {
            List<CurrencyInfo> ss = null;
            if (NingMengYunDz.CurrencyInfoList != null)
                ss = NingMengYunDz.CurrencyInfoList;
            else
                ss = NingMengYunCw.CurrencyInfoList;
            string year = dt.ToString("yyyy");
            string month = dt.ToString("MM");
            JObject jbEx = JObject.Parse(text);
            JArray data = (JArray)jbEx["Items"];
            foreach (var itemB in data)
            {
                // The test compares the raw text, so only the exact string "2" qualifies, whereas
                // ToTitleBalance compares the parsed integer.
                if ((itemB["AssistingAccounting"] + "") != "2")
                    continue;
                string asubCode_ = itemB["AsubCode"] + "";
                // AsubCode is split on underscores with empty segments kept. The first segment is
                // the title code, and the remaining segments, joined with commas, form the
                // assistant code. For "1122_C001_D02" that gives titleCode "1122" and
                // assistantCode "C001,D02". With no underscore the only segment is kept, so
                // assistantCode equals the title code.
                string[] all_zhsxcodes = asubCode_.Split(new string[] { "_" }, StringSplitOptions.None);

                List<string> code_tmps = new List<string>(all_zhsxcodes);
                var accountCode = code_tmps[0];
                if (code_tmps.Count > 1)
                    code_tmps.RemoveAt(0);

                string asubName_ = itemB["AsubName"] + "";
                // The first underscore segment of AsubName, mapped through GetAAType, is the
                // default assistant type.
                string[] all_zhsxnames = asubName_.Split(new string[] { "_" }, StringSplitOptions.None);
                string assType = GetAAType(all_zhsxnames[0]);



                // A title whose code equals the first code segment replaces that default with its
                // own assistantType.
                var _title = TitleList.Where(o => o.code == all_zhsxcodes[0]).FirstOrDefault();
                if (_title != null)
                    assType = _title.assistantType;

                string assCode = string.Join(",", code_tmps);

                var direction = ConvertData.ConvertToString(itemB["Direction"]);
                var fcurCode = ConvertData.ConvertToString(itemB["Fcid"]);
                var _fcurCode = ss.Where(o => o.id.ToString() == fcurCode).FirstOrDefault();
                list.Add(new AssistantBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["InitialFC"]) : "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["Initial"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { month, "0" } },
                    debitAmount = new Dictionary<string, string>() { { month, "0" } },

                    // 辅助类别
                    assistantType = assType,
                    assistantCode = assCode,
                    fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["InitialFC"]) : "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["Debit"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                    fcurCode = _fcurCode==null?"":_fcurCode.name,
                    fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["InitialQut"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["DebitQut"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["Initial"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["Credit"]) } },
                    titleCode = accountCode,
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["CreditQut"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["DebitFC"]) } },
                    year = year,
                    unit = "",
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["CreditFC"]) } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["InitialQut"]) : "0" } },
                });
            }
        }
        /// <summary>
        /// Camel-case counterpart of ToAssistantBalance reading data.items, with currencies from
        /// NingMengYunCwJpro. Code and name splitting and the title override work the same way, and
        /// exceptions are rethrown to the caller.
        /// </summary>
        public static void ToAssistantBalancePro(string text, DateTime dt, ref List<AssistantBalance> list, List<Title> TitleList)
        {
            try
            {
                List<CurrencyInfo> ss = NingMengYunCwJpro.CurrencyInfoList;

                string year = dt.ToString("yyyy");
                string month = dt.ToString("MM");
                JObject jbEx = JObject.Parse(text);
                JArray data = (JArray)jbEx["data"]["items"];
                foreach (var itemB in data)
                {
                    if ((itemB["assistingAccounting"] + "") != "2")
                        continue;
                    string asubCode_ = itemB["asubCode"] + "";
                    // Uses the same split as ToAssistantBalance: the first segment becomes
                    // titleCode, and the remaining segments, or the only segment when there is no
                    // underscore, become assistantCode.
                    string[] all_zhsxcodes = asubCode_.Split(new string[] { "_" }, StringSplitOptions.None);

                    List<string> code_tmps = new List<string>(all_zhsxcodes);
                    var accountCode = code_tmps[0];
                    if (code_tmps.Count > 1)
                        code_tmps.RemoveAt(0);
                    string assCode = string.Join(",", code_tmps);

                    string asubName_ = itemB["asubName"] + "";
                    string[] all_zhsxnames = asubName_.Split(new string[] { "_" }, StringSplitOptions.None);
                    string assType = GetAAType(all_zhsxnames[0]);



                    // The title override is matched on the first code segment, as in
                    // ToAssistantBalance, so assistant types recorded on titles win over the
                    // name-based guess.
                    var _title = TitleList.Where(o => o.code == all_zhsxcodes[0]).FirstOrDefault();
                    if (_title != null)
                        assType = _title.assistantType;

                    var direction = ConvertData.ConvertToString(itemB["direction"]);
                    var fcurCode = ConvertData.ConvertToString(itemB["fcid"]);
                    var _fcurCode = ss.Where(o => o.id.ToString() == fcurCode).FirstOrDefault();
                    list.Add(new AssistantBalance()
                    {
                        fcurDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initialFC"]) : "0" } },
                        debitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initial"]) : "0" } },
                        creditAmount = new Dictionary<string, string>() { { month, "0" } },
                        debitAmount = new Dictionary<string, string>() { { month, "0" } },

                        // 辅助类别
                        assistantType = assType,
                        assistantCode = assCode,
                        fcurDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                        quantityCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        debitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                        creditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        fcurCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initialFC"]) : "0" } },
                        debitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debit"]) } },
                        fcurDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitAmount = new Dictionary<string, string>() { { month, "0" } },
                        fcurCode = _fcurCode == null ? "" : _fcurCode.name,
                        fcurCreditEndBalance = new Dictionary<string, string>() { { month, "0" } },
                        fcurCreditAmount = new Dictionary<string, string>() { { month, "0" } },
                        quantityDebitOpeningBalance = new Dictionary<string, string>() { { month, direction == "1" ? ConvertData.ConvertToString(itemB["initialQut"]) : "0" } },
                        quantityDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debitQut"]) } },
                        creditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initial"]) : "0" } },
                        creditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["credit"]) } },
                        titleCode = accountCode,
                        quantityCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["creditQut"]) } },
                        fcurDebitYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["debitFC"]) } },
                        year = year,
                        unit = "",
                        fcurCreditYearTotalAmount = new Dictionary<string, string>() { { month, ConvertData.ConvertToString(itemB["creditFC"]) } },
                        quantityCreditOpeningBalance = new Dictionary<string, string>() { { month, direction == "2" ? ConvertData.ConvertToString(itemB["initialQut"]) : "0" } },
                    });
                }
            }
            catch (Exception ex)
            { throw; }
        }

    }
}
