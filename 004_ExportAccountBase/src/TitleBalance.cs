/*
 * Holds one account's yearly figures in three parallel groups of maps: amounts, quantities and the
 * fcur amounts. Each group has the same eight kinds of value: opening balance, period amount,
 * closing balance and year total, each split into debit and credit. All values are strings, so the
 * code that fills and reads the maps does all formatting and parsing.
 */
using System.Collections.Generic;

namespace ExportAccountBase
{
    /// <summary>
    /// One account's balances for a year. Each amount map is keyed by the two-digit month and
    /// starts empty, never null, so converters may Add to a new record at once.
    /// </summary>
    public class TitleBalance
    {
        public string titleCode;//科目编码
        public string year;//年度
        public string unit;//单位
        public string fcurCode;//币种
        /// <summary>
        /// Each debit map pairs with the credit map right after it. A month with no figure simply
        /// has no key, and reading it through the indexer throws KeyNotFoundException, so readers
        /// need TryGetValue or ContainsKey.
        /// </summary>
        public Dictionary<string, string> debitOpeningBalance = new Dictionary<string, string>();//期初借方
        public Dictionary<string, string> creditOpeningBalance = new Dictionary<string, string>();//期初贷方
        public Dictionary<string, string> debitAmount = new Dictionary<string, string>();//本期借方
        public Dictionary<string, string> creditAmount = new Dictionary<string, string>();//本期贷方
        public Dictionary<string, string> debitEndBalance = new Dictionary<string, string>();//期末借方
        public Dictionary<string, string> creditEndBalance = new Dictionary<string, string>();//期末贷方
        public Dictionary<string, string> debitYearTotalAmount = new Dictionary<string, string>();//本年累计借方
        public Dictionary<string, string> creditYearTotalAmount = new Dictionary<string, string>();//本年累计贷方
        /// <summary>
        /// The quantity maps repeat the eight amount kinds in the same order and use the same month
        /// keys, e.g. quantityDebitAmount["03"] holds the third month.
        /// </summary>
        public Dictionary<string, string> quantityDebitOpeningBalance = new Dictionary<string, string>();
        public Dictionary<string, string> quantityCreditOpeningBalance = new Dictionary<string, string>();
        public Dictionary<string, string> quantityDebitAmount = new Dictionary<string, string>();
        public Dictionary<string, string> quantityCreditAmount = new Dictionary<string, string>();
        public Dictionary<string, string> quantityDebitEndBalance = new Dictionary<string, string>();
        public Dictionary<string, string> quantityCreditEndBalance = new Dictionary<string, string>();
        public Dictionary<string, string> quantityDebitYearTotalAmount = new Dictionary<string, string>();
        public Dictionary<string, string> quantityCreditYearTotalAmount = new Dictionary<string, string>();
        /// <summary>
        /// The fcur maps repeat the eight kinds once more, in the same order and with the same
        /// month keys. fcurCode is the only field that tells which currency they belong to.
        /// </summary>
        public Dictionary<string, string> fcurDebitOpeningBalance = new Dictionary<string, string>();
        public Dictionary<string, string> fcurCreditOpeningBalance = new Dictionary<string, string>();
        public Dictionary<string, string> fcurDebitAmount = new Dictionary<string, string>();
        public Dictionary<string, string> fcurCreditAmount = new Dictionary<string, string>();
        public Dictionary<string, string> fcurDebitEndBalance = new Dictionary<string, string>();
        public Dictionary<string, string> fcurCreditEndBalance = new Dictionary<string, string>();
        public Dictionary<string, string> fcurDebitYearTotalAmount = new Dictionary<string, string>();
        public Dictionary<string, string> fcurCreditYearTotalAmount = new Dictionary<string, string>();
    }
}
