namespace DownLaod
{
    partial class DownLoad
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownLoad));
            this.upgradeButton = new System.Windows.Forms.Button();
            this.btnUDownload = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbProjectAndKernel = new System.Windows.Forms.RadioButton();
            this.rbKernel = new System.Windows.Forms.RadioButton();
            this.rbProject = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.UpLabel = new System.Windows.Forms.Label();
            this.btnComRefresh = new System.Windows.Forms.Button();
            this.upgradeProgressBar = new System.Windows.Forms.ProgressBar();
            this.ComportLabel = new System.Windows.Forms.Label();
            this.cbComport = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comPort = new System.IO.Ports.SerialPort(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.PkgFileLabel = new System.Windows.Forms.Label();
            this.tbPkgFile = new System.Windows.Forms.TextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnCreatePkg = new System.Windows.Forms.Button();
            this.cbFormat = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // upgradeButton
            // 
            this.upgradeButton.Location = new System.Drawing.Point(104, 89);
            this.upgradeButton.Name = "upgradeButton";
            this.upgradeButton.Size = new System.Drawing.Size(75, 23);
            this.upgradeButton.TabIndex = 0;
            this.upgradeButton.Text = "下载";
            this.upgradeButton.UseVisualStyleBackColor = true;
            this.upgradeButton.Click += new System.EventHandler(this.upgradeButton_Click);
            // 
            // btnUDownload
            // 
            this.btnUDownload.Location = new System.Drawing.Point(46, 37);
            this.btnUDownload.Name = "btnUDownload";
            this.btnUDownload.Size = new System.Drawing.Size(109, 55);
            this.btnUDownload.TabIndex = 3;
            this.btnUDownload.Text = "U盘下载";
            this.btnUDownload.UseVisualStyleBackColor = true;
            this.btnUDownload.Click += new System.EventHandler(this.btnUDownload_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbProjectAndKernel);
            this.groupBox1.Controls.Add(this.rbKernel);
            this.groupBox1.Controls.Add(this.rbProject);
            this.groupBox1.Location = new System.Drawing.Point(26, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(344, 56);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "打包内容";
            // 
            // rbProjectAndKernel
            // 
            this.rbProjectAndKernel.AutoSize = true;
            this.rbProjectAndKernel.Location = new System.Drawing.Point(230, 20);
            this.rbProjectAndKernel.Name = "rbProjectAndKernel";
            this.rbProjectAndKernel.Size = new System.Drawing.Size(107, 16);
            this.rbProjectAndKernel.TabIndex = 2;
            this.rbProjectAndKernel.TabStop = true;
            this.rbProjectAndKernel.Text = "工程和内核文件";
            this.rbProjectAndKernel.UseVisualStyleBackColor = true;
            // 
            // rbKernel
            // 
            this.rbKernel.AutoSize = true;
            this.rbKernel.Location = new System.Drawing.Point(122, 20);
            this.rbKernel.Name = "rbKernel";
            this.rbKernel.Size = new System.Drawing.Size(71, 16);
            this.rbKernel.TabIndex = 1;
            this.rbKernel.TabStop = true;
            this.rbKernel.Text = "内核文件";
            this.rbKernel.UseVisualStyleBackColor = true;
            // 
            // rbProject
            // 
            this.rbProject.AutoSize = true;
            this.rbProject.Location = new System.Drawing.Point(14, 20);
            this.rbProject.Name = "rbProject";
            this.rbProject.Size = new System.Drawing.Size(71, 16);
            this.rbProject.TabIndex = 0;
            this.rbProject.TabStop = true;
            this.rbProject.Text = "工程文件";
            this.rbProject.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.UpLabel);
            this.groupBox2.Controls.Add(this.btnComRefresh);
            this.groupBox2.Controls.Add(this.upgradeProgressBar);
            this.groupBox2.Controls.Add(this.ComportLabel);
            this.groupBox2.Controls.Add(this.cbComport);
            this.groupBox2.Controls.Add(this.upgradeButton);
            this.groupBox2.Location = new System.Drawing.Point(26, 107);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(221, 129);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "USB线下载";
            // 
            // UpLabel
            // 
            this.UpLabel.AutoSize = true;
            this.UpLabel.Location = new System.Drawing.Point(25, 94);
            this.UpLabel.Name = "UpLabel";
            this.UpLabel.Size = new System.Drawing.Size(35, 12);
            this.UpLabel.TabIndex = 6;
            this.UpLabel.Text = "ready";
            // 
            // btnComRefresh
            // 
            this.btnComRefresh.Location = new System.Drawing.Point(148, 22);
            this.btnComRefresh.Name = "btnComRefresh";
            this.btnComRefresh.Size = new System.Drawing.Size(56, 23);
            this.btnComRefresh.TabIndex = 6;
            this.btnComRefresh.Text = "刷新";
            this.btnComRefresh.UseVisualStyleBackColor = true;
            this.btnComRefresh.Click += new System.EventHandler(this.btnComRefresh_Click);
            // 
            // upgradeProgressBar
            // 
            this.upgradeProgressBar.Location = new System.Drawing.Point(12, 55);
            this.upgradeProgressBar.Name = "upgradeProgressBar";
            this.upgradeProgressBar.Size = new System.Drawing.Size(192, 23);
            this.upgradeProgressBar.TabIndex = 6;
            // 
            // ComportLabel
            // 
            this.ComportLabel.AutoSize = true;
            this.ComportLabel.Location = new System.Drawing.Point(12, 27);
            this.ComportLabel.Name = "ComportLabel";
            this.ComportLabel.Size = new System.Drawing.Size(29, 12);
            this.ComportLabel.TabIndex = 6;
            this.ComportLabel.Text = "串口";
            // 
            // cbComport
            // 
            this.cbComport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbComport.FormattingEnabled = true;
            this.cbComport.Location = new System.Drawing.Point(55, 23);
            this.cbComport.Name = "cbComport";
            this.cbComport.Size = new System.Drawing.Size(87, 20);
            this.cbComport.TabIndex = 6;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnUDownload);
            this.groupBox3.Location = new System.Drawing.Point(253, 107);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 129);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "U盘下载";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ofd
            // 
            this.ofd.FileName = "openFileDialog1";
            // 
            // PkgFileLabel
            // 
            this.PkgFileLabel.AutoSize = true;
            this.PkgFileLabel.Location = new System.Drawing.Point(26, 81);
            this.PkgFileLabel.Name = "PkgFileLabel";
            this.PkgFileLabel.Size = new System.Drawing.Size(47, 12);
            this.PkgFileLabel.TabIndex = 7;
            this.PkgFileLabel.Text = "pkg文件";
            // 
            // tbPkgFile
            // 
            this.tbPkgFile.Location = new System.Drawing.Point(81, 77);
            this.tbPkgFile.Name = "tbPkgFile";
            this.tbPkgFile.Size = new System.Drawing.Size(289, 21);
            this.tbPkgFile.TabIndex = 8;
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(376, 76);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(75, 23);
            this.btnSelect.TabIndex = 9;
            this.btnSelect.Text = "选择";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnCreatePkg
            // 
            this.btnCreatePkg.Location = new System.Drawing.Point(376, 41);
            this.btnCreatePkg.Name = "btnCreatePkg";
            this.btnCreatePkg.Size = new System.Drawing.Size(75, 23);
            this.btnCreatePkg.TabIndex = 10;
            this.btnCreatePkg.Text = "生成pkg";
            this.btnCreatePkg.UseVisualStyleBackColor = true;
            this.btnCreatePkg.Click += new System.EventHandler(this.btnCreatePkg_Click);
            // 
            // cbFormat
            // 
            this.cbFormat.AutoSize = true;
            this.cbFormat.Location = new System.Drawing.Point(383, 19);
            this.cbFormat.Name = "cbFormat";
            this.cbFormat.Size = new System.Drawing.Size(60, 16);
            this.cbFormat.TabIndex = 11;
            this.cbFormat.Text = "格式化";
            this.cbFormat.UseVisualStyleBackColor = true;
            // 
            // DownLoad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 247);
            this.Controls.Add(this.cbFormat);
            this.Controls.Add(this.btnCreatePkg);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.tbPkgFile);
            this.Controls.Add(this.PkgFileLabel);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownLoad";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DownLoad";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownLoad_FormClosing);
            this.Load += new System.EventHandler(this.DownLoad_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnComRefresh;
        private System.Windows.Forms.Label ComportLabel;
        private System.Windows.Forms.ProgressBar upgradeProgressBar;
        private System.Windows.Forms.Button upgradeButton;
        private System.Windows.Forms.Label UpLabel;
        private System.Windows.Forms.Button btnUDownload;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.IO.Ports.SerialPort comPort;
        private System.Windows.Forms.ComboBox cbComport;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.OpenFileDialog ofd;
        private System.Windows.Forms.RadioButton rbProjectAndKernel;
        private System.Windows.Forms.RadioButton rbKernel;
        private System.Windows.Forms.RadioButton rbProject;
        private System.Windows.Forms.Label PkgFileLabel;
        private System.Windows.Forms.TextBox tbPkgFile;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnCreatePkg;
        private System.Windows.Forms.CheckBox cbFormat;
    }
}
