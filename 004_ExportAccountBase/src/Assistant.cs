using System;

namespace ExportAccountBase
{
    /// <summary>
    /// The defaults describe a top-level leaf item with no extension: level "1", last "Y", hasExt
    /// "N" and an empty parentCode.
    /// </summary>
    public class Assistant
    {
        public string fullName;//全称
        public string parentCode = "";//父级编码
        public string assistantType = "";//核算类型
        public string name;//项目名称
        public string assistantLevel = "1";//核算级次
        public string code;//项目编码
        public string taxpayerNum = "";//纳税人识别号
        public string specification = "";//规格型号
        public string inventoryType = "";//存货类型
        public string remark = "";//备注
        /// <summary>
        /// Starts as a new empty object, never null.
        /// </summary>
        public object extValue = new object();//扩展属性		Object
        public string unit = "";//单位
        public string last = "Y";//末级      Enum{Y 是;N 否}
        public string hasExt = "N";//是否有扩展属性	Enum{Y 是;N 否}
    }
}
