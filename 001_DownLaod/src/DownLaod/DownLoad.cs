/*
 * Builds a NAND package with pkgtool.exe from the project folder given on the command line, then
 * sends it to a device over a serial port, or opens the application folder for a USB-drive copy.
 * The serial transfer is a state machine kept in mComType and advanced by timer1, which ticks once
 * a second. Each Write state sends one command and moves to its Read state. Each Read state polls
 * for an "OK\r\n" reply through ReadAck and counts ticks in count until its limit. The steps run
 * upload header, package bytes, "upgrade", then "reboot", and TimeOutManage returns every failure
 * to idle.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DownLaod
{
    public partial class DownLoad : Form
    {
        /// <summary>
        /// Steps advance Write_Upload, Read_Upload, Write_Data, Read_Data, Write_Upgrade,
        /// Read_Upgrade, Write_Reboot, then None.
        /// </summary>
        private enum ComType
        {
            None = 0,
            Read_Upload = 1,
            Read_Data = 2,
            Read_Upgrade = 3,
            Write_Upload = 4,
            Write_Data = 5,
            Write_Upgrade = 6,
            Write_Reboot = 7
        }
        /// <summary>
        /// Size of the reply buffer that ReadAck fills.
        /// </summary>
        private const int maxBufSize = 2048;
        private Byte[] buffer = new Byte[maxBufSize];
        /// <summary>
        /// Shared by ReadAck, where it counts bytes read, and by the Write_Data step, where it
        /// counts bytes sent.
        /// </summary>
        private int bufferPosition;
        /// <summary>
        /// Number of timer ticks spent in the current Read state; it is reset to 0 whenever a new
        /// state begins.
        /// </summary>
        private int count;
        /// <summary>
        /// Both download buttons check this path. btnSelect_Click replaces it, and a successful
        /// btnCreatePkg_Click restores this default.
        /// </summary>
        private string PKGFileName = Application.StartupPath + "\\VALMEZA_LCD01.pkg";
        /// <summary>
        /// Null when the program starts with no arguments; createPkg then refuses to build.
        /// </summary>
        private string ProjectPath;
        /// <summary>
        /// Whole package read in the Write_Upload step and sent in the Write_Data step.
        /// </summary>
        private byte[] data;
        private ComType mComType;
        /// <summary>
        /// Held for the life of the form, so later copies find it.
        /// </summary>
        private System.Threading.Mutex singleInstanceMutex;

        /// <summary>
        /// Only the first argument is used; any others are ignored.
        /// </summary>
        public DownLoad(string[] args)
        {
            if (args.Length !=0)
                ProjectPath = args[0];
            DoubleBuffered = true;   //开启双缓冲  
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
        }
        void comPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Runs the same ReadAck calls as the Read states in timer1_Tick, with the same next
            // state and tick limit; other states are ignored.
            switch (mComType)
            {
                case ComType.Read_Upload:
                    ReadAck(ComType.Write_Data, 10, "Error Upgrade Time Out");
                    break;
                case ComType.Read_Data:
                    ReadAck(ComType.Write_Upgrade, 10, "Error Upgrade Time Out");
                    break;
                case ComType.Read_Upgrade:
                    ReadAck(ComType.Write_Reboot, 300, "Error Update Time Out");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 读取ACK，读取成功进入下个状态
        /// </summary>
        /// <param name="type"></param>
        /// <param name="timeCount"></param>
        /// <param name="errorMessage"></param>
        void ReadAck(ComType type, int timeCount, string errorMessage)
        {
            // ReadAck reports its own errors: every throw below lands in the local catch, which
            // resets the form and shows the text, so callers never see an exception.
            try
            {
                bufferPosition = 0;
                // A reply shorter than four bytes stays in the port's buffer and is read on a
                // later tick, once the rest arrives.
                if (comPort.BytesToRead >= 4)
                    bufferPosition += comPort.Read(buffer, bufferPosition, comPort.BytesToRead);
                if (bufferPosition >= 4)
                {
                    // Decodes the whole 2048-byte buffer, but only the first four characters take
                    // part in the comparison.
                    String result = System.Text.Encoding.Default.GetString(buffer);
                    if (String.Compare(result, 0, "OK\r\n", 0, 4) == 0)
                    {
                        count = 0;
                        mComType = type;
                    }
                    else
                    {
                        TimeOutManage();
                        // Any other reply of four or more bytes counts as a device error, and its
                        // text becomes the message shown.
                        throw (new Exception(result));
                    }
                }
                // The limit only applies when no full reply came in this call. For example,
                // timeCount 10, count 10 and two bytes waiting gives errorMessage.
                if ((count >= timeCount) && (bufferPosition<4))
                {
                    TimeOutManage();
                    throw (new Exception(errorMessage));
                }
            }
            catch (Exception ex)
            {
                TimeOutManage();
                MessageBox.Show(ex.Message);
            }
        }
        private void DownLoad_Load(object sender, EventArgs e)
        {
            bool bRunFlag;
            // Uses the named-mutex check: the first instance gets bRunFlag true and keeps the
            // Mutex object in the field for the form's lifetime; a later instance gets false and
            // closes at once.
            singleInstanceMutex = new System.Threading.Mutex(true, "仅一次", out bRunFlag);
            if (bRunFlag)
                singleInstanceMutex.ReleaseMutex();
            else
            {
                Close();
                return;
            }
            // This runs before the startup build so that createPkg builds a project-only package.
            // cbFormat is still unchecked at this point.
            rbProject.Checked = true;
            getComPort();
            // On failure the text box stays empty, but PKGFileName still holds the default path.
            if (createPkg(Application.StartupPath))
                tbPkgFile.Text = PKGFileName;
        }
        /// <summary>
        /// 获取串口名
        /// </summary>
        void getComPort()
        {
            // The list is rebuilt on each call, so ports that were unplugged disappear.
            cbComport.Items.Clear();
            foreach (String COMPORT in System.IO.Ports.SerialPort.GetPortNames())
            {
                cbComport.Items.Add(COMPORT);  //把所有串口读取到
            }
            // Selects the last name returned. With no ports nothing is selected, so openCom gets
            // an empty cbComport.Text.
            if (cbComport.Items.Count > 0)
                cbComport.SelectedIndex = cbComport.Items.Count - 1;
        }
        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourceDirPath"></param>
        /// <param name="saveDirPath"></param>
        /// <returns></returns>
        public bool CopyDir(string sourceDirPath, string saveDirPath)
        {
            // Copies recursively. It returns false when the source is missing, when any subfolder
            // copy fails, or when any exception occurs, and files already copied stay in place.
            try
            {
                if (!Directory.Exists(sourceDirPath))
                {
                    return false;
                }
                if (!Directory.Exists(saveDirPath))
                {
                    Directory.CreateDirectory(saveDirPath);
                }
                string[] files = Directory.GetFiles(sourceDirPath);
                foreach (string file in files)
                {
                    string pFilePath = saveDirPath + "/" + Path.GetFileName(file);
                    // Files already in the target are kept, so the overwrite flag never replaces
                    // one.
                    if (!File.Exists(pFilePath))
                    {
                        File.Copy(file, pFilePath, true);
                    }
                }
                string[] dirs = Directory.GetDirectories(sourceDirPath);

                foreach (string dir in dirs)
                {
                    if (!CopyDir(dir, saveDirPath + "/" + Path.GetFileName(dir)))
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 复制其它文件和文件夹，imageFile和font目录不复制
        /// </summary>
        /// <param name="sourceDirPath"></param>
        /// <param name="saveDirPath"></param>
        /// <returns></returns>
        public bool CopyOtherFile(string sourceDirPath, string saveDirPath)
        {
            // Same as CopyDir at the top level, but it skips the file project.itu and the
            // subfolders named exactly ImageFile and font. Deeper levels go through CopyDir, which
            // skips nothing.
            try
            {
                if (!Directory.Exists(sourceDirPath))
                {
                    return false;
                }
                if (!Directory.Exists(saveDirPath))
                {
                    Directory.CreateDirectory(saveDirPath);
                }
                string[] files = Directory.GetFiles(sourceDirPath);
                foreach (string file in files)
                {
                    string pFilePath = saveDirPath + "/" + Path.GetFileName(file);
                    if (!File.Exists(pFilePath) && (Path.GetFileName(file) != "project.itu"))
                    {
                        File.Copy(file, pFilePath, true);
                    }
                }
                string[] dirs = Directory.GetDirectories(sourceDirPath);

                foreach (string dir in dirs)
                {
                    // The comparison is case-sensitive, so a folder named imagefile is still
                    // copied.
                    if (Path.GetFileName(dir) != "ImageFile" && Path.GetFileName(dir) != "font")
                    {
                        if (!CopyDir(dir, saveDirPath + "/" + Path.GetFileName(dir)))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Boolean DeleteDir(string file)
        {
            try
            {
                //去除文件夹和子文件的只读属性
                //去除文件夹的只读属性
                DirectoryInfo fileInfo = new DirectoryInfo(file);
                // The attributes are reset before deleting, because Delete fails on read-only
                // entries.
                fileInfo.Attributes = FileAttributes.Normal | FileAttributes.Directory;

                //去除文件的只读属性
                File.SetAttributes(file, FileAttributes.Normal);

                //判断文件夹是否还存在
                if (Directory.Exists(file))
                {
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        // Every entry that is not a file is treated as a subfolder. The nested
                        // result is ignored, so a failure shows only when Directory.Delete on a
                        // non-empty parent throws, and then this returns false.
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件
                            File.SetAttributes(f, FileAttributes.Normal);
                            File.Delete(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹
                            DeleteDir(f);
                        }
                    }
                    //删除空文件夹
                    Directory.Delete(file);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 生成pkg文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool createPkg(String path)
        {
            // Runs pkgtool.exe from path. It returns true only when the tool exists and exits with
            // code 0; whether the output file exists is not checked.
            String PkgToolPath = path + "/pkgtool.exe";
            String arguments = "-p -o VALMEZA_LCD01.pkg";
            // Covers a null ProjectPath too, since Directory.Exists(null) is false.
            if ((ProjectPath==string.Empty) || (!Directory.Exists(ProjectPath)))
            {
                MessageBox.Show("工程文件不存在，生成pkg失败！", "提示", MessageBoxButtons.OK,MessageBoxIcon.Warning);
                return false;
            }            
            String quotedProjectPath = ProjectPath.EndsWith("\\") ? "\"" + ProjectPath + "\\\"" : "\"" + ProjectPath + "\"";
            if (cbFormat.Checked)
                arguments += " --format-partition";
            if (rbProject.Checked)      //只生成工程文件
            {
                arguments += " --nand-partiton0-size 0x6000000 --nand-partiton0-dir " + quotedProjectPath;
                arguments += " --nand-partiton1-size 0x100000 --nand-partiton2-size 0x100000 --nand-partiton3-size 0x100000";
            }
            else if (rbKernel.Checked)      //只生成内核文件
            {
                arguments += " --nand-unformatted-data0 bootloader.sys";
                arguments += " --nand-unformatted-data1-pos 0x300000 --nand-unformatted-data1 kproc.sys";
            }
            else             //生成内核文件和工程文件
            {
                arguments += " --nand-unformatted-data0 bootloader.sys";
                arguments += " --nand-unformatted-data1-pos 0x300000 --nand-unformatted-data1 kproc.sys --nand-partiton0-size 0x6000000 --nand-partiton0-dir " + quotedProjectPath;
                arguments += " --nand-partiton1-size 0x100000 --nand-partiton2-size 0x100000 --nand-partiton3-size 0x100000";
            }
            if (File.Exists(PkgToolPath))
            {
                upgradeButton.Enabled = false;
                // pkgtool runs in path, so bootloader.sys, kproc.sys and the -o output resolve
                // against the folder where PKGFileName points by default.
                System.Diagnostics.Process process = new System.Diagnostics.Process 
                { 
                    StartInfo = 
                    { 
                        FileName = PkgToolPath,
                        Arguments=arguments,
                        WorkingDirectory = path
                    } 
                }; 
                process.Start();
                // Blocks the UI thread until the tool exits.
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Dispose();
                // A failed build removes the older generated package, so neither download path can
                // pick it up; both check File.Exists(PKGFileName). A package picked with 选择 stays.
                if (exitCode !=0)
                {
                    MessageBox.Show("生成pkg失败，文件名和路径名不能含有中文字符", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    upgradeButton.Enabled = true;
                    if (File.Exists(path + "\\VALMEZA_LCD01.pkg"))       //删除旧的pkg文件
                        File.Delete(path + "\\VALMEZA_LCD01.pkg");
                    return false;
                }
                upgradeButton.Enabled = true;
            }
            else
            {
                MessageBox.Show("PkgTool.exe不存在");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts the serial sequence. The first tick, one second later, sends the upload header.
        /// </summary>
        private void upgradeButton_Click(object sender, EventArgs e)
        {
            count = 0;
            if (File.Exists(PKGFileName))
            {
                UpLabel.Text = "Upload";
                upgradeProgressBar.Value = 0;
                upgradeButton.Enabled = false;
                mComType = ComType.Write_Upload;
                // If openCom fails, the timer still starts. The first write on the closed port
                // throws, and the tick's catch resets the form.
                openCom();
                timer1.Start();
            }
            else
                MessageBox.Show("pkg文件不存在", "VALMEZA", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// 打开串口
        /// </summary>
        void openCom()
        {
            try
            {
                // The port is closed first so the new name and settings take effect.
                if (comPort.IsOpen)
                    comPort.Close();
                comPort.PortName = cbComport.Text;  //set the port name same with usb host
                // 115200 baud, 8 data bits, no parity, one stop bit, no handshake.
                comPort.BaudRate = 115200;  //115200;<-->0x01 C2 00
                comPort.DataBits = 8;
                comPort.StopBits = System.IO.Ports.StopBits.One;
                comPort.Handshake = System.IO.Ports.Handshake.None;
                comPort.Parity = System.IO.Ports.Parity.None;
                comPort.DtrEnable = true;    //这两句，必须加上才有数据收发
                // This size also serves as the chunk size in the Write_Data step.
                comPort.WriteBufferSize = 2 * 1024 * 1024;  //串口写缓冲2M
                comPort.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        private void btnUDownload_Click(object sender, EventArgs e)
        {
            // Only checks that the package exists, then opens the application folder rather than
            // the package's own folder and exits.
            if (File.Exists(PKGFileName))
            {
                System.Diagnostics.Process.Start(Application.StartupPath);
                Application.Exit();
            }
        }
        private void btnComRefresh_Click(object sender, EventArgs e)
        {
            getComPort();
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick performs one step of the sequence.
            try
            {
                String str;
                byte[] SendHandData;
                switch (mComType)
                {
                    case ComType.Write_Upload:
                        data = File.ReadAllBytes(PKGFileName);
                        // ASCII header with no terminator. A 5,242,880-byte package sends "upload
                        // 5242880".
                        str = "upload " + data.Length.ToString();
                        SendHandData = System.Text.Encoding.ASCII.GetBytes(str);
                        comPort.Write(SendHandData, 0, SendHandData.Length);    //发送数据,该方法阻塞
                        mComType = ComType.Read_Upload;             //写完切换状态
                        count = 0;
                        // Checked at once in the same tick. If nothing has arrived yet, the
                        // Read_Upload ticks keep polling.
                        ReadAck(ComType.Write_Data, 10, "Error Upgrade Time Out");
                        break;
                    case ComType.Read_Upload:
                        count++;
                        // Ticks 1 to 9 show progress 1 to 9 and poll, and tick 10 fails. That
                        // gives about ten seconds for the device to reply.
                        if (count < 10)
                        {
                            upgradeProgressBar.Value = count;
                            ReadAck(ComType.Write_Data, 10, "Error Upgrade Time Out");
                        }
                        else
                        {
                            TimeOutManage();
                            throw (new Exception("Error Upload Time Out!"));
                        }
                        break;
                    case ComType.Write_Data:
                        bufferPosition = 0;
                        // Runs entirely on the UI thread, so no other tick runs until every chunk
                        // is written.
                        while (bufferPosition < data.Length)
                        {
                            int wrLength;
                            // Each chunk is the smaller of the bytes left and the 2 MB write
                            // buffer. A 5 MB package goes as 2 MB, 2 MB and 1 MB.
                            wrLength = (data.Length - bufferPosition) < comPort.WriteBufferSize ? (data.Length - bufferPosition) : comPort.WriteBufferSize;
                            comPort.Write(data, bufferPosition, wrLength);    //如若写不完，该方法阻塞
                            bufferPosition += wrLength;
                            // The bar moves from 10 to 80. For 5,242,880 bytes the steps read 38,
                            // 66 and 80. The long multiply keeps 70 × bufferPosition from
                            // overflowing int on packages above about 30 MB.
                            upgradeProgressBar.Value = 10 + (int)(70L * bufferPosition / data.Length);
                        }
                        mComType = ComType.Read_Data;
                        ReadAck(ComType.Write_Upgrade, 10, "Error Upgrade Time Out");
                        count = 0;
                        break;
                    case ComType.Read_Data:
                        count++;
                        if (count < 10)
                        {
                            // Ticks 1 to 9 show progress 81 to 89.
                            upgradeProgressBar.Value = count+80;
                            ReadAck(ComType.Write_Upgrade, 10, "Error Upgrade Time Out");
                        }
                        else
                        {
                            TimeOutManage();
                            throw (new Exception("Error Upload Time Out!"));
                        }
                        break;
                    case ComType.Write_Upgrade:
                        UpLabel.Text = "Upgrade";
                        str = "upgrade";
                        SendHandData = System.Text.Encoding.ASCII.GetBytes(str);
                        comPort.Write(SendHandData, 0, SendHandData.Length);
                        mComType = ComType.Read_Upgrade;
                        count = 0;
                        // Up to 300 ticks are allowed here because the device needs time to write
                        // the package.
                        ReadAck(ComType.Write_Reboot, 300, "Error Update Time Out");
                        break;
                    case ComType.Read_Upgrade:
                        count++;
                        if (count < 300)         //等待升级,测试升级需要30s
                        {
                            // Waits up to 299 ticks, about five minutes. count/60 + 95 shows 95 to
                            // 99; tick 120 gives 97. Set before ReadAck, so a failed reply leaves
                            // the bar at 0.
                            upgradeProgressBar.Value = count/60+95;
                            ReadAck(ComType.Write_Reboot, 300, "Error Update Time Out");
                        }
                        else
                        {
                            TimeOutManage();
                            throw (new Exception("Error Upgrade Time out"));
                        }
                        break;
                    // Sends "reboot" without waiting for a reply, then returns to idle the same
                    // way TimeOutManage does, but without an error.
                    case ComType.Write_Reboot:
                        UpLabel.Text = "Reboot";
                        str = "reboot";
                        SendHandData = System.Text.Encoding.ASCII.GetBytes(str);
                        comPort.Write(SendHandData, 0, SendHandData.Length);
                        count = 0;
                        upgradeProgressBar.Value = 0;
                        upgradeButton.Enabled = true;
                        timer1.Stop();
                        comPort.Close();
                        mComType = ComType.None;
                        break;
                    default:
                        // A tick in None or any unlisted state stops the timer.
                        TimeOutManage();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Read and write failures also land here, including a missing package or a closed
                // port.
                TimeOutManage();
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Puts the form back to idle. It may run more than once in one failure, and each call
        /// leaves the same state.
        /// </summary>
        void TimeOutManage()
        {
            timer1.Stop();
            upgradeProgressBar.Value = 0;
            upgradeButton.Enabled = true;
            mComType = ComType.None;
            comPort.Close();
        }
        /// <summary>
        /// 选择pkg文件按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            ofd.InitialDirectory = Application.StartupPath;
            ofd.Filter = "pkg文件|*.pkg";
            // Cancel leaves PKGFileName unchanged.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The chosen file replaces the default for both download paths until btnCreatePkg
                // next builds a package.
                PKGFileName = ofd.FileName;
                tbPkgFile.Text = PKGFileName;
            }
        }
        /// <summary>
        /// 创建pkg文件按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreatePkg_Click(object sender, EventArgs e)
        {
            // Builds with the current radio button and cbFormat choices. On failure PKGFileName
            // keeps its previous value.
            if (createPkg(Application.StartupPath))
            {
                PKGFileName = Application.StartupPath + "\\VALMEZA_LCD01.pkg";
                tbPkgFile.Text = PKGFileName;
            }
        }
        /// <summary>
        /// 退出时关闭串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownLoad_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the port if the form is closed in the middle of a transfer.
            if (comPort.IsOpen)
                comPort.Close();
        }
    }
}
