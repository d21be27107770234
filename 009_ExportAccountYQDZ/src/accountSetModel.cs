/*
 * Holds one account set's detailed settings as auto-properties with no logic. IDs and type codes
 * are ints, and everything else, including the enable-style flags, is a string. No property is
 * initialised, so strings start as null and ints as 0 until set.
 */
using System;
namespace ExportAccountYQDZ
{
    /**
     * 账套详细信息
     */
    public class AccountSetModel
    {
        public String accountId { get; set; }
        /// <summary>
        /// Unlike the string accountSetId on AccountModel, this one defaults to 0 when unset, and
        /// that 0 cannot be told apart from a real ID of 0.
        /// </summary>
        public int accountSetId { get; set; } // 账套套账号
        public String addedTaxType { get; set; }
        public String appKey { get; set; }
        public String authCode { get; set; } // 计算登录签名的授权码
        public String authEnable { get; set; } // 是否允许授权
        public String authLocationCode { get; set; } // 授权认证地
        public String bigAssistantTitleBalanceCustomer { get; set; } // 是否允许调整往来科目
        /// <summary>
        /// Has the same comment as customerId but is a separate field, and both read 0 when the
        /// source leaves them out.
        /// </summary>
        public int companyId { get; set; } // 集团客户ID
        public String createPeriod { get; set; }
        public String currentPeriod { get; set; }
        public int customerId { get; set; } // 集团客户ID
        public String customerName { get; set; } // 账套全称
        public String customerShortName { get; set; } // 账套简称
        /// <summary>
        /// The enable flags here and below are strings, so nothing in this class limits them to a
        /// fixed set of values.
        /// </summary>
        public String enableAssetPro { get; set; }
        public String enableExpense { get; set; }
        public String enableFinanceCheckAndOnClosedForSecurity { get; set; }
        public String enableInvoicePro { get; set; }
        public String financeCheckMaxPeriod { get; set; }
        public String fondsId { get; set; }
        public String incomeTaxCollectionWay { get; set; }
        public String isInventoryPro { get; set; }
        public String isSalaryPro { get; set; }
        public String iv { get; set; }
        public String key { get; set; }
        public String lastPeriod { get; set; }
        public String locationCode { get; set; } // 地区编码
        public String makerName { get; set; } // 制单人姓名
        public String maxDepreciationPeriod { get; set; }
        public String maxHistoryClosedPeriod { get; set; }
        public String newlyClosedPeriod { get; set; }
        public String originalRegionCode { get; set; }
        public String reclassifyFlag { get; set; }
        public String remark { get; set; } // 账套备注
        public String signStr { get; set; }
        public int systemAccountId { get; set; } // 系统账套ID
        public String systemAccountName { get; set; } // 系统账套名称
        /// <summary>
        /// An int that defaults to 0 when unset, which looks the same as a real type code of 0.
        /// </summary>
        public int systemAccountTypeCode { get; set; } // 系统账套类型
        public String taxNo { get; set; } // 税务登记号
        public String taxRegionCode { get; set; }
        public String terminalType { get; set; }
        public String titleLevelPattern { get; set; }
        public String token { get; set; }
    }
}
