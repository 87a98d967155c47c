/*
 * Provides a Windows Forms front end that collects a wallet address and a pool choice, starts the
 * external GPU miner executable from the program's own folder, and streams its standard output and
 * error into a capped log box. The constructor builds the controls once, then reads settings.ini
 * and applies the saved language. Applying a language rewrites every visible string through T and
 * rebuilds the pool list without losing the selection. Start, the miner's Exited event and Stop
 * change the shared miner field and the state value together, and RenderStatus turns that state
 * into the status line. Main also accepts three headless switches that write a result file to the
 * program folder instead of showing the window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SyneVo
{
    // Minimal GUI for the BRAVEREX OpenCL GPU miner. It launches the external
    // braverex-gpu.exe process and shows its output.
    public class MainForm : Form
    {
        TextBox txtWallet;
        ComboBox cmbPool;
        ComboBox cmbLang;
        Button btnStart, btnStop, btnCheck;
        Label lblWallet, lblPool, lblStatus, lblBanner;
        TextBox txtLog;
        /// <summary>
        /// Holds the running miner process, and null means no miner is running; the start, stop,
        /// exit and closing paths all test or clear this field.
        /// </summary>
        Process miner;
        readonly string baseDir;
        readonly string settingsPath;
        /// <summary>
        /// Chooses which argument T returns. It is false, meaning Chinese, until settings.ini or
        /// the language box changes it.
        /// </summary>
        bool isEnglish;
        /// <summary>
        /// Set only on a successful start and shown only while state is Running.
        /// </summary>
        int currentPort;
        /// <summary>
        /// Starts as Idle and never returns to Idle; after the first start it alternates between
        /// Running and Stopped.
        /// </summary>
        RunState state = RunState.Idle;

        public MainForm()
        {
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            settingsPath = Path.Combine(baseDir, "settings.ini");
            // BuildUi must run first, because LoadSettings and ApplyLanguage both write to the
            // controls it creates.
            BuildUi();
            LoadSettings();
            // Runs after LoadSettings, so a stored lang value decides the first texts the user
            // sees.
            ApplyLanguage();
            // The handler is attached only after LoadSettings and ApplyLanguage have set the
            // language box, so the startup selection neither logs a message nor rewrites settings.
            cmbLang.SelectedIndexChanged += delegate
            {
                bool en = (cmbLang.SelectedIndex == 1);
                // Only a real change of language reapplies the texts, saves settings and logs.
                if (en != isEnglish)
                {
                    isEnglish = en;
                    ApplyLanguage();
                    SaveSettings();
                    // T is evaluated after isEnglish has been updated, so the confirmation appears
                    // in the newly chosen language.
                    AppendLog(T("语言已切换为中文。", "Language switched to English."));
                }
            };
        }

        /// <summary>
        /// Returns the English text when isEnglish is true and the Chinese text otherwise; the
        /// caller builds both strings, so any concatenation in them runs whichever language is
        /// active.
        /// </summary>
        string T(string zh, string en)
        {
            return isEnglish ? en : zh;
        }

        /// <summary>
        /// Places every control at fixed pixel bounds on a non-resizable 660x640 client area;
        /// ApplyLanguage overwrites the texts set here straight after construction.
        /// </summary>
        void BuildUi()
        {
            Text = "SyneVo 2.0 - Etchash (OpenCL)";
            ClientSize = new Size(660, 640);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Font = new Font("Microsoft YaHei UI", 9f);

            cmbLang = new ComboBox();
            cmbLang.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLang.SetBounds(540, 12, 106, 24);
            cmbLang.Items.Add("中文");
            cmbLang.Items.Add("English");
            cmbLang.SelectedIndex = 0;
            Controls.Add(cmbLang);

            lblWallet = new Label();
            lblWallet.Text = "钱包地址";
            lblWallet.SetBounds(14, 46, 70, 22);
            Controls.Add(lblWallet);
            txtWallet = new TextBox();
            txtWallet.SetBounds(92, 44, 554, 24);
            Controls.Add(txtWallet);

            lblPool = new Label();
            lblPool.Text = "挖什么";
            lblPool.SetBounds(14, 82, 70, 22);
            Controls.Add(lblPool);
            cmbPool = new ComboBox();
            cmbPool.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPool.SetBounds(92, 80, 380, 24);
            cmbPool.Items.Add("Etchash PPLNS");
            cmbPool.Items.Add("Etchash SOLO");
            cmbPool.SelectedIndex = 0;
            Controls.Add(cmbPool);

            btnStart = new Button();
            btnStart.Text = "开始挖矿";
            btnStart.SetBounds(92, 116, 110, 32);
            btnStart.Click += new EventHandler(BtnStart_Click);
            Controls.Add(btnStart);

            btnStop = new Button();
            btnStop.Text = "停止";
            btnStop.SetBounds(214, 116, 90, 32);
            // Start and Stop are always kept in opposite enabled states by the start, stop and
            // exit paths.
            btnStop.Enabled = false;
            btnStop.Click += new EventHandler(BtnStop_Click);
            Controls.Add(btnStop);

            btnCheck = new Button();
            btnCheck.Text = "检查显卡";
            btnCheck.SetBounds(316, 116, 100, 32);
            btnCheck.Click += new EventHandler(BtnCheck_Click);
            Controls.Add(btnCheck);

            lblStatus = new Label();
            lblStatus.Text = "";
            lblStatus.SetBounds(14, 158, 630, 22);
            Controls.Add(lblStatus);

            lblBanner = new Label();
            lblBanner.Text = "";
            lblBanner.SetBounds(14, 184, 632, 58);
            lblBanner.ForeColor = Color.DimGray;
            Controls.Add(lblBanner);

            txtLog = new TextBox();
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.WordWrap = false;
            // The log is read-only and unwrapped, and AppendLog keeps its length bounded.
            txtLog.SetBounds(14, 250, 632, 358);
            txtLog.Font = new Font("Consolas", 8.5f);
            txtLog.BackColor = Color.White;
            Controls.Add(txtLog);
        }

        void ApplyLanguage()
        {
            Text = T(
                "BRAVEREX 显卡矿机 2.0 - Etchash (OpenCL)",
                "SyneVo 2.0 - Etchash (OpenCL)");
            lblWallet.Text = T("钱包地址", "Wallet address");
            lblPool.Text = T("挖什么", "What to mine");
            // Items.Clear drops the selection, so the index is saved before refilling the list and
            // restored afterwards.
            int idx = cmbPool.SelectedIndex;
            cmbPool.Items.Clear();
            cmbPool.Items.Add(T("Etchash PPLNS（端口 8888，0.5% 费）", "Etchash PPLNS (port 8888, 0.5% fee)"));
            cmbPool.Items.Add(T("Etchash SOLO（端口 8889，0.5% 费）", "Etchash SOLO (port 8889, 0.5% fee)"));
            // An index of -1, meaning nothing was selected, falls back to the first entry, PPLNS.
            // Index 1 must remain SOLO, because the start handler and SaveSettings both rely on
            // that order.
            cmbPool.SelectedIndex = (idx < 0) ? 0 : idx;
            btnStart.Text = T("开始挖矿", "Start mining");
            btnStop.Text = T("停止", "Stop");
            btnCheck.Text = T("检查显卡", "Check GPU");
            lblBanner.Text = T(
                "BRAVEREX 显卡矿机 2.0 - OpenCL / Etchash\r\n"
                + "面向 NVIDIA RTX 20/30/40/50、AMD RX 5000/6000/7000 及更新的 OpenCL 显卡，不依赖 CUDA/T-Rex。\r\n"
                + "需要 OpenCL 1.2 驱动（1.1 自动回退）；DAG 约 1.0 GB，建议 4 GB 以上显存，最低 2 GB。",
                "SyneVo 2.0 - OpenCL / Etchash\r\n"
                + "For current OpenCL GPUs: NVIDIA RTX 20/30/40/50, AMD RX 5000/6000/7000 and newer. No CUDA/T-Rex.\r\n"
                + "Needs an OpenCL 1.2 driver (falls back to 1.1); the DAG is about 1.0 GB, 4 GB+ VRAM recommended (2 GB minimum).");
            int langIdx = isEnglish ? 1 : 0;
            // The box already matches isEnglish after a user change, and the handler is not yet
            // attached during construction, so this assignment never re-enters the language
            // handler.
            if (cmbLang.SelectedIndex != langIdx) cmbLang.SelectedIndex = langIdx;
            RenderStatus();
        }

        /// <summary>
        /// Maps state to the status line; Running includes the port, so after a SOLO start it reads
        /// "Status: running (port 8889)".
        /// </summary>
        void RenderStatus()
        {
            if (state == RunState.Running)
            {
                lblStatus.Text = T("状态：运行中（端口 " + currentPort + "）", "Status: running (port " + currentPort + ")");
            }
            else if (state == RunState.Stopped)
            {
                lblStatus.Text = T("状态：已停止", "Status: stopped");
            }
            else
            {
                lblStatus.Text = T("状态：未运行", "Status: idle");
            }
        }

        /// <summary>
        /// Can be called from the process's output threads, so it re-posts itself to the UI thread
        /// through BeginInvoke without waiting for that call to run.
        /// </summary>
        void AppendLog(string text)
        {
            // Once the box is disposed, output that arrives while the form closes is dropped.
            if (txtLog.IsDisposed) return;
            if (txtLog.InvokeRequired)
            {
                txtLog.BeginInvoke(new Action<string>(AppendLog), text);
                return;
            }
            txtLog.AppendText(text + Environment.NewLine);
            // Past 2000 lines, only the newest 1500 are kept; at 2001 lines the copy starts at
            // index 501, so the oldest 501 lines go.
            if (txtLog.Lines.Length > 2000)
            {
                string[] all = txtLog.Lines;
                string[] keep = new string[1500];
                Array.Copy(all, all.Length - 1500, keep, 0, 1500);
                txtLog.Lines = keep;
            }
            // Moving the caret to the end and scrolling to it keeps the newest line in view.
            txtLog.SelectionStart = txtLog.TextLength;
            txtLog.ScrollToCaret();
        }

        /// <summary>
        /// Validates the wallet, builds the command line, and starts the miner with both output
        /// streams redirected into the log.
        /// </summary>
        void BtnStart_Click(object sender, EventArgs e)
        {
            // A second click while a process is held only logs a note.
            if (miner != null)
            {
                AppendLog(T("已经在运行。", "Already running."));
                return;
            }
            string wallet = txtWallet.Text.Trim();
            if (wallet.Length == 0)
            {
                MessageBox.Show(this,
                    T("请先填写钱包地址（braverex1 开头）。", "Please enter your wallet address (starts with braverex1)."),
                    T("提示", "Notice"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The wallet is pasted unquoted into the argument string, so spaces, tabs, quotes or
            // line breaks would split or corrupt the arguments.
            if (wallet.IndexOfAny(new char[] { ' ', '\t', '"', '\r', '\n' }) >= 0)
            {
                MessageBox.Show(this,
                    T("钱包地址不能包含空格或引号。", "The wallet address must not contain spaces or quotes."),
                    T("地址格式", "Address format"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The prefix check ignores case, and the user may continue with a non-matching address
            // after confirming.
            if (!wallet.StartsWith("braverex1", StringComparison.OrdinalIgnoreCase))
            {
                DialogResult r = MessageBox.Show(this,
                    T("这个地址不是 braverex1 开头，矿池可能拒绝。仍然继续？",
                      "This address does not start with braverex1; the pool may reject it. Continue?"),
                    T("地址格式", "Address format"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (r != DialogResult.Yes) return;
            }

            string exe = Path.Combine(baseDir, "braverex-gpu.exe");
            if (!File.Exists(exe))
            {
                MessageBox.Show(this,
                    T("找不到 braverex-gpu.exe，请把它放在本程序同一个文件夹。",
                      "braverex-gpu.exe was not found next to this program."),
                    T("错误", "Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Index 1 (SOLO) selects port 8889, and any other index selects 8888, matching the
            // pool labels.
            int port = (cmbPool.SelectedIndex == 1) ? 8889 : 8888;
            string machine = Environment.MachineName;
            // The user field is the wallet, a dot and the machine name, so wallet W on a machine
            // named RIG1 gives "--user W.RIG1".
            string args = string.Format(
                "--pool pool.miningpool.example:{0} --user {1}.{2} --api-port 0",
                port, wallet, machine);
            try
            {
                // Records the full command line next to the program; a failed write is ignored so
                // it never blocks the start.
                File.WriteAllText(Path.Combine(baseDir, "miner-last-command.txt"),
                    exe + " " + args + Environment.NewLine);
            }
            catch (Exception) { }

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = exe;
            psi.Arguments = args;
            psi.WorkingDirectory = baseDir;
            // UseShellExecute must be false for redirection to work. CreateNoWindow hides the
            // console because all output goes to the log.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.StandardOutputEncoding = System.Text.Encoding.UTF8;
            psi.StandardErrorEncoding = System.Text.Encoding.UTF8;

            try
            {
                miner = new Process();
                miner.StartInfo = psi;
                // Must be set before Start, or Exited is not raised.
                miner.EnableRaisingEvents = true;
                miner.OutputDataReceived += delegate(object s, DataReceivedEventArgs ev)
                {
                    // A null Data value marks the end of the stream, so it is skipped rather than
                    // logged as an empty line.
                    if (ev.Data != null) AppendLog(ev.Data);
                };
                miner.ErrorDataReceived += delegate(object s, DataReceivedEventArgs ev)
                {
                    if (ev.Data != null) AppendLog(ev.Data);
                };
                miner.Exited += delegate(object s, EventArgs ev)
                {
                    OnMinerExited();
                };
                miner.Start();
                // Both streams are read asynchronously after Start, so neither pipe can fill and
                // stall the miner.
                miner.BeginOutputReadLine();
                miner.BeginErrorReadLine();

                // Settings are saved only after a successful start, so the stored wallet is one
                // that was actually launched.
                SaveSettings();
                AppendLog("braverex-gpu.exe " + args);
                btnStart.Enabled = false;
                btnStop.Enabled = true;
                state = RunState.Running;
                currentPort = port;
                RenderStatus();
            }
            catch (Exception ex)
            {
                AppendLog(T("启动失败: ", "start failed: ") + ex.Message);
                MessageBox.Show(this,
                    T("启动失败: ", "start failed: ") + ex.Message,
                    T("错误", "Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Clearing the field lets Start be tried again; the buttons and state were not yet
                // changed, so they need no reset.
                miner = null;
            }
        }

        /// <summary>
        /// Exited is raised off the UI thread, so the UI work is posted with BeginInvoke. It is
        /// skipped when the form is disposed or has no handle, and exceptions from posting during
        /// shutdown are swallowed.
        /// </summary>
        void OnMinerExited()
        {
            if (IsDisposed || !IsHandleCreated) return;
            try
            {
                this.BeginInvoke(new Action(delegate
                {
                    btnStart.Enabled = true;
                    btnStop.Enabled = false;
                    state = RunState.Stopped;
                    RenderStatus();
                    // The field is read inside the UI callback. When StopMiner has already cleared
                    // it, p is null, so only the buttons and status are reset and no exit message
                    // is logged.
                    Process p = miner;
                    miner = null;
                    if (p != null)
                    {
                        // The value stays -1 if the exit code cannot be read.
                        int code = -1;
                        try { code = p.ExitCode; }
                        catch (Exception) { }
                        AppendLog(T("矿机已退出，退出码 " + code + "。若日志含 OpenCL 或 DAG 错误，请点“检查显卡”核对显存（Etchash 至少需要 2 GB 显存）。",
                                   "Miner exited with code " + code + ". If the log shows an OpenCL or DAG error, click Check GPU and verify VRAM (Etchash needs at least 2 GB)."));
                        try { p.Dispose(); }
                        catch (Exception) { }
                    }
                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clears the field before killing the process, so a later exit callback sees null and
        /// treats this as a user stop. It touches controls directly, so it must run on the UI
        /// thread.
        /// </summary>
        void StopMiner()
        {
            Process p = miner;
            miner = null;
            if (p != null)
            {
                try
                {
                    // Kill is attempted only while the process is alive; an exception, for example
                    // when the process ends between the check and the kill, is ignored.
                    if (!p.HasExited) p.Kill();
                }
                catch (Exception) { }
                try { p.Dispose(); }
                catch (Exception) { }
            }
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            state = RunState.Stopped;
            RenderStatus();
        }

        void BtnStop_Click(object sender, EventArgs e)
        {
            // Does nothing when no miner is held.
            if (miner == null) return;
            StopMiner();
        }

        /// <summary>
        /// Runs the device listing synchronously on the UI thread, so the window stops responding
        /// until the miner closes its output.
        /// </summary>
        void BtnCheck_Click(object sender, EventArgs e)
        {
            string exe = Path.Combine(baseDir, "braverex-gpu.exe");
            if (!File.Exists(exe))
            {
                AppendLog(T("找不到 braverex-gpu.exe", "braverex-gpu.exe not found"));
                return;
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = exe;
                psi.Arguments = "--list-devices";
                psi.WorkingDirectory = baseDir;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                using (Process p = Process.Start(psi))
                {
                    // stderr is read alongside stdout, so a full stderr pipe cannot block the listing.
                    System.Threading.Tasks.Task<string> stderrRead = p.StandardError.ReadToEndAsync();
                    string stdout = p.StandardOutput.ReadToEnd();
                    string stderr = stderrRead.Result;
                    // The wait starts only after both streams have reached their end, so a process
                    // that closes its streams but stays alive is waited on for at most 8 seconds.
                    p.WaitForExit(8000);
                    if (stdout.Length > 0) AppendLog(stdout.TrimEnd());
                    if (stderr.Length > 0) AppendLog(stderr.TrimEnd());
                }
            }
            catch (Exception ex)
            {
                AppendLog(T("检查失败: ", "check failed: ") + ex.Message);
            }
        }

        /// <summary>
        /// Reads key=value lines; a line with no '=' or with '=' first is skipped, keys and values
        /// are trimmed, unknown keys are ignored, and a repeated key overwrites the earlier one.
        /// Any read error leaves the defaults in place.
        /// </summary>
        void LoadSettings()
        {
            try
            {
                if (!File.Exists(settingsPath)) return;
                string[] lines = File.ReadAllLines(settingsPath);
                for (int i = 0; i < lines.Length; i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq <= 0) continue;
                    string key = lines[i].Substring(0, eq).Trim();
                    string val = lines[i].Substring(eq + 1).Trim();
                    if (key == "wallet")
                    {
                        txtWallet.Text = val;
                    }
                    else if (key == "pool")
                    {
                        // Only the exact value "solo" selects SOLO; any other value selects PPLNS.
                        cmbPool.SelectedIndex = (val == "solo") ? 1 : 0;
                    }
                    else if (key == "lang")
                    {
                        // Only "en" selects English; any other value selects Chinese. The box is
                        // set before its handler is attached, so this does not log or save.
                        isEnglish = (val == "en");
                        cmbLang.SelectedIndex = isEnglish ? 1 : 0;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rewrites the whole file as three lines in the format LoadSettings reads, and ignores
        /// write errors. It runs on a language change, a successful start and form closing.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                string pool = (cmbPool.SelectedIndex == 1) ? "solo" : "pplns";
                string lang = isEnglish ? "en" : "zh";
                File.WriteAllText(settingsPath,
                    "wallet=" + txtWallet.Text.Trim() + Environment.NewLine +
                    "pool=" + pool + Environment.NewLine +
                    "lang=" + lang + Environment.NewLine);
            }
            catch (Exception) { }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Settings are saved first, so they are written even when the user cancels the close.
            SaveSettings();
            if (miner != null)
            {
                DialogResult r = MessageBox.Show(this,
                    T("矿机还在运行，退出会停止挖矿。确定退出？", "The miner is running. Quit and stop mining?"),
                    T("确认", "Confirm"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Answering No cancels the close and leaves the miner running; answering Yes kills
                // it through StopMiner before the form closes.
                if (r != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                StopMiner();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment. Only the first argument is checked
        /// against the three switches.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args != null && args.Length > 0 && args[0] == "--selftest")
            {
                RunSelfTest();
                return;
            }
            if (args != null && args.Length > 0 && args[0] == "--uicheck")
            {
                // Construct the window without showing it and record the result,
                // so a UI/initialisation fault is visible on a headless host.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                try
                {
                    // Creating the form runs BuildUi, LoadSettings and ApplyLanguage, which is
                    // what this check exercises; the form is disposed immediately.
                    using (MainForm f = new MainForm()) { }
                    File.WriteAllText(Path.Combine(dir, "uicheck.txt"), "ui ok");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(Path.Combine(dir, "uicheck.txt"), "ui error: " + ex);
                }
                return;
            }
            if (args != null && args.Length > 0 && args[0] == "--langtest")
            {
                // Build the window, switch to English, and record both language states
                // so the switch can be verified on a headless host.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                try
                {
                    using (MainForm f = new MainForm())
                    {
                        sb.AppendLine("zh: title=" + f.Text + " | start=" + f.btnStart.Text
                            + " | wallet=" + f.lblWallet.Text
                            + " | banner=" + f.lblBanner.Text.Replace("\r\n", " / "));
                        // Setting the index fires the language handler, which reapplies texts,
                        // rewrites settings.ini and logs the switch message that is captured
                        // below.
                        f.cmbLang.SelectedIndex = 1;
                        sb.AppendLine("en: title=" + f.Text + " | start=" + f.btnStart.Text
                            + " | wallet=" + f.lblWallet.Text
                            + " | banner=" + f.lblBanner.Text.Replace("\r\n", " / "));
                        sb.AppendLine("log-en=[" + f.txtLog.Text.Replace("\r\n", " / ").Trim() + "]");
                        sb.AppendLine("status-en=" + f.lblStatus.Text);
                        // Switching back goes through the same handler, so settings.ini ends with
                        // lang=zh.
                        f.cmbLang.SelectedIndex = 0;
                        sb.AppendLine("back: start=" + f.btnStart.Text + " | wallet=" + f.lblWallet.Text);
                    }
                }
                catch (Exception ex)
                {
                    sb.AppendLine("error: " + ex);
                }
                File.WriteAllText(Path.Combine(dir, "langtest.txt"), sb.ToString());
                return;
            }
            // Without a switch, the form is shown normally and the message loop runs until it
            // closes.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        // Headless probe that runs the miner's device listing and records the result.
        static void RunSelfTest()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(dir, "braverex-gpu.exe");
            sb.AppendLine("baseDir=" + dir);
            // Existence is recorded before the attempt; if the file is missing, Process.Start
            // throws and the message lands on the error line.
            sb.AppendLine("braverex-gpu.exe exists=" + File.Exists(exe));
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = exe;
                psi.Arguments = "--list-devices";
                psi.WorkingDirectory = dir;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                using (Process p = Process.Start(psi))
                {
                    // stderr is read alongside stdout, so a full stderr pipe cannot block the listing.
                    System.Threading.Tasks.Task<string> stderrRead = p.StandardError.ReadToEndAsync();
                    string stdout = p.StandardOutput.ReadToEnd();
                    string stderr = stderrRead.Result;
                    // If the process is still running after 15 seconds, reading ExitCode throws,
                    // and the catch records that as the error.
                    p.WaitForExit(15000);
                    sb.AppendLine("exit=" + p.ExitCode);
                    sb.AppendLine("stdout=" + stdout.Trim());
                    sb.AppendLine("stderr=" + stderr.Trim());
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("error=" + ex.Message);
            }
            // The report is written after the try block, so it is produced even when starting or
            // reading failed.
            File.WriteAllText(Path.Combine(dir, "selftest.txt"), sb.ToString());
        }

        /// <summary>
        /// Idle applies only before the first start; Running lasts from a successful start until
        /// the process exits or is stopped.
        /// </summary>
        enum RunState { Idle, Running, Stopped }
    }
}
