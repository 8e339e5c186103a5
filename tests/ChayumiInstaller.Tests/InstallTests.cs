/*
 * Exercises installation both through the setup form and by calling SetupCore.Install directly.
 * Each test gets a fresh temp folder, and the desktop shortcut is deleted before and after each
 * test so its presence reflects only that test. The form test sets the form's controls, found by
 * their text, clicks install, and pumps messages until the done label appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ChayumiInstaller.Tests
{
    // One class, so the tests that touch the user's desktop shortcut never run side by side.
    public sealed class InstallTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance, and xUnit makes one instance per test, so tests
        /// never share install folders.
        /// </summary>
        private readonly string _tempRoot = Path.Combine(Path.GetTempPath(), "chayumi-test-" + Guid.NewGuid().ToString("N"));
        private readonly string _desktopShortcut = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), SetupCore.ProductFolder + ".url");

        public InstallTests()
        {
            Directory.CreateDirectory(_tempRoot);
            File.Delete(_desktopShortcut);
        }

        public void Dispose()
        {
            Directory.Delete(_tempRoot, true);
            File.Delete(_desktopShortcut);
        }

        /// <summary>
        /// Depth-first search of the control tree for the first control of type T whose Text
        /// matches exactly; returns null when none matches.
        /// </summary>
        private static T Find<T>(Control root, string text) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && c.Text == text) return (T)c;
                T inner = Find<T>(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstallFromFormUnpacksProgramAndShowsDonePane(bool desktop)
        {
            string dir = Path.Combine(_tempRoot, "装这里");
            using (SetupForm form = new SetupForm())
            {
                form.Show();
                // The folder box is found by its initial text, so this relies on the form starting
                // with the default install folder.
                Find<TextBox>(form, SetupCore.DefaultInstallDir()).Text = dir;
                Find<CheckBox>(form, "创建桌面快捷方式").Checked = desktop;
                Find<CheckBox>(form, "安装完成后立即启动 查玉米").Checked = false;
                Find<Button>(form, "立即安装").PerformClick();
                // A close that does not come from the header button, as Alt+F4 sends, is refused
                // while files are written.
                form.Close();
                Assert.False(form.IsDisposed, "the form closed during the install");

                Label doneLabel = Find<Label>(form, "安装完成！");
                Stopwatch sw = Stopwatch.StartNew();
                // The install runs on a worker thread; DoEvents pumps UI messages so its callbacks
                // reach the form, for at most 30 seconds.
                while (!doneLabel.Visible && sw.Elapsed < TimeSpan.FromSeconds(30))
                    Application.DoEvents();

                Assert.True(doneLabel.Visible, "the done pane was not shown");
                Control doneText = doneLabel.Parent.Controls.Cast<Control>().Single(c => c.Text.Contains("已安装至：" + dir));
                Assert.Equal(desktop, doneText.Text.Contains("桌面"));
            }
            string exe = Path.Combine(dir, SetupCore.AppExeName);
            Assert.True(File.Exists(exe));
            Assert.Equal(desktop, File.Exists(_desktopShortcut));
            if (desktop)
                Assert.Contains("URL=" + new Uri(exe).AbsoluteUri, File.ReadAllText(_desktopShortcut));
        }

        [Fact]
        public void InstallThrowsWhenTheFolderCannotBeCreated()
        {
            string file = Path.Combine(_tempRoot, "a-file");
            File.WriteAllText(file, "");
            // A file at the target path makes Directory.CreateDirectory, the first step of
            // Install, throw an IOException.
            Assert.ThrowsAny<IOException>(() => SetupCore.Install(file, true, (pct, msg) => { }));
        }

        [Fact]
        public void InstallWithoutDesktopShortcutLeavesNone()
        {
            string dir = Path.Combine(_tempRoot, "no-desktop");
            int last = 0;
            // Only the last reported percentage is kept, and it must reach 100.
            SetupCore.Install(dir, false, (pct, msg) => last = pct);
            Assert.Equal(100, last);
            Assert.True(File.Exists(Path.Combine(dir, SetupCore.AppExeName)));
            Assert.False(File.Exists(_desktopShortcut));
        }
    }
}
