/*
 * Shows a fixed-size dialog, centred on the screen, with one message label and one OK button.
 * Callers fill it through GetMessage before showing it, and the button closes it with
 * DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AppUpgradeFrm.Tips
{
    /// <summary>
    /// 单行提示：标题、内容，0-绿色 1-红色，关闭前一直显示
    /// </summary>
    public class SingleLineTipFrm : Form
    {
        public readonly Label lblMessage = new Label();
        private readonly Button btnOk = new Button();

        public SingleLineTipFrm()
        {
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 120);

            lblMessage.SetBounds(12, 12, 336, 60);
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            btnOk.Text = "确定";
            btnOk.SetBounds(140, 82, 80, 28);
            btnOk.DialogResult = DialogResult.OK;
            Controls.Add(lblMessage);
            Controls.Add(btnOk);
            // Setting the same button as both accept and cancel makes Enter and Esc both close the
            // dialog with DialogResult.OK.
            AcceptButton = btnOk;
            CancelButton = btnOk;
        }

        /// <param name="title">标题</param>
        /// <param name="message">内容</param>
        /// <param name="value">内容样式 0-质检通过（绿色） 1-质检不通过（红色）</param>
        public void GetMessage(string title, string message, int value)
        {
            Text = title;
            lblMessage.Text = message;
            // Any value other than 0, not only 1, shows the message in red.
            lblMessage.ForeColor = value == 0 ? Color.Green : Color.Red;
        }
    }
}
