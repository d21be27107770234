using System.Collections.Generic;

namespace ExportAccountZENTAVEL2
{
    /// <summary>
    /// The lists of the plug-ins that ConvertNingMengYun reads; each plug-in fills its own before
    /// converting. The plug-ins themselves are not part of this code.
    /// </summary>
    public class NingMengYunDz
    {
        public static List<CurrencyInfo> CurrencyInfoList;
    }

    public class NingMengYunCw
    {
        public static List<CurrencyInfo> CurrencyInfoList;
    }

    public class NingMengYunCwJpro
    {
        public static List<CurrencyInfo> CurrencyInfoList;
        public static List<AssistantInfo> AssistantInfoList;
    }
}
