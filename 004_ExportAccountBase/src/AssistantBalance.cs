/*
 * Adds an assistant type and code to the inherited title balance fields.
 */
namespace ExportAccountBase
{
    public class AssistantBalance : TitleBalance
    {
        public string assistantType = "";
        public string assistantCode = "";
    }
}
