using System.Runtime.CompilerServices;
using System.Text;

namespace ExportAccountZSF
{
    internal static class CodePages
    {
        /// <summary>
        /// Makes GB2312 and GB18030 available to Encoding.GetEncoding as soon as this library loads.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
