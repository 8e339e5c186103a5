using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace ChayumiInstaller
{
    internal static class SetupCore
    {
        // The folder name that OnBrowse appends, and the name the shortcuts are shown under.
        internal const string ProductFolder = "查玉米";
        // The installed program's exe, as packed into the payload by the build.
        internal const string AppExeName = "Chayumi.exe";
        // Logical name given to the zip by the PackPayload target in the project file.
        private const string PayloadResource = "payload.zip";

        public static string DefaultInstallDir()
        {
            // A per-user folder, so the install needs no administrator rights.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", ProductFolder);
        }

        /// <summary>
        /// Runs on the form's worker thread; any failure is thrown to the caller, which shows it.
        /// </summary>
        public static void Install(string dir, bool createDesktopShortcut, Action<int, string> progress)
        {
            progress(2, "正在创建安装目录…");
            Directory.CreateDirectory(dir);

            using (Stream payload = typeof(SetupCore).Assembly.GetManifestResourceStream(PayloadResource))
            {
                if (payload == null) throw new InvalidOperationException("安装包中缺少程序文件。");
                using (ZipArchive zip = new ZipArchive(payload, ZipArchiveMode.Read))
                {
                    int done = 0;
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(dir, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Entries ending in a slash are folders and carry no data.
                        if (entry.Name.Length > 0)
                        {
                            using (Stream src = entry.Open())
                            using (FileStream dst = new FileStream(target, FileMode.Create, FileAccess.Write))
                                src.CopyTo(dst);
                        }
                        done++;
                        // Unpacking takes the range 5..90; shortcuts take the rest.
                        progress(5 + done * 85 / zip.Entries.Count, "正在写入程序文件：" + entry.FullName);
                    }
                }
            }

            progress(92, "正在创建快捷方式…");
            string exe = Path.Combine(dir, AppExeName);
            // .url files need no COM, so the same code runs under Mono; a system without a Start
            // menu folder returns an empty path and gets no Start menu shortcut.
            WriteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Programs), exe, dir);
            if (createDesktopShortcut)
                WriteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), exe, dir);

            progress(100, "安装完成");
        }

        private static void WriteShortcut(string folder, string exe, string workDir)
        {
            if (string.IsNullOrEmpty(folder)) return;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ProductFolder + ".url"),
                "[InternetShortcut]\r\nURL=" + new Uri(exe).AbsoluteUri + "\r\nWorkingDirectory=" + workDir
                + "\r\nIconFile=" + exe + "\r\nIconIndex=0\r\n");
        }

        public static void LaunchApp(string dir)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(dir, AppExeName)) { WorkingDirectory = dir, UseShellExecute = false });
        }
    }
}
