/*
 * Plain property classes whose nesting matches the response shapes they hold: AccContent carries a
 * code, a success flag and AccData. AccData in turn holds a count, a UserInfo and a list of
 * AccInfo. orgListInfo holds a list of orgInfo.
 */
using System.Collections.Generic;

namespace ExportAccountEDZ
{
    class UserInfo
    {
        public string cmpyId { get; set; }
        /// <summary>
        /// 已隐藏的手机号
        /// </summary>
        public string mobile { get; set; }
        public string name { get; set; }
        public string userId { get; set; }
    }

    public class AccInfo
    {
        public string custName { get; set; }
        public string assocTenantId { get; set; }

        public string startPeriod { get; set; }
        public string lastBookPeriod { get; set; }
        public string bkDomainName { get; set; }
        public string orgDomainName { get; set; }
       
       
    }

    /// <summary>
    /// count is a separate integer and is not derived from list, so the two can differ.
    /// </summary>
    class AccData
    {
        /// <summary>
        /// 代帐账套数
        /// </summary>
        public int count { get; set; }
        public UserInfo jnz { get; set; }
        public List<AccInfo> list { get; set; }
    }

    /// <summary>
    /// The top-level shape, in which data holds the payload and successful holds the flag.
    /// </summary>
    class AccContent
    {
        public string code { get; set; }
        public bool successful { get; set; }
        public AccData data { get; set; }
    }


    public class orgInfo
    {
        public string orgId { get; set; }
        /// <summary>
        /// 企业名称
        /// </summary>
        public string orgName { get; set; }
        /// <summary>
        /// 云账号
        /// </summary>
        public string orgAccount { get; set; }
    }
    /// <summary>
    /// Wraps the orgInfo list under the member name orgList.
    /// </summary>
    class orgListInfo
    {
        public List<orgInfo> orgList { get; set; }
    }

}
