/*
 * A borderless WinForms installer window that shows one of three panels stacked at the same spot
 * under a hand-painted header: ready (choose path and options), progress, and done. Pressing
 * install hides the ready panel, shows the progress panel and runs SetupCore.Install on a
 * background thread. Its progress and its result come back to the UI thread through BeginInvoke.
 * The _installing flag is shared by the close button, the FormClosing handler and those callbacks,
 * so the window cannot close mid-install. With no system title bar, the header buttons and the
 * OnDragStart/OnDragMove pair stand in for minimize, close and window moving.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ChayumiInstaller
{
    internal sealed class SetupForm : Form
    {
        /// <summary>
        /// The three panes share one location and size, so changing Visible on them swaps the whole
        /// screen below the header.
        /// </summary>
        private readonly Panel _readyPane, _progPane, _donePane;
        private readonly TextBox _pathBox;
        private readonly Label _spaceLbl;
        private readonly CheckBox _chkDesktop, _chkLaunch;
        private readonly ModernProgressBar _bar;
        private readonly Label _pctLbl, _stageLbl, _donePathLbl;
        /// <summary>
        /// Point.Empty means no drag is in progress; OnDragStart sets it and OnDragMove reads it.
        /// </summary>
        private Point _dragStart;
        private bool _installing;
        /// <summary>
        /// Set when the install starts, and read later by the done pane's launch button.
        /// </summary>
        private string _installedDir;

        public SetupForm()
        {
            // Without a border there is no system caption, which is why the header buttons and
            // drag handlers below exist.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 452);
            BackColor = Color.White;
            DoubleBuffered = true;
            Font = new Font("Microsoft YaHei UI", 9.5f);
            Text = "查玉米 安装程序";
            // If the icon cannot be extracted, the exception is swallowed and the form keeps its
            // default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            Paint += OnPaintFrame;
            MouseDown += OnDragStart;
            MouseMove += OnDragMove;

            // With the 640 px client width the buttons land at x=562 and x=598; each is 32 px
            // wide, so the close button ends 10 px from the right edge.
            Button btnMin = MakeHeaderBtn("—", ClientSize.Width - 78, 12);
            btnMin.Click += (s, e) => { WindowState = FormWindowState.Minimized; };
            Controls.Add(btnMin);
            Button btnClose = MakeHeaderBtn("✕", ClientSize.Width - 42, 12);
            btnClose.Click += (s, e) => { if (!_installing) Close(); };
            Controls.Add(btnClose);
            // Alt+F4 and the taskbar close the form without the header button, so they are
            // refused here too.
            FormClosing += (s, e) => { if (_installing) e.Cancel = true; };

            // ---------- Ready：选路径 ----------
            _readyPane = new Panel { Location = new Point(1, 148), Size = new Size(ClientSize.Width - 2, ClientSize.Height - 149), BackColor = Color.White };
            // The ready pane created just above starts at y=148, where the painted header ends. It
            // is inset 1 px on the left, right and bottom (638 by 303) so the frame border drawn
            // by OnPaintFrame stays visible around it.
            Label lblAccessHint = new Label
            {
                Text = "  工信部实时接口  ·  icplishi 历史备案  ·  5 路并发退避  ",
                ForeColor = Color.FromArgb(79, 70, 229),
                BackColor = Color.FromArgb(238, 242, 255),
                Font = new Font("Microsoft YaHei UI", 8.8f),
                Location = new Point(36, 22),
                AutoSize = true,
                Padding = new Padding(4, 5, 4, 5)
            };
            _readyPane.Controls.Add(lblAccessHint);

            Label lblPathTitle = new Label
            {
                Text = "安装位置",
                ForeColor = Color.FromArgb(71, 85, 105),
                Font = new Font("Microsoft YaHei UI", 9.5f, FontStyle.Bold),
                Location = new Point(36, 66),
                AutoSize = true
            };
            _readyPane.Controls.Add(lblPathTitle);

            // Its text is filled in by UpdateSpaceText; it sits at x=108, just right of the bold
            // title.
            _spaceLbl = new Label
            {
                ForeColor = Color.FromArgb(148, 163, 184),
                Font = new Font("Microsoft YaHei UI", 8.5f),
                Location = new Point(108, 68),
                AutoSize = true
            };
            _readyPane.Controls.Add(_spaceLbl);

            Panel pathCard = new Panel { Location = new Point(36, 92), Size = new Size(462, 38), BackColor = Color.FromArgb(248, 250, 252) };
            // The rectangle is drawn at Width-1 and Height-1 because a 1 px pen at the full size
            // would fall just outside the panel.
            pathCard.Paint += (s, pe) =>
            {
                using (Pen pen = new Pen(Color.FromArgb(226, 232, 240)))
                    pe.Graphics.DrawRectangle(pen, 0, 0, pathCard.Width - 1, pathCard.Height - 1);
            };
            // The borderless box uses the card's background colour, so the card with its painted
            // outline reads as the input field.
            _pathBox = new TextBox
            {
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(248, 250, 252),
                ForeColor = Color.FromArgb(30, 41, 59),
                Font = new Font("Microsoft YaHei UI", 9.5f),
                Location = new Point(12, 10),
                Width = 438,
                Text = SetupCore.DefaultInstallDir()
            };
            // Every edit re-queries the drive, so the free-space figure follows whatever root the
            // path currently names.
            _pathBox.TextChanged += (s, e) => UpdateSpaceText();
            pathCard.Controls.Add(_pathBox);
            _readyPane.Controls.Add(pathCard);

            ModernButton btnBrowse = new ModernButton { Text = "更改目录", Location = new Point(508, 92), Size = new Size(94, 38) };
            btnBrowse.Click += OnBrowse;
            _readyPane.Controls.Add(btnBrowse);

            _chkDesktop = new CheckBox
            {
                Text = "创建桌面快捷方式",
                Checked = true,
                ForeColor = Color.FromArgb(71, 85, 105),
                Location = new Point(36, 150),
                AutoSize = true
            };
            _readyPane.Controls.Add(_chkDesktop);
            _chkLaunch = new CheckBox
            {
                Text = "安装完成后立即启动 查玉米",
                Checked = true,
                ForeColor = Color.FromArgb(71, 85, 105),
                Location = new Point(216, 150),
                AutoSize = true
            };
            _readyPane.Controls.Add(_chkLaunch);

            ModernButton btnInstall = new ModernButton
            {
                Primary = true,
                Text = "立即安装",
                Font = new Font("Microsoft YaHei UI", 11f, FontStyle.Bold),
                Location = new Point(36, 206),
                Size = new Size(566, 48)
            };
            btnInstall.Click += OnStartInstall;
            _readyPane.Controls.Add(btnInstall);
            Controls.Add(_readyPane);

            // ---------- Progress：安装中 ----------
            _progPane = new Panel { Location = _readyPane.Location, Size = _readyPane.Size, BackColor = Color.White, Visible = false };
            Label lblProgTitle = new Label
            {
                Text = "正在为您安装 查玉米",
                Font = new Font("Microsoft YaHei UI", 13.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 41, 59),
                Location = new Point(36, 48),
                AutoSize = true
            };
            _progPane.Controls.Add(lblProgTitle);
            _stageLbl = new Label
            {
                Text = "准备就绪…",
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(36, 92),
                Size = new Size(460, 24)
            };
            _progPane.Controls.Add(_stageLbl);
            _pctLbl = new Label
            {
                Text = "0%",
                Font = new Font("Microsoft YaHei UI", 12f, FontStyle.Bold),
                ForeColor = Color.FromArgb(79, 70, 229),
                TextAlign = ContentAlignment.MiddleRight,
                Location = new Point(512, 88),
                Size = new Size(90, 28)
            };
            _progPane.Controls.Add(_pctLbl);
            _bar = new ModernProgressBar { Location = new Point(36, 128), Size = new Size(566, 14) };
            _progPane.Controls.Add(_bar);
            Label lblProgHint = new Label
            {
                Text = "正在写入程序文件并配置快捷方式，通常仅需数秒，请勿关闭窗口。",
                ForeColor = Color.FromArgb(148, 163, 184),
                Font = new Font("Microsoft YaHei UI", 8.8f),
                Location = new Point(36, 162),
                AutoSize = true
            };
            _progPane.Controls.Add(lblProgHint);
            Controls.Add(_progPane);

            // ---------- Done ----------
            _donePane = new Panel { Location = _readyPane.Location, Size = _readyPane.Size, BackColor = Color.White, Visible = false };
            _donePane.Paint += OnPaintDoneBadge;
            Label lblDone = new Label
            {
                Text = "安装完成！",
                Font = new Font("Microsoft YaHei UI", 15f, FontStyle.Bold),
                ForeColor = Color.FromArgb(22, 163, 74),
                Location = new Point(92, 46),
                AutoSize = true
            };
            _donePane.Controls.Add(lblDone);
            _donePathLbl = new Label
            {
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(36, 102),
                Size = new Size(566, 48)
            };
            _donePane.Controls.Add(_donePathLbl);

            ModernButton btnFinish = new ModernButton { Text = "完成", Font = new Font("Microsoft YaHei UI", 10f), Location = new Point(36, 206), Size = new Size(160, 48) };
            btnFinish.Click += (s, e) => Close();
            _donePane.Controls.Add(btnFinish);
            ModernButton btnLaunchNow = new ModernButton { Primary = true, Text = "立即打开 查玉米", Font = new Font("Microsoft YaHei UI", 11f, FontStyle.Bold), Location = new Point(210, 206), Size = new Size(392, 48) };
            btnLaunchNow.Click += (s, e) => { SetupCore.LaunchApp(_installedDir); Close(); };
            _donePane.Controls.Add(btnLaunchNow);
            Controls.Add(_donePane);

            // The initial Text was assigned before the TextChanged handler was attached, so the
            // label is filled once here.
            UpdateSpaceText();
        }

        /// <summary>
        /// Transparent background lets the header gradient show through; the hover colour is white
        /// at alpha 40, giving a light tint over the gradient.
        /// </summary>
        private Button MakeHeaderBtn(string text, int x, int y)
        {
            return new Button
            {
                Text = text,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0, MouseOverBackColor = Color.FromArgb(40, 255, 255, 255) },
                BackColor = Color.Transparent,
                ForeColor = Color.FromArgb(224, 231, 255),
                Size = new Size(32, 28),
                Location = new Point(x, y),
                Cursor = Cursors.Hand
            };
        }

        /// <summary>
        /// Takes the root of the trimmed path; for example "D:\Apps\X" gives "D:\". A relative path
        /// has an empty root and falls back to C:\. Available bytes are divided by 2^30, so
        /// 53687091200 bytes shows as 50.0 GB. Any exception, such as an unready drive or invalid
        /// path characters, leaves only the size requirement in the label.
        /// </summary>
        private void UpdateSpaceText()
        {
            try
            {
                string root = Path.GetPathRoot(_pathBox.Text.Trim());
                DriveInfo di = new DriveInfo(string.IsNullOrEmpty(root) ? "C:\\" : root);
                double freeGb = di.AvailableFreeSpace / 1073741824.0;
                _spaceLbl.Text = string.Format("需约 280 MB · 磁盘可用 {0:0.0} GB", freeGb);
            }
            catch { _spaceLbl.Text = "需约 280 MB"; }
        }

        /// <summary>
        /// The dialog opens on the current path if it exists, otherwise on the local application
        /// data folder.
        /// </summary>
        private void OnBrowse(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "选择 查玉米 的安装目录";
                dlg.SelectedPath = Directory.Exists(_pathBox.Text)
                    ? _pathBox.Text
                    : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    string p = dlg.SelectedPath;
                    // The product folder is appended unless the chosen path already ends with it
                    // (case-insensitive). Picking "D:\Tools" gives "D:\Tools\" plus ProductFolder,
                    // while re-picking an existing product folder is not doubled.
                    if (!p.EndsWith(SetupCore.ProductFolder, StringComparison.OrdinalIgnoreCase))
                        p = Path.Combine(p, SetupCore.ProductFolder);
                    // Assigning Text raises TextChanged, which refreshes the free-space label.
                    _pathBox.Text = p;
                }
            }
        }

        /// <summary>
        /// Only an empty path is rejected here. Any other problem with the directory surfaces as an
        /// exception from SetupCore.Install, which the catch below reports.
        /// </summary>
        private void OnStartInstall(object sender, EventArgs e)
        {
            string dir = _pathBox.Text.Trim();
            if (string.IsNullOrEmpty(dir))
            {
                MessageBox.Show(this, "请先选择有效的安装路径。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Set before the thread starts so every close is refused for the whole install; it is
            // cleared only on the UI thread in the success or failure callback.
            _installing = true;
            _installedDir = dir;
            // The checkbox states are read here on the UI thread, so the worker thread never
            // touches the controls.
            bool mkDesk = _chkDesktop.Checked;
            bool autoRun = _chkLaunch.Checked;

            _readyPane.Visible = false;
            _progPane.Visible = true;

            // IsBackground lets the process end without waiting for this thread.
            new Thread(() =>
            {
                try
                {
                    // Each report is posted with BeginInvoke, so the worker does not wait for the
                    // UI. The IsDisposed check skips posting once the form is gone.
                    Action<int, string> prog = (pct, msg) =>
                    {
                        if (IsDisposed) return;
                        BeginInvoke((MethodInvoker)delegate
                        {
                            _bar.Value = pct;
                            _pctLbl.Text = pct + "%";
                            _stageLbl.Text = msg;
                        });
                    };
                    SetupCore.Install(dir, mkDesk, prog);
                    // Skips all UI work if the form was disposed while Install ran.
                    if (IsDisposed) return;
                    BeginInvoke((MethodInvoker)(() =>
                    {
                        // Cleared before Close so the close is not refused; when autoRun is set
                        // the form closes straight away and the done pane is never shown.
                        _installing = false;
                        if (autoRun)
                        {
                            SetupCore.LaunchApp(dir);
                            Close();
                            return;
                        }
                        _progPane.Visible = false;
                        // The second line names desktop and Start menu shortcuts when mkDesk was
                        // set, otherwise the Start menu only.
                        _donePathLbl.Text = string.Format("已安装至：{0}\n{1}快捷方式已就绪。", dir, mkDesk ? "桌面与开始菜单" : "开始菜单");
                        _donePane.Visible = true;
                    }));
                }
                catch (Exception ex)
                {
                    if (IsDisposed) return;
                    BeginInvoke((MethodInvoker)delegate
                    {
                        _installing = false;
                        _progPane.Visible = false;
                        _readyPane.Visible = true;
                        MessageBox.Show(this, "安装未完成：\n" + ex.Message, "安装失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Only a left press in the 148 px header band arms a drag. MouseDown fires only on the
        /// form's own surface, so presses on the header buttons or on the panes never reach here.
        /// </summary>
        private void OnDragStart(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Y < 148) _dragStart = e.Location;
            else _dragStart = Point.Empty;
        }

        /// <summary>
        /// The form moves by how far the cursor has drifted from the press point, which keeps the
        /// grabbed spot under the cursor. For example, pressed at (100,50) and now at (110,55), the
        /// form moves 10 right and 5 down. Because the form moves with the cursor, e.X and e.Y are
        /// measured against the new position on the next event.
        /// </summary>
        private void OnDragMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _dragStart != Point.Empty)
                Location = new Point(Location.X + e.X - _dragStart.X, Location.Y + e.Y - _dragStart.Y);
        }

        /// <summary>
        /// Draws a 44 px pale green circle at (36,40), centred on (58,62), with a rounded
        /// three-point check mark inside it. The done title at x=92 sits just to its right.
        /// </summary>
        private void OnPaintDoneBadge(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush b = new SolidBrush(Color.FromArgb(220, 252, 231)))
                e.Graphics.FillEllipse(b, 36, 40, 44, 44);
            using (Pen pen = new Pen(Color.FromArgb(22, 163, 74), 3.4f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                e.Graphics.DrawLines(pen, new[] { new Point(48, 62), new Point(56, 70), new Point(70, 53) });
            }
        }

        private void OnPaintFrame(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The header is 148 px tall, the same height as the drag band in OnDragStart and the
            // panes' top edge, drawn as a 20-degree gradient.
            Rectangle headerRect = new Rectangle(0, 0, ClientSize.Width, 148);
            using (LinearGradientBrush brush = new LinearGradientBrush(headerRect,
                Color.FromArgb(49, 46, 129), Color.FromArgb(124, 58, 237), 20f))
                g.FillRectangle(brush, headerRect);

            using (SolidBrush glow = new SolidBrush(Color.FromArgb(22, 255, 255, 255)))
            {
                // The two translucent circles run past the top and right edges and are clipped
                // there, leaving partial glows in the corner.
                g.FillEllipse(glow, 470, -40, 210, 210);
                g.FillEllipse(glow, 530, 60, 140, 140);
            }

            // The logo is drawn around the centre point (66,74): a glow of radius 28, rings of
            // radius 19 and 8, and a small green dot to the upper right.
            const int logoX = 66, logoY = 74;
            using (SolidBrush logoGlow = new SolidBrush(Color.FromArgb(45, 255, 255, 255)))
                g.FillEllipse(logoGlow, logoX - 28, logoY - 28, 56, 56);
            using (Pen ring = new Pen(Color.FromArgb(220, 255, 255, 255), 2.2f))
            {
                g.DrawEllipse(ring, logoX - 19, logoY - 19, 38, 38);
                g.DrawEllipse(ring, logoX - 8, logoY - 8, 16, 16);
            }
            using (SolidBrush dot = new SolidBrush(Color.FromArgb(74, 222, 128)))
                g.FillEllipse(dot, logoX + 8, logoY - 15, 8, 8);

            using (Font tFont = new Font("Microsoft YaHei UI", 20f, FontStyle.Bold))
            using (SolidBrush tBrush = new SolidBrush(Color.White))
                g.DrawString("查玉米", tFont, tBrush, 108, 42);

            // The translucent box spans x 218–278, and the version text starts 8 px inside it.
            using (SolidBrush verBg = new SolidBrush(Color.FromArgb(55, 255, 255, 255)))
                g.FillRectangle(verBg, 218, 52, 60, 22);
            using (Font verFont = new Font("Consolas", 9.5f, FontStyle.Bold))
            using (SolidBrush verBrush = new SolidBrush(Color.FromArgb(224, 231, 255)))
                g.DrawString("v0.5.3", verFont, verBrush, 226, 55);

            using (Font sFont = new Font("Microsoft YaHei UI", 9.5f))
            using (SolidBrush sBrush = new SolidBrush(Color.FromArgb(215, 224, 255)))
                g.DrawString("ICP 备案批量查询 · 工信部实时 + icplishi 双源交叉", sFont, sBrush, 110, 86);

            // The border is painted last so it lies over the header gradient; Width-1 and Height-1
            // keep the 1 px line inside the client area.
            using (Pen border = new Pen(Color.FromArgb(220, 225, 236), 1f))
                g.DrawRectangle(border, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }
}
