/*
 * Property-only classes holding response data: each outer type pairs a result string with a value
 * payload, CodeLogin wrapping a LoginValue and YDZCompanyXX wrapping a YDZCompanyXXValue.
 */
using System.Collections.Generic;

namespace ExportAccountEDZ
{
    class LoginValue
    {
        public orgListInfo orgListInfo { get; set; }
    }
    class CodeLogin
    {
        public string result { get; set; }
        public LoginValue value { get; set; }
    }

    /// <summary>
    /// Unlike CodeLogin, it also carries an error string beside result.
    /// </summary>
    public class YDZCompanyXX
    {
        public string result { get; set; }
        public string error { get; set; }
        public YDZCompanyXXValue value { get; set; }
    }

    public class YDZCompanyXXValue
    {
        public string appDefaultOrgId { get; set; }
        public string appIdMark { get; set; }
        /// <summary>
        /// Stays null until assigned, since the property has no initializer.
        /// </summary>
        public List<orgInfo> orgList { get; set; }
        public string appId { get; set; }
        public string appName { get; set; }
    }
}
