/*
 * Checks the guards the jobs rely on: wallet inputs refused before any miner process or command
 * file exists, the error path when the miner executable is absent, and the cap on lines the log
 * keeps. Each guard is shown both by what must not happen and by the dialog title or log text that
 * does appear.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SyneVo.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: the wallet checks, a missing miner, and the log's limit.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void WalletChecksStartNoMiner()
        {
            Ui.Clear("settings.ini", "miner-last-command.txt");
            using (MainForm f = Ui.Open())
            {
                // A blank wallet is caught first, under the 提示 title, before any format check.
                Assert.Equal(new string[] { "提示" }, Ui.StartWith(f, "  ", DialogResult.OK));
                // Both start with the prefix, so only the character check can stop them.
                Assert.Equal(new string[] { "地址格式" }, Ui.StartWith(f, "braverex1 a", DialogResult.OK));
                Assert.Equal(new string[] { "地址格式" }, Ui.StartWith(f, "braverex1\"a", DialogResult.OK));
                // The prefix warning answered No starts nothing either.
                Assert.Equal(new string[] { "地址格式" }, Ui.StartWith(f, "0xwallet", DialogResult.No));
                // After four refused attempts no process exists and no command file was written,
                // so the status is still the initial one.
                Assert.Null(Ui.Get<object>(f, "miner"));
                Assert.False(File.Exists(Path.Combine(Ui.BaseDir, "miner-last-command.txt")));
                Assert.Equal("状态：未运行", Ui.Status(f));
            }
        }

        [Fact]
        public void MissingMinerIsReported()
        {
            Ui.Clear("settings.ini");
            string exe = Path.Combine(Ui.BaseDir, "braverex-gpu.exe");
            // The executable is renamed rather than deleted, and the finally block restores it so
            // later tests still find it even when an assertion fails.
            File.Move(exe, exe + ".away");
            try
            {
                using (MainForm f = Ui.Open())
                {
                    Ui.Click(f, "btnCheck");
                    Assert.Contains("找不到 braverex-gpu.exe", Ui.Log(f));
                    // A well-formed wallet now fails under the 错误 title instead of the format
                    // warning.
                    Assert.Equal(new string[] { "错误" }, Ui.StartWith(f, "braverex1wallet", DialogResult.OK));
                    Assert.Null(Ui.Get<object>(f, "miner"));
                }
                string text = Ui.RunMode("--selftest", "selftest.txt");
                Assert.Contains("braverex-gpu.exe exists=False", text);
                // The self-test reports the absent file and still writes an error entry.
                Assert.Contains("error=", text);
            }
            finally
            {
                File.Move(exe + ".away", exe);
            }
        }

        [Fact]
        public void LogKeepsItsLastLines()
        {
            Ui.Clear("settings.ini");
            using (MainForm f = new MainForm())
            {
                // 2000 lines are written, well past the count the log keeps.
                for (int i = 1; i <= 2000; i++) Ui.Call(f, "AppendLog", "line " + i);
                string[] lines = Ui.Log(f).TrimEnd().Split('\n');
                // The kept count may be 1499 or 1500, so trimming may drop one extra line, but the
                // newest line must still be last.
                Assert.InRange(lines.Length, 1499, 1500);
                // The trailing carriage return is trimmed because lines may end in a carriage
                // return and line feed.
                Assert.Equal("line 2000", lines[lines.Length - 1].TrimEnd('\r'));
            }
        }
    }
}
