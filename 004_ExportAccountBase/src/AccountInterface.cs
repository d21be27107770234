/*
 * Defines what an exporter implements to pull accounting data: an optional captcha and a login,
 * then companies, each company's account sets, and per-account titles, assistants, balances and
 * vouchers. Every method returns a bool for success, puts failure text in errMsg and hands its
 * results back through out parameters.
 */
using System.Collections.Generic;

namespace ExportAccountBase
{
    public interface AccountInterface
    {
        bool IsNeedCaptcha { get; }//是否需要验证码 (true 需要; false 不需要)
        bool GetCaptcha(out string errMsg, out string captcha);//获取验证码
        /// <summary>
        /// The captcha defaults to an empty string, so callers can leave it out when IsNeedCaptcha
        /// is false.
        /// </summary>
        bool Login(out string errMsg, string userName, string password, string captcha = "");//登陆
        bool GetCompanyList(out string errMsg, out Dictionary<string, string> company);//获取公司列表
        bool GetCompanyAccountList(out string errMsg, out Dictionary<string, string> account, string companyId);//获取公司账套列表
        bool GetAccountSet(out string errMsg, out List<AccountSet> accountSet, string companyId, string accountId);//获取账套列表
        bool GetAssistantType(out string errMsg, out List<AssistantType> assistantType, string company, string account);//获取辅助核算项目种类列表
        bool GetTitle(out string errMsg, out List<Title> title, string company, string account);//获取科目列表
        bool GetAssistant(out string errMsg, out List<Assistant> assistant, string company, string account);//获取辅助核算项目列表
        bool GetTitleBalance(out string errMsg, out List<TitleBalance> titleBalance, string company, string account);//获取期初余额（基础")
        bool GetAssistantBalance(out string errMsg, out List<AssistantBalance> assistantBalance, string company, string account);//获取科目期初余额（辅助核算扩展
        bool GetDocs(out string errMsg, out List<Docs> docs, string company, string account);//获取凭证列表
    }
}
