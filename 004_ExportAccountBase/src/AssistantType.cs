/*
 * Describes one assistant category by its type code, its name and an optional remark.
 */
namespace ExportAccountBase
{
    public class AssistantType
    {
        public string type;//辅助核算项目编码
        public string name;//辅助核算项目名称
        public string remark = "";//描述
    }
}
