/*
 * Holds one account set's summary as auto-properties with no logic or validation. Every field
 * except labelList is a string, so status codes and IDs are kept as text and callers must compare
 * or parse them.
 */
using System;
using System.Collections.Generic;
namespace ExportAccountYQDZ
{
    /**
     * 账套信息
     */
    public class AccountModel
    {
        public String accountSetId { get; set; } // 账套套账号
        public String accountStatus { get; set; } // 账套状态
        /// <summary>
        /// The codes are compared as text, so "0" matches but an integer 0 does not.
        /// </summary>
        public String checkState { get; set; } // 审核状态。0-未审核；1-已审核；2-驳回
        public String createPeriod { get; set; }
        public String customerFullName { get; set; }
        public String customerId { get; set; }
        public String customerName { get; set; }
        public String customerNo { get; set; }
        public String hasAt { get; set; }
        public String hasNewNote { get; set; }
        public String hasNotes { get; set; }
        public String invoiceArrangeState { get; set; }
        public String journalId { get; set; }
        public String journalName { get; set; }
        /// <summary>
        /// Stays null until assigned, since a new instance does not create the list.
        /// </summary>
        public List<String> labelList { get; set; }
        public String latestClosedPeriod { get; set; }
        public String level { get; set; }
        public String locationCode { get; set; } // 所属税局1-大厅；2-电子税局
        public String period { get; set; }
        public String remark { get; set; }
        public String submitterId { get; set; }
        public String submitterName { get; set; }
        public String taxType { get; set; }
        /// <summary>
        /// Typed as a string here but as an int on AccountSetModel, so matching the two needs a
        /// parse.
        /// </summary>
        public String systemAccountId { get; set; } // 系统账套ID
    }
}
