/*
 * Runs the upgrader end to end. A class fixture starts the stub server once on a free loopback
 * port. Each test copies the upgrader and the sample main program into its own temp folder, points
 * UpgradeAddress.INI at the stub, writes the local version, launches the upgrader under mono and
 * answers its windows with xdotool keys. Results are read from the upgrader's log files,
 * Version.INI, the files the upgrade adds and the started.log the main program leaves. Parallel
 * runs are off for the assembly, since every test shares one display and one stub.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppUpgradeFrm.Tests
{
    /// <summary>The stub server (stubs/StubServer) as a process on a free port, answering from stubs/upgrade.json.</summary>
    public class StubFixture : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        /// <summary>
        /// Five levels up from the output folder (net10.0, Debug, bin, the test project, tests) is
        /// the repository root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        public readonly int Port;
        readonly Process proc;

        public StubFixture()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once so that the
            // stub can bind the same port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string config = Path.GetFileName(Path.GetDirectoryName(Bin));
            // The stub DLL is taken from the build configuration the tests themselves run under.
            // It gets its port and the stubs folder as arguments.
            proc = Process.Start(new ProcessStartInfo("dotnet", string.Join(" ",
                Path.Combine(Root, "stubs/StubServer/bin", config, "net10.0/StubServer.dll"), Port, Path.Combine(Root, "stubs"))) { UseShellExecute = false });
            // Polls the upgrade query endpoint until the stub answers. The filter swallows
            // failures for the first 100 tries, 200 ms apart, so about 20 s. The next WebException
            // escapes and fails the fixture.
            for (int i = 0; ; i++)
            {
                try { new WebClient().UploadString("http://127.0.0.1:" + Port + "/upgrade/produce/UpGrade/selectUpGrade", "{}"); return; }
                catch (WebException) when (i < 100) { Thread.Sleep(200); }
            }
        }

        public void Dispose()
        {
            proc.Kill();
        }
    }

    /// <summary>
    /// Each test runs AppUpgradeFrm.exe under Mono as the main program starts it, on a copy of
    /// examples/upgrade-sample, and answers its windows as a person would (xdotool under Xvfb).
    /// </summary>
    public class UpgradeTests : IClassFixture<StubFixture>, IDisposable
    {
        /// <summary>
        /// Launch keys that Client puts in front of the product arguments.
        /// </summary>
        const string Keys = "749228EF34D9222D 0A24DED0F9DE94B2 ";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid().ToString("N"));
        readonly string app, main, url;
        Process proc;

        public UpgradeTests(StubFixture stub)
        {
            app = Path.Combine(dir, "app");
            main = Path.Combine(dir, "main");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(main);
            foreach (string f in new[] { "AppUpgradeFrm.exe", "Newtonsoft.Json.dll" })
                File.Copy(Path.Combine(StubFixture.Bin, f), Path.Combine(app, f));
            foreach (string f in Directory.GetFiles(Path.Combine(StubFixture.Root, "examples/upgrade-sample")))
                File.Copy(f, Path.Combine(main, Path.GetFileName(f)));
            url = "http://127.0.0.1:" + stub.Port;
            Replace(Path.Combine(main, "UpgradeAddress.INI"), "http://127.0.0.1:5080", url);
        }

        static void Replace(string file, string from, string to)
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }

        public void Dispose()
        {
            if (proc != null && !proc.HasExited) proc.Kill();
            Directory.Delete(dir, true);
        }

        string Client(string product, string tax, string area)
        {
            // The argument is the keys, then "product,tax,area;", then the Base64 of the UTF-8
            // path to MainApp.sh. Client("DEMO", "T0", "1100") gives Keys + "DEMO,T0,1100;"
            // followed by that Base64.
            return Keys + product + "," + tax + "," + area + ";" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Path.Combine(main, "MainApp.sh")));
        }

        void Start(string args, string localVersion = "1.0")
        {
            // Version.INI is rewritten with CRLF endings before each run, and the assertions look
            // for "verctrl=…\r\n".
            File.WriteAllText(Path.Combine(main, "Version.INI"), "[Version]\r\nverctrl=" + localVersion + "\r\n");
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(app, "AppUpgradeFrm.exe") + " " + args) { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono resolve paths without regard to case or backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            proc = Process.Start(psi);
        }

        static string X(string cmd, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(cmd, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            psi.EnvironmentVariables["LC_ALL"] = "C.UTF-8"; // window names as UTF-8
            Process p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        /// <summary>The X window (Mono gives each control one, named by its text) showing text.</summary>
        string Window(string text)
        {
            // Tries up to 150 times, 200 ms apart, so about 30 s. It stops early once the upgrader
            // has exited. Each visible window's name costs a second xdotool call and must equal
            // the text exactly.
            for (int i = 0; i < 150 && !proc.HasExited; i++, Thread.Sleep(200))
            {
                // The name pattern "." matches any window whose name is not empty.
                string id = X("xdotool", "search --onlyvisible --name .").Split('\n').FirstOrDefault(w => w != "" && X("xdotool", "getwindowname " + w) == text);
                if (id != null) return id;
            }
            throw new Exception("no window shows " + text);
        }

        void PressEnterAndWaitForEnd()
        {
            // Return goes to the window that has focus, so it presses that window's default
            // button.
            X("xdotool", "key Return");
            Assert.True(proc.WaitForExit(30000), "the upgrader did not end");
        }

        /// <summary>The tip shows message in red; once closed, the program ends.</summary>
        void CloseRedTip(string message)
        {
            string png = Path.Combine(dir, "tip.png");
            // ImageMagick's import saves a screenshot of just the tip window.
            X("import", "-window " + Window(message) + " " + png);
            using (Bitmap b = new Bitmap(png))
                Assert.Contains(Enumerable.Range(0, b.Width * b.Height).Select(i => b.GetPixel(i % b.Width, i / b.Width)), c => c.R > 150 && c.G < 80 && c.B < 80);
            PressEnterAndWaitForEnd();
        }

        string Log()
        {
            string logDir = Path.Combine(app, "Log");
            // Yields "" when no Log folder exists, so an empty result means the upgrader never
            // logged.
            return Directory.Exists(logDir) ? string.Concat(Directory.GetFiles(logDir, "*.txt").Select(File.ReadAllText)) : "";
        }

        string Version()
        {
            return File.ReadAllText(Path.Combine(main, "Version.INI"));
        }

        void AssertNoUpgrade(string localVersion)
        {
            // Nothing was applied: the version is unchanged, notes.txt still holds the sample's
            // "1.0\n" and the main program never wrote started.log.
            Assert.Contains("verctrl=" + localVersion + "\r\n", Version());
            Assert.Equal("1.0\n", File.ReadAllText(Path.Combine(main, "notes.txt")));
            Assert.False(File.Exists(Path.Combine(main, "started.log")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("1 2 DEMO,T0,1100;eA==")]
        [InlineData("749228EF34D9222D 0A24DED0F9DE94B3 DEMO,T0,1100;eA==")]
        public void WrongOrMissingLaunchKeysShowRedTipAndEnd(string args)
        {
            // The three cases are no arguments, other keys, and keys that differ from Keys only in
            // the last digit of the second key.
            Start(args);
            CloseRedTip("非法启动程序，系统将退出！");
            Assert.Equal("", Log());
            AssertNoUpgrade("1.0");
        }

        // stubs/upgrade.json, product DEMO: 0.9 all; 1.1 all; 1.2 areas 3301,3302 (with a fileurl);
        // 1.3 tax number 91330100MA0000001X; 1.4 all but inactive; 1.5 area 4401 and another tax number.
        // deadPaths: how many of the INI's download paths (downLoadPath, downLoadPath2) lead nowhere.
        [Theory]
        [InlineData("1.0", "1100", "T0", "1.1", "Template/report.txt", 1)]
        [InlineData("1.1", "3302", "T0", "1.2", "Data/area-3301.txt", 2)]
        [InlineData("1.2", "1100", "91330100MA0000001X", "1.3", "Plugins/bank.txt", 0)]
        [InlineData("1.0", "3301", "91330100MA0000001X", "1.1,1.2,1.3", "Plugins/bank.txt", 0)]
        public void NewerVersionMeantForThisClientIsListedAppliedAndRecorded(string local, string area, string tax, string listed, string newFile, int deadPaths)
        {
            // Take(deadPaths) breaks no path for 0, only downLoadPath for 1 and both paths for 2.
            foreach (string key in new[] { "downLoadPath=", "downLoadPath2=" }.Take(deadPaths))
                Replace(Path.Combine(main, "UpgradeAddress.INI"), key + url, key + "http://127.0.0.1:9");
            Start(Client("DEMO", tax, area), local);
            Window("立即升级");
            // The log lists every newer version meant for this client, comma-separated.
            Assert.Contains("可升级版本：" + listed + "\r\n", Log());
            PressEnterAndWaitForEnd();
            // The last listed version is the newest: "1.1,1.2,1.3" gives "1.3".
            string newest = listed.Split(',').Last();
            Assert.Contains("verctrl=" + newest + "\r\n", Version());
            Assert.True(File.Exists(Path.Combine(main, newFile)));
            string started = Path.Combine(main, "started.log");
            // The main program may start after the upgrader exits, so the test waits up to 50 ×
            // 200 ms for started.log before reading it.
            for (int i = 0; i < 50 && !File.Exists(started); i++) Thread.Sleep(200);
            Assert.Contains("verctrl=" + newest, File.ReadAllText(started));
        }

        [Theory]
        [InlineData("1.3", "3301", "91330100MA0000001X")] // newer ones: inactive, or for another area and tax number
        [InlineData("1.5", "4401", "91440300MA0000002Y")] // the one meant for this client is not newer
        public void NoUpgradeWhenNothingNewerIsMeantForThisClient(string local, string area, string tax)
        {
            Start(Client("DEMO", tax, area), local);
            // No window should appear, so the upgrader must end by itself within 30 s.
            Assert.True(proc.WaitForExit(30000), "the upgrader showed a window or hung");
            Assert.Contains("升级标志：False", Log());
            AssertNoUpgrade(local);
        }

        [Theory]
        [InlineData("DEMO", true, "没有找到UpgradeAddress配置文件！")]
        [InlineData("NOPE", false, "产品NOPE没有升级信息")]
        public void MissingIniOrUnknownProductShowsTipAndNoUpgrade(string product, bool deleteIni, string message)
        {
            if (deleteIni) File.Delete(Path.Combine(main, "UpgradeAddress.INI"));
            Start(Client(product, "91330100MA0000001X", "3301"));
            CloseRedTip(message);
            AssertNoUpgrade("1.0");
        }
    }
}
