namespace ExportAccountBase
{
    /// <summary>
    /// Amounts, quantities (Q) and foreign-currency values (F) are held as text, defaulting to
    /// empty rather than "0". Fields without a default stay null.
    /// </summary>
    public class Docs
    {
        public string receiptNum;//单据张数
        public string unitPrice;//单价
        public string exchangeRate;//汇率
        public string rowNum;
        public string journalDate;//日期
        public string fcurCode;//币种
        public string creditAmount = "";//本币贷方
        public string debitAmount = "";//本币借方
        public string assistantType = "";//辅助核算类型
        public string assistantCode = "";//辅助核算编码
        public string makerName = "";//制单人
        public string period = "";//期间
        public string billNo = "";//凭证号
        public string debitAmountQ = "";//数量借方
        public string debitAmountF = "";//外币借方
        public string summary = "";//摘要
        public string titleCode = "";//科目
        public string number = "";//附件数
        public string creditAmountQ = "";//数量贷方
        public string creditAmountF = "";//外币贷方
        public string type = "";//来源
    }
}
