using System.Collections.Generic;

namespace ExportAccountZSF
{
    /// <summary>
    /// An account as the service lists it. Bound by JsonConvert, so member names are the JSON keys.
    /// </summary>
    public class ATitle
    {
        /// <summary>
        /// Comma-separated codes from the top-level account down to this one.
        /// </summary>
        public string path { get; set; }
        public int level { get; set; }
        public string unit { get; set; }
        public bool isQty { get; set; }
        public List<AssistingC> assistingCs { get; set; }
        public bool deleted { get; set; }
        /// <summary>
        /// true for the debit side.
        /// </summary>
        public bool dc { get; set; }
        public string fullName { get; set; }
        public string groupName { get; set; }
        public string name { get; set; }
        public bool isLast { get; set; }
        public string fullNumber { get; set; }
    }

    /// <summary>
    /// One auxiliary type of an account (ATitle.assistingCs).
    /// </summary>
    public class AssistingC
    {
        public string acId { get; set; }
    }

    /// <summary>
    /// An auxiliary item: aid is what voucher entries and balances refer to it by.
    /// </summary>
    public class AAssistant
    {
        public string aid { get; set; }
        public string acid { get; set; }
        public string number { get; set; }
        public string unit { get; set; }
    }

    /// <summary>
    /// One auxiliary type row as ToAssistantType binds it.
    /// </summary>
    public class AAType
    {
        public string acid { get; set; }
        public string name { get; set; }
    }
}
