namespace ExportAccountZENTAVEL2
{
    /// <summary>
    /// A currency of the account set; id is matched against the currency ids of titles and balances.
    /// </summary>
    public class CurrencyInfo
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// One auxiliary type row as ToAssistantType binds it; names follow the row's JSON keys.
    /// </summary>
    public class AAType
    {
        public string AA_TYPE { get; set; }
        public string AA_TYPE_NAME { get; set; }
    }

    /// <summary>
    /// One auxiliary item of the Pro edition, found by its id (aaeId) from a voucher line's aacode.
    /// </summary>
    public class AssistantInfo
    {
        public string aaeId { get; set; }
        public string aaType { get; set; }
        public string aaNum { get; set; }
    }
}
