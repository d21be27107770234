using ComonBase;
using ExportAccountBase;
using FaPiaoService.PellaTix.CommonBase.Crypto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ExportAccountZSF
{
    public class ConvertZhangSanFeng
    {
        /// <summary>
        /// Reads the data array twice. It maps each element by hand to an AssistantType taking name
        /// and acid with an empty remark, then deserializes the whole array into AAType. There is
        /// no try block, so malformed JSON or a missing data array throws to the caller.
        /// </summary>
        public static void ToAssistantType(string text,out List<AssistantType> assistantType,out List<AAType> typelist)
        {
            assistantType = new List<AssistantType>();
            var jobj = JObject.Parse(text);
            var jarr = (JArray)jobj["data"];
            foreach (JToken jt in jarr)
            {
                assistantType.Add(new AssistantType()
                {
                    name=ConvertData.ConvertToString(jt["name"]),
                    type = ConvertData.ConvertToString(jt["acid"]),
                    remark=""
                });
            }
            typelist = JsonConvert.DeserializeObject<List<AAType>>(jobj["data"].ToString());
        }


        /// <summary>
        /// Returns false with errMsg set on any exception, or at the first title whose group name
        /// is empty. In that case title keeps the entries added before the stop. atitle holds the
        /// full deserialized list, or stays null if parsing failed first.
        /// </summary>
        public static bool ToTitle(out string errMsg,string text,out List<Title>title,out List<ATitle> atitle)
        {
            errMsg = "";
            title = new List<Title>();
            atitle = null;
            try
            {
                var jObject = JObject.Parse(text);
                JArray jarr = JArray.Parse(jObject["data"].ToString());
                atitle = JsonConvert.DeserializeObject<List<ATitle>>(jObject["data"].ToString());
                foreach (ATitle tl in atitle)
                {

                    // path is a comma-separated chain of ancestor numbers ending with the title
                    // itself, so its second-to-last element is the parent. For example, a level-3
                    // path "1122,112201,11220101" gives the parent code "112201".
                    string[] num = tl.path.Split(",");
                    int level = tl.level;
                    string unit = tl.unit;
                    // Quantity-tracked titles with no unit get the literal 空, so the unit field is
                    // never blank for them.
                    if (tl.isQty && string.IsNullOrEmpty(unit))
                        unit = "空";
                    List<string> assid = new List<string>();
                    // Each linked assistant category contributes its acId, and the list is joined
                    // with commas into assistantType.
                    foreach (var item in tl.assistingCs)
                    {
                        assid.Add(item.acId);
                    }
                    // Level-1 titles get an empty parent code without indexing num, so a
                    // single-element path never goes out of range. status is N for deleted titles.
                    // direction is 1 when dc is true and -1 otherwise.
                    title.Add(new Title()
                    {

                        pCode = tl.level == 1 ? "" : num[num.Length - 2],
                        assistantType = String.Join(",", assid),
                        mustRelate = "Y",
                        level = level.ToString(),
                        status = tl.deleted ? "N" : "Y",
                        fcurCode = "",
                        direction = tl.dc ? "1" : "-1",
                        fullName = tl.fullName,
                        remark = "",
                        useQuantity = tl.isQty ? "Y" : "N",
                        unit = unit,
                        type = tl.groupName,
                        name = tl.name,
                        last = tl.isLast ? "Y" : "N",
                        code = tl.fullNumber,
                        useFcur = "N",

                    });

                    // Only an exact empty string stops the loop. A null group name compares
                    // unequal to "" and is accepted.
                    if (title[title.Count - 1].type == "")
                    {
                        errMsg = "未知会计准则，对应科目类型失败";
                        return false;
                    }
                
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds one Docs for every entry of every voucher in data.items. Header fields such as
        /// maker, number, attachments and group come from the voucher, and amounts come from the
        /// entry. haiyou is page &lt; pageCount: page 2 of 3 gives true and page 3 gives false. The
        /// catch only rethrows, so errors reach the caller with list possibly half filled.
        /// </summary>
        public static void ToDocs(string text, ref List<Docs> list, int page, out bool haiyou, List<AAssistant> AssistantList)
        {
            haiyou = false;
            try
            {
                var jObject = JObject.Parse(text);
                var data = jObject["data"];
                haiyou = page < Convert.ToInt32(data["pageCount"].ToString());
                JArray jarr = (JArray)data["items"];
                foreach (var jt in jarr)
                {
                    JArray jarr1 = (JArray)jt["voucherEntries"];
                    foreach (var item in jarr1)
                    {
                        string guid = "00000000-0000-0000-0000-000000000000";
                        List<string> assistantType = new List<string>();
                        List<string> assistantCode = new List<string>();

                        // Each of these six id fields must be present on every entry, because a
                        // missing one makes ToString throw. Ids equal to the all-zero GUID are
                        // skipped without a lookup.
                        string[] typeidarr = new string[] {"inventoryId",
                                                            "supplierId",
                                                            "customId",
                                                            "projectId",
                                                            "deptId",
                                                            "empId"};

                        foreach (var id in typeidarr)
                        {
                            string aid = item[id].ToString();
                            if (aid != guid)
                            {
                                // A matched assistant adds its acid and number together, so
                                // positions in assistantType and assistantCode line up. An id with
                                // no match in AssistantList is dropped silently.
                                var assistant = AssistantList.Where(o => o.aid == aid).FirstOrDefault();
                                if (assistant != null)
                                {
                                    assistantType.Add(assistant.acid);
                                    assistantCode.Add(assistant.number);
                                }
                            }
                        }


                        // period, billNo and the foreign-currency amounts are left empty, and
                        // exchangeRate is always "0".
                        list.Add(new Docs()
                        {
                            creditAmount = ConvertData.ConvertToString(item["credit"]),
                            debitAmount = ConvertData.ConvertToString(item["debit"]),
                            assistantType = String.Join(",", assistantType),
                            assistantCode = String.Join(",", assistantCode),
                            makerName = ConvertData.ConvertToString(jt["maker"]),
                            period = "",
                            billNo = "",
                            debitAmountQ = ConvertData.ConvertToString(item["debitQty"]),
                            debitAmountF = "",
                            receiptNum = ConvertData.ConvertToString(jt["attachments"]),
                            unitPrice = ConvertData.ConvertToString(item["price"]),
                            exchangeRate = "0",
                            summary = ConvertData.ConvertToString(item["summary"]),
                            titleCode = ConvertData.ConvertToString(item["accountNumber"]),
                            number = ConvertData.ConvertToString(jt["number"]),
                            creditAmountQ = ConvertData.ConvertToString(item["creditQty"]),
                            creditAmountF = "",
                            type = ConvertData.ConvertToString(jt["groupName"]),
                            rowNum = ConvertData.ConvertToString(item["entryNo"]),
                            journalDate = DateTime.TryParse(jt["date"].ToString(), out DateTime result) ? result.ToString("yyyy-MM-dd") : jt["date"].ToString().Substring(0, 10).Replace("/", "-"),
                        });
                    }

                }
            }
            catch (Exception)
            {
                throw;

            }


        }


        public static void ToAssistant(string text, ref List<Assistant> list, 
                                     ref List<AAssistant> AssistantList,ref int size,
                                     out bool haiyou,bool isKc)
        {
            haiyou = false;
            var jObject = JObject.Parse(text);
            var data = jObject["data"];


            // The same items array is deserialized here and re-parsed below, so both lists receive
            // the same items in the same order.
            List<AAssistant> AssistantList1 = JsonConvert.DeserializeObject<List<AAssistant>>(data["items"].ToString()); 

            AssistantList.AddRange(AssistantList1);

            JArray jarr = JArray.Parse(data["items"].ToString());

            foreach (var item in jarr)
            {
                string unit = ConvertData.ConvertToString(item["unit"]);
                // When isKc is set, empty units become the literal 空, the same placeholder ToTitle
                // and ToAssistantBalance use.
                if (isKc && string.IsNullOrEmpty(unit))
                    unit = "空";
                // name and fullName both come from name. Every assistant is written at level 1,
                // with no parent and last set to Y.
                list.Add(new Assistant()
                {
                    parentCode = "",
                    assistantType = ConvertData.ConvertToString(item["acid"]),
                    assistantLevel = "1",
                    taxpayerNum = "",
                    specification = ConvertData.ConvertToString(item["spec"]),
                    inventoryType = "",
                    fullName = ConvertData.ConvertToString(item["name"]),
                    remark = "",
                    unit = unit,
                    name = ConvertData.ConvertToString(item["name"]),
                    last = "Y",
                    code = ConvertData.ConvertToString(item["number"]),
                    hasExt = "N",
                });
            }

            // size is a running total kept by the caller across pages, so it must start at 0. With
            // itemCount 250 and pages of 100, size goes 100, 200, 250 and haiyou goes true, true,
            // false.
            size += jarr.Count;
            haiyou = size < Convert.ToInt32(data["itemCount"].ToString());

        }



        /// <summary>
        /// Keeps only rows whose itemDetail is false, which is the exact complement of
        /// ToAssistantBalance. Each one becomes a TitleBalance with every figure stored under the
        /// start period.
        /// </summary>
        public static void ToTitleBalance(string text, ref List<TitleBalance> list, List<ATitle> TitleList)
        {

            var jObject = JObject.Parse(text);
            var data = jObject["data"];
            string year = data["startYear"].ToString();
            string period = data["startPeriod"].ToString();

            // Pads a single-digit period so that "3" becomes "03". The padded value is the key of
            // every dictionary below.
            if (period.Length == 1)
                period = "0" + period;

            JArray jarr = (JArray)data["initialBalances"];
            foreach (var item in jarr)
            {
                if (Convert.ToBoolean(item["itemDetail"].ToString()))
                    continue;
                string unit = "";
                string fullnum = item["realFullNumber"].ToString();


                // The unit comes from the title whose fullNumber equals this row's realFullNumber.
                // If no title matches, the unit stays empty.
                ATitle atitle = TitleList.Where(o => o.fullNumber == fullnum).FirstOrDefault();

                if (atitle != null)
                    unit = atitle.unit;

                // The row counts as debit-side only when dc converts to the text True. Anything
                // else, including a missing value, is treated as credit.
                bool isdebit = ConvertData.ConvertToString(item["dc"]) == "True";

                // The opening balance and opening quantity go on the debit or credit side chosen
                // by isdebit, with "0" on the other side. Year-to-date totals are copied. Every
                // period amount, end balance and foreign-currency figure is set to "0".
                list.Add(new TitleBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { period, isdebit ? ConvertData.ConvertToString(item["beginBalance"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { period, "0" } },
                    debitAmount = new Dictionary<string, string>() { { period, "0" } },

                    fcurDebitAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { period, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdDebit"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { period, "0" } },
                    fcurCode = "",
                    fcurCreditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { period, isdebit ? ConvertData.ConvertToString(item["beginQTY"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdDebitQTY"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { period, !isdebit ? ConvertData.ConvertToString(item["beginBalance"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdCredit"]) } },
                    titleCode = ConvertData.ConvertToString(item["realFullNumber"]),
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdCreditQTY"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { period, "0" } },
                    year = year,
                    unit = unit,
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { period, !isdebit ? ConvertData.ConvertToString(item["beginQTY"]) : "0" } },

                });
            }


        }




        /// <summary>
        /// Keeps only rows whose itemDetail is true and builds one AssistantBalance from each. It
        /// uses TitleList for the assistant types and AssistantList for the inventory unit, so both
        /// must already be filled.
        /// </summary>
        public static void ToAssistantBalance(string text, ref List<AssistantBalance> list, List<ATitle> TitleList, List<AAssistant> AssistantList)
        {

            var jObject = JObject.Parse(text);
            var data = jObject["data"];
            string year = data["startYear"].ToString();
            string period = data["startPeriod"].ToString();

            if (period.Length == 1)
                period = "0" + period;

            JArray jarr = (JArray)data["initialBalances"];
            foreach (var item in jarr)
            {

                if (!Convert.ToBoolean(item["itemDetail"].ToString()))
                    continue;


                string unit = "";
                List<string> assistantType = new List<string>();
                string assistantCode = "";

                string fnum = item["fullNumber"].ToString();

                // Drops the first underscore-separated segment and joins the rest with commas. For
                // example, "1122_C001_P01" gives "C001,P01". A number with no underscore gives an
                // empty code.
                string[] num = fnum.Split(new string[] { "_" }, StringSplitOptions.None);

                assistantCode = string.Join(",", num, 1, num.Length - 1);


                string rootnum = item["realFullNumber"].ToString();

                // Types come from the matched title's assistingCs in that title's order. If no
                // title has this realFullNumber, assistantType is empty.
                ATitle tl = TitleList.Where(o => o.fullNumber == rootnum).FirstOrDefault();
                if (tl != null)
                {
                    foreach (var val in tl.assistingCs)
                        assistantType.Add(val.acId);
                }


                // Only the inventory assistant supplies a unit. A match with an empty unit gets 空.
                // The all-zero GUID or no match leaves the unit empty.
                string inventoryId = item["inventoryId"].ToString();
                if (inventoryId != "00000000-0000-0000-0000-000000000000")
                {
                    var atype = AssistantList.Where(o => o.aid == inventoryId).FirstOrDefault();
                    if (atype != null)
                        unit = string.IsNullOrEmpty(atype.unit) ? "空" : atype.unit;
                }

                // The same debit test as ToTitleBalance decides which side gets the opening
                // balance and opening quantity.
                bool isdebit = ConvertData.ConvertToString(item["dc"]) == "True";

                list.Add(new AssistantBalance()
                {
                    fcurDebitOpeningBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitOpeningBalance = new Dictionary<string, string>() { { period, isdebit ? ConvertData.ConvertToString(item["beginBalance"]) : "0" } },
                    creditAmount = new Dictionary<string, string>() { { period, "0" } },
                    debitAmount = new Dictionary<string, string>() { { period, "0" } },
                    assistantType = String.Join(",", assistantType),
                    assistantCode = assistantCode,
                    fcurDebitAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditAmount = new Dictionary<string, string>() { { period, "0" } },
                    creditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    fcurCreditOpeningBalance = new Dictionary<string, string>() { { period, "0" } },
                    debitYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdDebit"]) } },
                    fcurDebitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitAmount = new Dictionary<string, string>() { { period, "0" } },
                    fcurCode = "",
                    fcurCreditEndBalance = new Dictionary<string, string>() { { period, "0" } },
                    fcurCreditAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityDebitOpeningBalance = new Dictionary<string, string>() { { period, isdebit ? ConvertData.ConvertToString(item["beginQTY"]) : "0" } },
                    quantityDebitYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdDebitQTY"]) } },
                    creditOpeningBalance = new Dictionary<string, string>() { { period, !isdebit ? ConvertData.ConvertToString(item["beginBalance"]) : "0" } },
                    creditYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdCredit"]) } },
                    titleCode = ConvertData.ConvertToString(item["realFullNumber"]),
                    quantityCreditYearTotalAmount = new Dictionary<string, string>() { { period, ConvertData.ConvertToString(item["ytdCreditQTY"]) } },
                    fcurDebitYearTotalAmount = new Dictionary<string, string>() { { period, "0" } },
                    year = year,
                    unit = unit,
                    fcurCreditYearTotalAmount = new Dictionary<string, string>() { { period, "0" } },
                    quantityCreditOpeningBalance = new Dictionary<string, string>() { { period, !isdebit ? ConvertData.ConvertToString(item["beginQTY"]) : "0" } },

                });

            }


        }


    }

}
