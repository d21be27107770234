/*
 * Holds one account set's remark, periods and system title code as strings that default to empty.
 */
namespace ExportAccountBase
{
    public class AccountSet
    {
        public string remark = "";//账套说明
        public string currentPeriod = "";//账套当前会计期间
        public string systemAccount = "";//系统科目编码
        public string createPeriod = "";//账套创建会计期间
    }
}
