/*
 * Drives the DownLaod.DownLoad form under xUnit by calling its private handlers, such as
 * DownLoad_Load, btnCreatePkg_Click and timer1_Tick, through UiHelper.Call. It reads the form's
 * controls with UiHelper.Field and answers its dialogs with UiHelper.AnswerDialogs, whose returned
 * texts the tests check. Each test gets a fresh project folder with a root file and a file in a
 * subfolder, plus boot and kernel images beside the test host, and Dispose removes them. The
 * package tests read the built file as text. The download tests run the form against a Panel on a
 * serial port and tick the sequence until it is idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using DownLoadForm = DownLaod.DownLoad;
using Xunit;

namespace Suite.Tests
{
    public class DownLoadTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance, so tests never see each other's project files.
        /// </summary>
        readonly string project = Path.Combine(Path.GetTempPath(), "dl-project-" + Guid.NewGuid().ToString("N"));
        readonly string pkg = Path.Combine(Application.StartupPath, "VALMEZA_LCD01.pkg");

        // DownLoad starts pkgtool.exe from Application.StartupPath, which in a test run is the test
        // host's folder: the tool is put there for the test, and its inputs and output are written
        // there and removed after it.
        readonly IDisposable pkgTool = UiHelper.BesideHost("pkgtool.exe");
        /// <summary>
        /// Files the form and the tool leave beside the host; Dispose deletes each one, and
        /// File.Delete raises no error for one already gone, such as the kproc.sys a test removes.
        /// </summary>
        static readonly string[] written = { "bootloader.sys", "kproc.sys", "VALMEZA_LCD01.pkg" };

        public DownLoadTests()
        {
            // pkgtool writes its -o file into the current folder; DownLoad is started from its own.
            Environment.CurrentDirectory = Application.StartupPath;
            Directory.CreateDirectory(Path.Combine(project, "sub"));
            File.WriteAllText(Path.Combine(project, "main.txt"), "project-main");
            File.WriteAllText(Path.Combine(project, "sub", "page.txt"), "project-page");
            File.WriteAllText("bootloader.sys", "boot-image");
            File.WriteAllText("kproc.sys", "kernel-image");
            // A package left by an earlier test would pass the existence checks, so it is removed
            // first.
            if (File.Exists(pkg)) File.Delete(pkg);
            UiHelper.ForgetEarlierCopies();
        }

        public void Dispose()
        {
            Directory.Delete(project, true);
            foreach (string f in written) File.Delete(Path.Combine(Application.StartupPath, f));
            pkgTool.Dispose();
        }

        static string Text(string path) => Encoding.UTF8.GetString(File.ReadAllBytes(path));

        /// <summary>
        /// Loading with a project folder builds the package at once, which is why the tests find
        /// the file right after Start.
        /// </summary>
        DownLoadForm Start(params string[] args)
        {
            var form = new DownLoadForm(args);
            UiHelper.Call(form, "DownLoad_Load", form, EventArgs.Empty);
            return form;
        }

        [Fact]
        public void StartBuildsThePackageOfTheProjectFolder()
        {
            var form = Start(project);
            Assert.EndsWith("VALMEZA_LCD01.pkg", UiHelper.Field<TextBox>(form, "tbPkgFile").Text);
            string content = Text(pkg);
            Assert.StartsWith("STUBPKG1", content);
            Assert.Contains("p0:main.txt", content);
            Assert.Contains("project-main", content);
            Assert.Contains("p0:sub/page.txt", content);
            Assert.DoesNotContain("boot-image", content);
            // Byte 8, right after the eight-character STUBPKG1 header, is 0 here and 1 when
            // cbFormat is ticked in the next test.
            Assert.Equal(0, File.ReadAllBytes(pkg)[8]);
        }

        [Fact]
        public void EachContentChoiceAndTheFormatOptionReachThePackage()
        {
            // The kernel files and the package stay beside the program whatever the current folder.
            Environment.CurrentDirectory = Path.GetTempPath();
            var form = Start(project);
            UiHelper.Field<CheckBox>(form, "cbFormat").Checked = true;
            UiHelper.Field<RadioButton>(form, "rbKernel").Checked = true;
            // With only the kernel chosen, the data0 kernel entries are packed and no project file
            // is; the build shows no dialog.
            Assert.Empty(UiHelper.AnswerDialogs(() => UiHelper.Call(form, "btnCreatePkg_Click", form, EventArgs.Empty)));
            string content = Text(pkg);
            Assert.Contains("data0:bootloader.sys", content);
            Assert.Contains("kernel-image", content);
            Assert.DoesNotContain("project-main", content);
            Assert.Equal(1, File.ReadAllBytes(pkg)[8]);

            // The same form builds again, so the options are read at each click: both kinds of
            // content go in and the flag returns to 0.
            UiHelper.Field<CheckBox>(form, "cbFormat").Checked = false;
            UiHelper.Field<RadioButton>(form, "rbProjectAndKernel").Checked = true;
            UiHelper.Call(form, "btnCreatePkg_Click", form, EventArgs.Empty);
            content = Text(pkg);
            Assert.Contains("boot-image", content);
            Assert.Contains("kernel-image", content);
            Assert.Contains("project-page", content);
            Assert.Equal(0, File.ReadAllBytes(pkg)[8]);
        }

        [Fact]
        public void AFailingBuildRemovesTheOldPackage()
        {
            var form = Start(project);
            Assert.True(File.Exists(pkg));
            // Without kproc.sys the kernel build fails; its error is the single dialog, and the
            // earlier package is gone.
            File.Delete("kproc.sys");
            UiHelper.Field<RadioButton>(form, "rbKernel").Checked = true;
            var shown = UiHelper.AnswerDialogs(() => UiHelper.Call(form, "btnCreatePkg_Click", form, EventArgs.Empty));
            Assert.Single(shown);
            Assert.False(File.Exists(pkg));

            // A package picked with 选择 is the user's own: a failing build leaves it.
            string own = Path.Combine(project, "own.pkg");
            File.WriteAllText(own, "own");
            var ofd = UiHelper.Field<OpenFileDialog>(form, "ofd");
            UiHelper.AnswerDialogs(() => UiHelper.Call(form, "btnSelect_Click", form, EventArgs.Empty), d =>
            {
                // Mono's file dialog: type the path and press Open.
                UiHelper.Field<ComboBox>(ofd, "fileNameComboBox").Text = own;
                UiHelper.Field<Button>(ofd, "openSaveButton").PerformClick();
            });
            Assert.Equal(own, UiHelper.Field<TextBox>(form, "tbPkgFile").Text);
            // kproc.sys is still missing and the kernel choice still set, so this build fails as
            // well.
            UiHelper.AnswerDialogs(() => UiHelper.Call(form, "btnCreatePkg_Click", form, EventArgs.Empty));
            Assert.True(File.Exists(own));
        }

        [Fact]
        public void AMissingProjectFolderGivesAWarningAndNoPackage()
        {
            DownLoadForm form = null;
            var shown = UiHelper.AnswerDialogs(() => form = Start(project + "-missing"));
            Assert.Contains("工程文件不存在", Assert.Single(shown));
            Assert.Equal("", UiHelper.Field<TextBox>(form, "tbPkgFile").Text);
            Assert.False(File.Exists(pkg));
        }
    
        /// <summary>Starts a download to the panel on port, as 刷新, picking the port and 下载 do.</summary>
        DownLoadForm StartDownload(string port)
        {
            var form = Start(project);
            UiHelper.Call(form, "btnComRefresh_Click", form, EventArgs.Empty);
            var ports = UiHelper.Field<ComboBox>(form, "cbComport");
            Assert.Contains(port, ports.Items.Cast<string>());
            ports.SelectedItem = port;
            UiHelper.Call(form, "upgradeButton_Click", form, EventArgs.Empty);
            return form;
        }

        /// <summary>Ticks timer1 until the sequence is back to idle, answering any message box.</summary>
        static List<string> TickUntilIdle(DownLoadForm form, int maxTicks = 20)
        {
            var shown = new List<string>();
            // Each tick is called directly and followed by 150 ms for the panel to answer, so 20
            // ticks allow about 3 seconds before the loop stops with mComType still set.
            for (int i = 0; i < maxTicks && UiHelper.Field<object>(form, "mComType").ToString() != "None"; i++)
            {
                shown.AddRange(UiHelper.AnswerDialogs(() => UiHelper.Call(form, "timer1_Tick", form, EventArgs.Empty)));
                Thread.Sleep(150);
            }
            return shown;
        }

        /// <summary>
        /// Idle means no sequence running, the port closed, the timer stopped, the download button
        /// enabled again and the progress back at zero.
        /// </summary>
        static void AssertIdle(DownLoadForm form)
        {
            Assert.Equal("None", UiHelper.Field<object>(form, "mComType").ToString());
            Assert.False(UiHelper.Field<SerialPort>(form, "comPort").IsOpen);
            Assert.False(UiHelper.Field<Timer>(form, "timer1").Enabled);
            Assert.True(UiHelper.Field<Button>(form, "upgradeButton").Enabled);
            Assert.Equal(0, UiHelper.Field<ProgressBar>(form, "upgradeProgressBar").Value);
        }

        [Fact]
        public void DownloadSendsThePackageToThePanel()
        {
            using (var panel = new Panel(71))
            {
                var form = StartDownload(panel.Port);
                Assert.True(UiHelper.Field<SerialPort>(form, "comPort").IsOpen);
                Assert.Empty(TickUntilIdle(form));
                Assert.Equal("Reboot", UiHelper.Field<Label>(form, "UpLabel").Text);
                AssertIdle(form);
                // The bytes the panel stored must equal the package file exactly.
                Assert.Equal(File.ReadAllBytes(pkg), File.ReadAllBytes(panel.Received));
            }
        }

        [Fact]
        public void AnErrorReplyEndsInIdle()
        {
            using (var panel = new Panel(72, "--capacity 16"))
            {
                var form = StartDownload(panel.Port);
                // With --capacity 16 the panel refuses the package; its error text is the only
                // message box, and nothing is stored.
                Assert.StartsWith("ERROR package too large", Assert.Single(TickUntilIdle(form)));
                AssertIdle(form);
                Assert.False(File.Exists(panel.Received));
            }
        }

        [Fact]
        public void NoReplyTimesOutToIdle()
        {
            using (var panel = new Panel(73, "--silent"))
            {
                var form = StartDownload(panel.Port);
                // A panel started with --silent never answers, so the form's time-out message is
                // the only one shown.
                Assert.Equal("Error Upload Time Out!", Assert.Single(TickUntilIdle(form)));
                AssertIdle(form);
            }
        }
    }
}
