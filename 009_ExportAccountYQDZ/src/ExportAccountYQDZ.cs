/*
 * Implements AccountInterface for this accounting service, handing the web calls to
 * ExportAccountYQDZHttp and voucher conversion to ConvertYQDZ. The expected order is captcha and
 * Login, then GetCompanyAccountList, which fills the static accList that every later method
 * searches by account set id. GetAccountSet then stores the chosen set in CurrAcc and its last
 * period in the static CurrAcc_LastPeriod. GetAssistantType must come before GetAssistant, which
 * sends the assType list it fills, and GetTitle fills the static TitleList that ConvertYQDZ's
 * balance converters read. GetDocs uses the CurrAcc set by GetAccountSet.
 */
using ComonBase;
using ExportAccountBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExportAccountYQDZ
{
    public class ExportAccountYQDZ : AccountInterface
    {
        /// <summary>
        /// 当前账套
        /// </summary>
        AccountSetModel accSet = new AccountSetModel();



        #region IfUseAccountInterface 成员
        public bool IsNeedCaptcha
        {
            get
            {
                // A captcha is always required, so callers are expected to call GetCaptcha before
                // Login.
                return true;
            }
        }
        public bool GetCaptcha(out string errMsg, out string captcha)
        {
            errMsg = "";
            captcha = "";
            // Any exception from the captcha request is reported through errMsg with false instead
            // of propagating.
            try
            {
                return ExportAccountYQDZHttp.authImageServlet(out captcha);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// 登录账户
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Login(out string errMsg, string userName, string password, string captcha = "")
        {
            errMsg = "";
            // The captcha is verified only when one is given. A failed check returns before any
            // login attempt, with the reason in errMsg.
            if (!string.IsNullOrWhiteSpace(captcha))
            {
                if (!ExportAccountYQDZHttp.checkVerCode2(captcha, out errMsg)) return false;
            }
            return ExportAccountYQDZHttp.doLogin2(userName, password, out errMsg);
        }
        /// <summary>
        /// 获得公司列表
        /// 先获得账套，再获得公司
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="company"></param>
        /// <returns></returns>
        public bool GetCompanyList(out string errMsg, out Dictionary<string, string> company)
        {
            errMsg = "";
            company = new Dictionary<string, string>();
            // Returns true with an empty dictionary. Account sets are listed directly by
            // GetCompanyAccountList, which does not use companyId.
            return true;
        }
        /// <summary>
        /// 获得公司下的账套列表
        /// Account：key=id,value=name
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="account">key=id,value=name</param>
        /// <returns></returns>
        public bool GetCompanyAccountList(out string errMsg, out Dictionary<string, string> account, string companyId)
        {
            var rb = false;
            errMsg = "";
            account = new Dictionary<string, string>();
            // The out argument replaces the static accList shared by all later lookups, whether or
            // not the call succeeds.
            if (ExportAccountYQDZHttp.queryCustomer2(out errMsg, out accList))
            {
                // Sets with accountStatus "0" are left out of the returned dictionary but stay in
                // accList.
                foreach (var item in accList.Where(a => a.accountStatus != "0"))//删除
                {
                    // Tabs and newlines are stripped from the name in place, so accList holds the
                    // cleaned name afterwards too.
                    item.customerName = item.customerName.Replace("\t", "").Replace("\n", "");
                    // If two sets share an id, the first one's name is kept.
                    if (!account.ContainsKey(item.accountSetId))
                        account.Add(item.accountSetId, item.customerName);
                }
                rb = true;
            }
            return rb;
        }
        /// <summary>
        /// 获得当前账套，通过已选择的
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="accountSet"></param>
        /// <returns></returns>
        public bool GetAccountSet(out string errMsg, out List<AccountSet> accountSet, string companyId, string accountId)
        {
            var rb = false;
            errMsg = "";
            accountSet = new List<AccountSet>();
            JToken je;
            // The id must come from a previous GetCompanyAccountList; otherwise the lookup fails
            // with 无此账套.
            AccountModel mod = accList.Where(a => a.accountSetId == accountId).FirstOrDefault();
            if (mod == null)
            {
                errMsg = "无此账套";
                return false;
            }
            // Reset so that a value from a previously chosen set cannot carry over into this one.
            CurrAcc_LastPeriod = "";
            // The first call supplies the creation, current and last periods. CurrAcc is only
            // replaced once this call succeeds, and if it fails, false is returned with its
            // errMsg.
            if (ExportAccountYQDZHttp.session_accountSet2_Put(mod, out errMsg, out je))//得到当前期间
            {
                CurrAcc = new AccountSet();
                CurrAcc.createPeriod = je["createPeriod"].ToString();
                CurrAcc.currentPeriod = je["currentPeriod"].ToString();
                CurrAcc_LastPeriod = je["lastPeriod"].ToString();
                if (ExportAccountYQDZHttp.session_accountSet2(mod, out errMsg, out je))//得到当前账套
                {
                    CurrAcc.remark = je["remark"].ToString();
                    CurrAcc.systemAccount = je["systemAccountName"].ToString();
                    // lastPeriod is taken from the first response with a non-blank value: the
                    // first call, then the second, then a third request made only when both were
                    // blank.
                    if (string.IsNullOrWhiteSpace(CurrAcc_LastPeriod))
                    {
                        CurrAcc_LastPeriod = je["lastPeriod"].ToString();
                        if (string.IsNullOrWhiteSpace(CurrAcc_LastPeriod))
                        {
                            if (ExportAccountYQDZHttp.session_accountSet3(mod, out errMsg, out je))//得到当前账套
                            {
                                CurrAcc_LastPeriod = je["lastPeriod"].ToString();
                            }
                        }
                    }
                    // The returned list holds the same object as CurrAcc, which GetDocs later
                    // passes to the voucher request.
                    accountSet.Add(CurrAcc);
                    rb = true;
                }
                else return false;
            }
            return rb;
        }
        /// <summary>
        /// 获得所有辅助核算类型
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistantType"></param>
        /// <returns></returns>
        public bool GetAssistantType(out string errMsg, out List<AssistantType> assistantType, string company, string account)
        {
            // assType is cleared and refilled on each call, so repeated calls do not duplicate
            // entries. GetAssistant sends this list, so it stays empty until this method has run.
            assType.Clear();
            //公司客户-c;
            //供应商-s;
            //项目-p;
            //职员-e;
            //部门-d;
            //存货-i
            errMsg = "";
            assistantType = new List<AssistantType>();
            // The six fixed codes c, s, i, p, d and e are the ones ConvertYQDZ.ConvertToAssistant
            // handles.
            assistantType.AddRange(new AssistantType[]{
                new AssistantType(){
                     name="客户",
                     type="c",
                     remark="",
                },
                new AssistantType(){
                     name="供应商",
                     type="s",
                     remark="",
                },
                new AssistantType(){
                     name="存货",
                     type="i",
                     remark="",
                },
                new AssistantType(){
                     name="项目",
                     type="p",
                     remark="",
                },
                new AssistantType(){
                     name="部门",
                     type="d",
                     remark="",
                },
                new AssistantType(){
                     name="员工",
                     type="e",
                     remark="",
                }
            });

            assType.AddRange(assistantType);
            return true;
        }
        /// <summary>
        /// 获得所有辅助核算信息
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistant"></param>
        /// <returns></returns>
        public bool GetAssistant(out string errMsg, out List<Assistant> assistant, string company, string account)
        {
            //公司客户-c;
            //供应商-s;
            //项目-p;
            //职员-e;
            //部门-d;
            //存货-i
            errMsg = "";
            assistant = new List<Assistant>();
            // The account set is found in accList by id, and assistant2 receives the types filled
            // by GetAssistantType.
            AccountModel mod = accList.Where(x => x.accountSetId == account).FirstOrDefault();

            if (ExportAccountYQDZHttp.assistant2(assType, mod, out errMsg, out assistant))
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 获得指定账套的科目表
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public bool GetTitle(out string errMsg, out List<Title> title, string company, string account)
        {
            // The static TitleList is replaced before the request and then filled with whatever
            // title list comes back. Balance conversions that follow therefore look up currency
            // codes in this account set's chart.
            ExportAccountYQDZ.TitleList = new List<Title>();
            errMsg = "";
            title = new List<Title>();
            AccountModel mod = accList.Where(x => x.accountSetId == account).FirstOrDefault();
            Boolean b = ExportAccountYQDZHttp.getTitle2(company, mod, out title, out errMsg);
            ExportAccountYQDZ.TitleList.AddRange(title);
            return b;
        }
        /// <summary>
        /// 获得科目表下余额
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="titleBalance"></param>
        /// <returns></returns>
        public bool GetTitleBalance(out string errMsg, out List<TitleBalance> titleBalance, string company, string account)
        {
            errMsg = "";
            titleBalance = new List<TitleBalance>();
            AccountModel mod = accList.Where(x => x.accountSetId == account).FirstOrDefault();

            if (ExportAccountYQDZHttp.getTitleYue2(mod, out errMsg, out titleBalance))
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 获得辅助余额
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistantBalance"></param>
        /// <returns></returns>
        public bool GetAssistantBalance(out string errMsg, out List<AssistantBalance> assistantBalance, string company, string account)
        {
            errMsg = "";
            assistantBalance = new List<AssistantBalance>();
            AccountModel mod = accList.Where(x => x.accountSetId == account).FirstOrDefault();
            return ExportAccountYQDZHttp.getAssistantYue2(mod, out errMsg, out assistantBalance);
        }
        /// <summary>
        /// 下载凭证
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="docs"></param>
        /// <returns></returns>
        public bool GetDocs(out string errMsg, out List<Docs> docs, string company, string account)
        {
            errMsg = "";
            docs = new List<Docs>();
            AccountModel mod = accList.Where(x => x.accountSetId == account).FirstOrDefault();

            JArray docTemp;
            // Vouchers are requested with the CurrAcc from GetAccountSet and converted only when
            // the request succeeds; on failure docs stays an empty list.
            bool b = ExportAccountYQDZHttp.accDocs_list_All2(mod, CurrAcc, out errMsg, out docTemp);
            if (b) ConvertYQDZ.ConvertToDoc(docTemp, out docs);
            return b;
        }
        #endregion
        /// <summary>
        /// Static, so the account sets listed through one instance are visible to every instance.
        /// </summary>
        public static List<AccountModel> accList = new List<AccountModel>();
        AccountSet CurrAcc = new AccountSet();
        /// <summary>
        /// Static and shared across instances; GetAccountSet resets it and then fills it for the
        /// chosen set.
        /// </summary>
        public static string CurrAcc_LastPeriod = "";
        List<AssistantType> assType = new List<AssistantType>();
        /// <summary>
        /// Stays null until GetTitle runs. ConvertYQDZ queries it when converting quantity,
        /// foreign-currency and auxiliary balances.
        /// </summary>
        public static List<Title> TitleList = null;
    }
}
