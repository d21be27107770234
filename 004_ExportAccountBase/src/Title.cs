namespace ExportAccountBase
{
    /// <summary>
    /// No field has a default, so every value is null until filled. Yes/no flags such as last and
    /// useFcur are kept as text.
    /// </summary>
    public class Title
    {
        public string pCode;//父科目
        public string assistantType;//辅助核算类型
        public string mustRelate;//是否强制往来
        public string level;//级次
        public string status;//状态
        public string fcurCode;//外币币种
        public string direction;//余额方向
        public string fullName;//全称
        public string remark;//备注
        public string useQuantity;//是否有数量核算
        public string unit;//单位
        public string type;//科目类型代码
        public string name;//科目名称
        public string last;//是否明细科目
        public string code;//科目代码
        public string useFcur;//是否使用外币
    }
}
