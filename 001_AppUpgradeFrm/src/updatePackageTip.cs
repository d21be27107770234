/*
 * Shows the versions that apply to this installation and, when the user confirms, installs them in
 * order. The constructor filters the server's verinfo list through IsForThis and sorts it by
 * verctrl read as a number, so packages runs from lowest to highest. The button handler then takes
 * each package in turn: it downloads it, extracts it over MainExePath, writes its version to
 * Version.INI and updates PublicVar.Version before moving to the next. The first failure stops the
 * loop. In every case the main program is started afterwards and the form closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AppUpgradeFrm.Model;
using AppUpgradeFrm.Tips;
using AppUpgradeFrm.Utils;

namespace AppUpgradeFrm
{
    /// <summary>
    /// 升级提示：列出比本地新、且下发给本产品（全局、地区或税号）的版本及其内容、时间；
    /// 点“立即升级”后按版本从低到高下载升级包，解压到主程序目录，记录新版本，再启动主程序并关闭
    /// </summary>
    public class updatePackageTip : Form
    {
        /// <summary>
        /// GetInstance builds a new form only when none exists or the old one has been disposed. A
        /// call while the form is still open returns that same form and ignores the new resp.
        /// </summary>
        private static updatePackageTip instance;

        /// <summary>待升级的版本，从低到高</summary>
        public readonly List<verinfoD> packages;
        public readonly ListView lvVersion = new ListView();
        public readonly Button btnUpgrade = new Button();
        private readonly Label lblState = new Label();

        public static updatePackageTip GetInstance(verinfoResp resp)
        {
            if (instance == null || instance.IsDisposed)
                instance = new updatePackageTip(resp);
            return instance;
        }

        private updatePackageTip(verinfoResp resp)
        {
            // Double.Parse uses the current culture and throws on a verctrl that is not a number,
            // and that exception escapes the constructor; "1.10" parses as 1.1, so it sorts below
            // "1.2".
            packages = resp.verinfo.Where(IsForThis).OrderBy(d => Double.Parse(d.verctrl)).ToList();

            Text = "升级提示";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            ClientSize = new Size(520, 300);

            lblState.SetBounds(12, 10, 496, 24);
            lblState.Text = "当前版本：" + PublicVar.Version + "，发现新版本：";
            lvVersion.SetBounds(12, 38, 496, 210);
            lvVersion.View = View.Details;
            lvVersion.FullRowSelect = true;
            lvVersion.Columns.Add("版本", 70);
            lvVersion.Columns.Add("时间", 140);
            lvVersion.Columns.Add("内容", 280);
            foreach (verinfoD d in packages)
                lvVersion.Items.Add(new ListViewItem(new[] { d.verctrl, d.time, d.content }));
            btnUpgrade.Text = "立即升级";
            btnUpgrade.SetBounds(214, 260, 92, 30);
            btnUpgrade.Click += btnUpgrade_Click;
            Controls.Add(lblState);
            Controls.Add(lvVersion);
            Controls.Add(btnUpgrade);
            AcceptButton = btnUpgrade;
            LogHelper.WriteLine("可升级版本：" + string.Join(",", packages.Select(d => d.verctrl)));
        }

        /// <summary>
        /// 与 Program.whetherUpgrade 相同的判断：比本地新、有效，且全局下发或下发到本地区、本税号
        /// </summary>
        private static bool IsForThis(verinfoD d)
        {
            // Drops versions at or below the local one and versions with active "0".
            // PublicVar.Version must parse as a number too, so an empty local version throws here.
            if (Double.Parse(d.verctrl) <= Double.Parse(PublicVar.Version) || d.active == "0")
                return false;
            if (d.allkey == "1")
                return true;
            // Without allkey, a version passes only when one of the two flags is "1" and the local
            // area number is in the comma list dsvalue or the tax number is in shvalue. For
            // example, dskey "1" with dsvalue "11,32" and areaNumber "32" passes. Either flag lets
            // either list match.
            return (d.dskey == "1" || d.shkey == "1")
                && (Array.IndexOf((d.dsvalue ?? "").Split(','), PublicVar.areaNumber) != -1
                    || Array.IndexOf((d.shvalue ?? "").Split(','), PublicVar.taxNumber) != -1);
        }

        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            btnUpgrade.Enabled = false;
            foreach (verinfoD d in packages)
            {
                lblState.Text = "正在升级到：" + d.verctrl;
                // The downloads and extraction below block the UI thread until the handler ends,
                // so Refresh makes the status text paint right away.
                lblState.Refresh();
                try
                {
                    Apply(Download(d));
                    // The version is recorded only after Apply succeeds, so after a failure
                    // Version.INI names the last version that was fully applied.
                    PublicVar.WriteVersion(d.verctrl);
                    PublicVar.Version = d.verctrl;
                    LogHelper.WriteLine("升级完成：" + d.verctrl);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLine("updatePackageTip_升级" + d.verctrl + "失败：" + ex.ToString());
                    SingleLineTip.ShowMessage("提示", "升级到" + d.verctrl + "失败：" + ex.Message, 1);
                    // Stops at the first failed version, so no higher version is applied on top of
                    // a missing one; the handler still goes on to start the main program.
                    break;
                }
            }
            StartMainExe();
            Close();
        }

        /// <summary>
        /// 下载升级包：有 fileurl 用它，否则依次用 UpgradeAddress.INI 的 downLoadPath、downLoadPath2 加 file
        /// </summary>
        private static string Download(verinfoD d)
        {
            string dir = Path.Combine(PublicVar.AppPath, "Download");
            Directory.CreateDirectory(dir);
            // Each version downloads to its own file, named after verctrl, and a new download of
            // the same version overwrites the earlier file.
            string zipPath = Path.Combine(dir, d.verctrl + ".zip");
            // With fileurl set, the list holds one address; otherwise it holds two, downLoadPath +
            // file and then downLoadPath2 + file, tried in that order.
            string[] urls = !string.IsNullOrEmpty(d.fileurl)
                ? new[] { d.fileurl }
                : new[] { PublicVar.MIROVEL365Pro_urlPath + d.file, PublicVar.MIROVEL365Pro_urlPath2 + d.file };
            // The loop has no exit test of its own. It ends only by returning after a successful
            // download, or by rethrowing once the last address has failed. Errors other than
            // WebException leave at once, without trying the next address.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (WebClient client = new WebClient())
                        client.DownloadFile(urls[i], zipPath);
                    LogHelper.WriteLine("下载：" + urls[i]);
                    return zipPath;
                }
                catch (WebException ex)
                {
                    LogHelper.WriteLine("下载失败：" + urls[i] + " " + ex.Message);
                    if (i == urls.Length - 1)
                        throw;
                }
            }
        }

        /// <summary>
        /// 把升级包中的文件解压到主程序目录，覆盖原有文件
        /// </summary>
        private static void Apply(string zipPath)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // FullName keeps the folders inside the package, so the entry sub/a.dll lands
                    // in MainExePath\sub\a.dll.
                    string dest = Path.Combine(PublicVar.MainExePath, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    // Entries with an empty Name are folder entries, and the line above has
                    // already created their folder. Only files are extracted, and each overwrites
                    // any existing file.
                    if (entry.Name != "")
                        entry.ExtractToFile(dest, true);
                }
            }
        }

        private static void StartMainExe()
        {
            try
            {
                // An empty MainExeName skips the start. UseShellExecute false runs the exe
                // directly, with the main program folder as its working directory.
                if (Path.GetFileName(PublicVar.MainExeName) != "")
                    Process.Start(new ProcessStartInfo(PublicVar.MainExeName) { WorkingDirectory = PublicVar.MainExePath, UseShellExecute = false });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLine("updatePackageTip_启动主程序失败：" + ex.ToString());
            }
        }
    }
}
