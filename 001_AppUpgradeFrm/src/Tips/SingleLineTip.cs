/*
 * Shows a one-line message in a modal SingleLineTipFrm dialog.
 */
using System;
using System.Windows.Forms;

namespace AppUpgradeFrm.Tips
{
    public static class SingleLineTip
    {
        /// <param name="title">标题</param>
        /// <param name="message">内容</param>
        /// <param name="value">内容样式 0-质检通过（绿色） 1-质检不通过（红色）</param>
        public static bool ShowMessage(string title, string message, int value)
        {
            try
            {
                var obj = new SingleLineTipFrm();
                obj.GetMessage(title, message, value);
                obj.ShowDialog();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

    }
}
