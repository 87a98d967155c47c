/*
 * Exercises the main form's jobs end to end: check modes whose text output is matched, starting
 * and stopping a miner process on a chosen pool, noticing when that process ends by itself,
 * listing devices, saving settings, and asking before closing while mining. Each test that opens a
 * form first clears settings.ini, so a pool, wallet or language saved by an earlier test cannot
 * change labels or indexes. Expected texts are Chinese except where the language is switched or
 * seeded, so the tests rely on Chinese being the starting language.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SyneVo.Tests
{
    /// <summary>
    /// One test a job, each through MainForm as the program joins it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void UiCheckBuildsTheForm()
        {
            Assert.Equal("ui ok", Ui.RunMode("--uicheck", "uicheck.txt"));
        }

        [Fact]
        public void LangTestSwitchesToEnglishAndBack()
        {
            string text = Ui.RunMode("--langtest", "langtest.txt");
            // The first capture holds the default labels; only the banner key is matched because
            // its value is left open.
            Assert.Contains("| start=开始挖矿 | wallet=钱包地址 | banner=", text);
            // After the switch the same keys carry English text, while the log and status lines
            // are captured under log-en and status-en.
            Assert.Contains("| start=Start mining | wallet=Wallet address", text);
            Assert.Contains("log-en=[Language switched to English.]", text);
            Assert.Contains("status-en=Status: idle", text);
            // The back: entry shows that switching again restores the original labels within one
            // run.
            Assert.Contains("back: start=开始挖矿 | wallet=钱包地址", text);
        }

        [Fact]
        public void SelfTestRecordsTheDeviceListing()
        {
            string text = Ui.RunMode("--selftest", "selftest.txt");
            Assert.Contains("braverex-gpu.exe exists=True", text);
            Assert.Contains("exit=0", text);
            Assert.Contains("stdout=GPU 0: stand-in device", text);
            // A listing that fills its stderr pipe before it closes stdout is still read to the end.
            Assert.True(Ui.EndsWithWarnings(5000, delegate { text = Ui.RunMode("--selftest", "selftest.txt"); }));
            // The text captured inside the delegate replaces the first run's, so this warning
            // comes from the timed second run.
            Assert.Contains("stand-in warning 5000: no OpenCL platform", text);
        }

        [Fact]
        public void StartOnSoloThenStop()
        {
            Ui.Clear("settings.ini", "miner-last-command.txt");
            using (MainForm f = Ui.Open())
            {
                // A wallet without the expected prefix starts once the warning is answered Yes.
                Ui.Get<ComboBox>(f, "cmbPool").SelectedIndex = 1;
                Assert.Equal(new string[] { "地址格式" }, Ui.StartWith(f, "0xwallet", DialogResult.Yes));
                // The user sent to the pool is the wallet, a dot, then this machine's name, e.g.
                // 0xwallet.PC1 on a machine named PC1.
                string user = "0xwallet." + Environment.MachineName;
                // The start is reported asynchronously, so the log is polled rather than read
                // once, and the log doubles as the failure message.
                Assert.True(Ui.WaitFor(delegate { return Ui.Log(f).Contains("stand-in miner: pool pool.miningpool.example:8889, user " + user); }), Ui.Log(f));
                // The last command line is also written to a file, so the arguments can be checked
                // apart from the log.
                string command = File.ReadAllText(Path.Combine(Ui.BaseDir, "miner-last-command.txt"));
                Assert.Contains("--pool pool.miningpool.example:8889 --user " + user + " --api-port 0", command);
                // The status shows the port 8889 from the chosen pool's address.
                Assert.Equal("状态：运行中（端口 8889）", Ui.Status(f));
                Assert.False(Ui.Get<Button>(f, "btnStart").Enabled);
                // Starting saves the pool choice, with index 1 stored as solo.
                Assert.Contains("pool=solo", File.ReadAllText(Path.Combine(Ui.BaseDir, "settings.ini")));

                // A separate handle is taken by id before Stop, so the wait below does not depend
                // on the form's own field after stopping.
                Process miner = Process.GetProcessById(Ui.Get<Process>(f, "miner").Id);
                Ui.Click(f, "btnStop");
                Assert.Equal("状态：已停止", Ui.Status(f));
                Assert.True(Ui.Get<Button>(f, "btnStart").Enabled);
                Assert.True(miner.WaitForExit(5000));
            }
        }

        [Fact]
        public void MinerEndingByItselfIsLogged()
        {
            Ui.Clear("settings.ini");
            using (MainForm f = Ui.Open())
            {
                // Killing the process from outside makes it end without Stop, so the form must
                // notice, log the exit code and reset both buttons by itself.
                Ui.Start(f).Kill();
                Assert.True(Ui.WaitFor(delegate { return Ui.Log(f).Contains("矿机已退出，退出码 "); }), Ui.Log(f));
                Assert.Equal("状态：已停止", Ui.Status(f));
                Assert.True(Ui.Get<Button>(f, "btnStart").Enabled);
                Assert.False(Ui.Get<Button>(f, "btnStop").Enabled);
            }
        }

        [Fact]
        public void CheckGpuLogsTheDeviceListing()
        {
            Ui.Clear("settings.ini");
            using (MainForm f = Ui.Open())
            {
                Ui.Click(f, "btnCheck");
                Assert.Contains("GPU 0: stand-in device", Ui.Log(f));
            }
            // A listing that fills its stderr pipe before it closes stdout must not hang the form.
            string log = "";
            // Building MainForm directly and calling BtnCheck_Click by name keeps the whole check
            // inside the timed delegate, so a hang shows as a failed assertion instead of a stuck
            // run.
            Assert.True(Ui.EndsWithWarnings(5000, delegate
            {
                using (MainForm f = new MainForm())
                {
                    Ui.Call(f, "BtnCheck_Click", null, EventArgs.Empty);
                    log = Ui.Log(f);
                }
            }));
            // log is copied inside the delegate because the form is disposed when the delegate
            // ends.
            Assert.Contains("stand-in warning 5000: no OpenCL platform", log);
        }

        [Fact]
        public void SettingsAreLoadedAndSavedBack()
        {
            Ui.Clear("settings.ini");
            string path = Path.Combine(Ui.BaseDir, "settings.ini");
            // The seeded file uses English, so English labels on open prove the lang key was read.
            File.WriteAllLines(path, new string[] { "wallet=braverex1saved", "pool=solo", "lang=en" });
            using (MainForm f = Ui.Open())
            {
                Assert.Equal("braverex1saved", Ui.Get<TextBox>(f, "txtWallet").Text);
                Assert.Equal("Start mining", Ui.Get<Button>(f, "btnStart").Text);
                // Switching to Chinese keeps the SOLO choice and saves all three keys.
                Ui.Get<ComboBox>(f, "cmbLang").SelectedIndex = 0;
                Assert.Equal(1, Ui.Get<ComboBox>(f, "cmbPool").SelectedIndex);
                Assert.Equal("开始挖矿", Ui.Get<Button>(f, "btnStart").Text);
                // The file is rewritten in a fixed key order: wallet, pool, lang.
                Assert.Equal(new string[] { "wallet=braverex1saved", "pool=solo", "lang=zh" }, File.ReadAllLines(path));
            }
            // A second form reads back what the first saved: pool index 1 and language index 0.
            using (MainForm again = Ui.Open())
            {
                Assert.Equal(1, Ui.Get<ComboBox>(again, "cmbPool").SelectedIndex);
                Assert.Equal(0, Ui.Get<ComboBox>(again, "cmbLang").SelectedIndex);
            }
        }

        [Fact]
        public void CloseWhileMiningAsksFirst()
        {
            Ui.Clear("settings.ini");
            using (MainForm f = Ui.Open())
            {
                Process miner = Ui.Start(f);

                // Answering No cancels the close: the form stays open and the miner keeps running.
                List<string> asked = Ui.Answering(DialogResult.No, delegate { f.Close(); });
                Assert.Equal(new string[] { "确认" }, asked);
                Assert.False(f.IsDisposed);
                Assert.False(miner.HasExited);

                // Answering Yes lets the close go on, which ends the miner and disposes the form.
                asked = Ui.Answering(DialogResult.Yes, delegate { f.Close(); });
                Assert.Equal(new string[] { "确认" }, asked);
                Assert.True(miner.WaitForExit(5000));
                Assert.True(f.IsDisposed);
            }
        }
    }
}
