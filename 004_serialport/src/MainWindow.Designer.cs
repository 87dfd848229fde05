using System.Drawing;
using System.Windows.Forms;

namespace serialport
{
	public class MainWindow : Form
	{
		private Instruction mInstruction;
		private DeviceConfiguration mDeviceConfiguration;
		private Screen mScreen;
		private Button mButton;
		private TextDisplay1 mTextDisplay1;
		private TextDisplay2 mTextDisplay2;
		private ProgressMeterSlider mProgressMeterSlider;
		private RTC mRTC;
		private Animation mAnimation;
		private ICON mICON;
		private Graph mGraph;
		private Menu mMenu;
		private SliderSelectControl mSliderSelectControl;
		private QRCode mQRCode;
		private Record mRecord;
		private HistoryGraph mHistoryGraph;
		private CircleProgress mCircleProgress;
		private RotateControl mRotateControl;
		private ShowHideControl mShowHideControl;
		private EnableDisableControl mEnableDisableControl;
		private SystemKeyborad mSystemKeyborad;
		private UpdateMultipleControlsValue mUpdateMultipleControlsValue;
		private MultipleLanguage mMultipleLanguage;
		private VideoControl mVideoControl;
		private Audio mAudio;
		private ClearScreen mClearScreen;
		private ScreenLayer mScreenLayer;
		private ScreenShot mScreenShot;
		private Text mText;
		private Image mImage;
		private SimpleShape1 mSimpleShape1;
		private SimpleShape2 mSimpleShape2;
		private PolygonalLine mPolygonalLine;
		private EnableDisableScreenUpdate mEnableDisableScreenUpdate;
		private Flash mFlash;
		private AutomaticBacklightAdjustment mAutomaticBacklightAdjustment;
		private Keyboard mSystemKeyboard;
		private LocalExternalAVInputVideo mLocalExternalAVInputVideo;
		private RS485Address mRs485Address;
		private CameraSet cameraSetup;

		public static MainWindow mMainWindow;
		/// <summary>Held for the life of the window, so later copies find it.</summary>
		private System.Threading.Mutex mutex;
		protected static SerialCommand serialCmd;
		public static CommandWindow cmd_window;
		protected UserControl current_page_item;
		private System.ComponentModel.IContainer components;
		private TreeView item_treeView;
		private SplitContainer splitContainer1;
		private readonly Brush selectedBackBrush = new SolidBrush(Color.FromArgb(0, 122, 204));
		private readonly Brush selectedTextBrush = new SolidBrush(Color.White);
		private readonly Font mFont = new Font("微软雅黑", 10.5f);
		private readonly StringFormat sf = new StringFormat
		{
			LineAlignment = StringAlignment.Center,
			Alignment = StringAlignment.Center
		};

		public MainWindow(string[] args)
		{
			mutex = new System.Threading.Mutex(true, "仅一次", out var createOne);
			if (createOne)
			{
				mutex.ReleaseMutex();
			}
			else
			{
				Close();
				return;
			}
			InitializeComponent();
			Text = "指令助手";
			mInstruction = new Instruction();
			mInstruction.InitPortParas(args);
			mInstruction.switch_port_status += TrySwitchPortStatus;
			mInstruction.cmd_window_enable += CreateCmdWindow;
			mInstruction.port_changed += OnPortChanged;
			// 串口收发指令显示窗口
			serialCmd = new SerialCommand();
			serialCmd.cmd_received += DisplayCmd_Rx;
			SerialCommand.cmd_sended += DisplayCmd_Tx;
			// initialize treeView
			item_treeView.HideSelection = false;
			item_treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
			item_treeView.DrawNode += OnTreeViewDrawing;
			On_node_select(item_treeView.Nodes[0]);
			item_treeView.ExpandAll();
			CreateCmdWindow(false);
			mMainWindow = this;
			TrySwitchPortStatus();
		}
		/// <summary>
		/// 重写TreeView的绘图方法(更改TreeView侧边栏选择时蓝色背景)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeViewDrawing(object sender, DrawTreeNodeEventArgs e)
		{
			if ((e.State & TreeNodeStates.Selected) != 0)
			{
				e.Graphics.FillRectangle(selectedBackBrush, e.Bounds);
				e.Graphics.DrawString(e.Node.Text, mFont, selectedTextBrush, e.Bounds, sf);
			}
			else
				e.DrawDefault = true;
		}
		/// <summary>
		/// 串口指令显示窗口
		/// </summary>
		/// <param name="show_flag"></param>
		public void CreateCmdWindow(bool show_flag = true)
		{
			if (cmd_window == null)
			{
				cmd_window = new CommandWindow();
				cmd_window.switch_port_status2 += TrySwitchPortStatus;
				cmd_window.FormClosed += (sender, e) =>
				{
					cmd_window = null;
				};
			}
			if (show_flag)
			{
				if (serialCmd.PortOpened)
					cmd_window.Update_port_btn_status(true);
				cmd_window.Show();
			}
		}

		protected void DisplayCmd_Rx(string cmd)
		{
			if (cmd_window != null)
				cmd_window.AddLine_Rx(cmd);
		}

		protected void DisplayCmd_Tx(string cmd)
		{
			if (cmd_window != null)
				cmd_window.AddLine_Tx(cmd);
		}
		protected void TrySwitchPortStatus()
		{
			try
			{
				if (serialCmd.PortOpened)
				{
					if (serialCmd.TryClosePort())
					{
						FormTitleChanged(false);
						mInstruction.Update_connect_btn_status(false);
						if (cmd_window != null)
							cmd_window.Update_port_btn_status(false);
					}
				}
				else
				{
					serialCmd.InitSerialInfo(mInstruction.GetSerailPortInfo());
					if (serialCmd.TryOpenPort())
					{
						FormTitleChanged(true);
						mInstruction.Update_connect_btn_status(true);
						if (cmd_window != null)
							cmd_window.Update_port_btn_status(true);
					}
				}
			}
			catch (System.Exception e)
			{
				MessageBox.Show("打开或关闭串口失败：" + e.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// 串口切换时
		/// </summary>
		/// <param name="select_port_name">选择的串口名称</param>
		protected void OnPortChanged(string select_port_name)
		{
			try
			{
				if (serialCmd.PortOpened)
				{
					if (serialCmd.TryClosePort())
					{
						FormTitleChanged(false);
						mInstruction.Update_connect_btn_status(false);
						if (cmd_window != null)
							cmd_window.Update_port_btn_status(false);
					}
				}
			}
			catch (System.Exception e)
			{
				MessageBox.Show("关闭串口时出现异常" + e.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			try
			{
				serialCmd.InitSerialInfo(mInstruction.GetSerailPortInfo());
				FormTitleChanged(false);
				if (serialCmd.TryOpenPort())
				{
					FormTitleChanged(true);
					mInstruction.Update_connect_btn_status(true);
					if (cmd_window != null)
						cmd_window.Update_port_btn_status(true);
				}
			}
			catch (System.Exception e)
			{
				MessageBox.Show("切换并打开串口时出现异常：" + e.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		protected void FormTitleChanged(bool port_open_flag)
		{
			if (port_open_flag)
				Text = "指令助手 - 串口已连接 - " + SerialCommand.GetPortName();
			else
				Text = "指令助手 - 串口未连接 - " + SerialCommand.GetPortName();
		}
		public void UpdateTextStatus(int flag, string info_1 = "")
		{
			switch (flag)
			{
				case 0:
					Text = "指令助手 - 串口未连接 - " + info_1;
					break;
				case 1:
					Text = "指令助手 - 串口已连接 - " + info_1;
					break;
				default:
					MessageBox.Show("打开或关闭串口失败：" + info_1, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					break;
			}
		}

        #region 选中TreeView
        private void item_treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			On_node_select(e.Node);
		}
		#endregion
		
		private void MainWindow_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				serialCmd.TryClosePort();
			}
			catch (System.Exception ex)
			{
				MessageBox.Show("关闭串口出错：" + ex.ToString());
			}
		}
		
		protected void ShowPageItem(UserControl cur_ctr)
		{
			splitContainer1.Panel2.Controls.Clear();
			cur_ctr.Dock = DockStyle.Fill;
			splitContainer1.Panel2.Controls.Add(cur_ctr);
		}
		
		public void On_node_select(System.Windows.Forms.TreeNode node)
		{
			int level = node.Level;
			int index = node.Index;
			if (level == 0)
			{
				switch (index)
				{
					default:
						return;
					case 0:
						ShowPageItem(mInstruction);
						return;
					case 1:
						if (mDeviceConfiguration == null)
						{
							mDeviceConfiguration = new DeviceConfiguration();
						}
						ShowPageItem(mDeviceConfiguration);
						return;
					case 2:
						if (mScreen == null)
						{
							mScreen = new Screen();
						}
						ShowPageItem(mScreen);
						return;
					case 3:
						if (mClearScreen == null)
						{
							mClearScreen = new ClearScreen();
						}
						ShowPageItem(mClearScreen);
						return;
					case 4:
						if (mEnableDisableScreenUpdate == null)
						{
							mEnableDisableScreenUpdate = new EnableDisableScreenUpdate();
						}
						ShowPageItem(mEnableDisableScreenUpdate);
						return;
					case 5:
						if (mSystemKeyboard == null)
						{
							mSystemKeyboard = new Keyboard();
						}
						ShowPageItem(mSystemKeyboard);
						return;
				}
			}
			else if (level == 1)
			{
				int parentIndex = node.Parent.Index;
				if (parentIndex == 0)
				{
					ShowPageItem(mInstruction);
					return;
				}
				if (parentIndex == 2)
				{
					switch (index)
					{
						default:
							return;
						case 0:
							if (mScreen == null)
							{
								mScreen = new Screen();
							}
							ShowPageItem(mScreen);
							return;
						case 1:
							if (mButton == null)
							{
								mButton = new Button();
							}
							ShowPageItem(mButton);
							return;
						case 2:
							if (mTextDisplay1 == null)
							{
								mTextDisplay1 = new TextDisplay1();
							}
							ShowPageItem(mTextDisplay1);
							return;
						case 3:
							if (mTextDisplay2 == null)
							{
								mTextDisplay2 = new TextDisplay2();
							}
							ShowPageItem(mTextDisplay2);
							return;
						case 4:
							if (mProgressMeterSlider == null)
							{
								mProgressMeterSlider = new ProgressMeterSlider();
							}
							ShowPageItem(mProgressMeterSlider);
							return;
						case 5:
							if (mRTC == null)
							{
								mRTC = new RTC();
							}
							ShowPageItem(mRTC);
							return;
						case 6:
							if (mAnimation == null)
							{
								mAnimation = new Animation();
							}
							ShowPageItem(mAnimation);
							return;
						case 7:
							if (mICON == null)
							{
								mICON = new ICON();
							}
							ShowPageItem(mICON);
							return;
						case 8:
							if (mGraph == null)
							{
								mGraph = new Graph();
							}
							ShowPageItem(mGraph);
							return;
						case 9:
							if (mMenu == null)
							{
								mMenu = new Menu();
							}
							ShowPageItem(mMenu);
							return;
						case 10:
							if (mSliderSelectControl == null)
							{
								mSliderSelectControl = new SliderSelectControl();
							}
							ShowPageItem(mSliderSelectControl);
							return;
						case 11:
							if (mQRCode == null)
							{
								mQRCode = new QRCode();
							}
							ShowPageItem(mQRCode);
							return;
						case 12:
							if (mRecord == null)
							{
								mRecord = new Record();
							}
							ShowPageItem(mRecord);
							return;
						case 13:
							if (mHistoryGraph == null)
							{
								mHistoryGraph = new HistoryGraph();
							}
							ShowPageItem(mHistoryGraph);
							return;
						case 14:
							if (mCircleProgress == null)
							{
								mCircleProgress = new CircleProgress();
							}
							ShowPageItem(mCircleProgress);
							return;
						case 15:
							if (mRotateControl == null)
							{
								mRotateControl = new RotateControl();
							}
							ShowPageItem(mRotateControl);
							return;
						case 16:
							if (mShowHideControl == null)
							{
								mShowHideControl = new ShowHideControl();
							}
							ShowPageItem(mShowHideControl);
							return;
						case 17:
							if (mEnableDisableControl == null)
							{
								mEnableDisableControl = new EnableDisableControl();
							}
							ShowPageItem(mEnableDisableControl);
							return;
						case 18:
							if (mSystemKeyborad == null)
							{
								mSystemKeyborad = new SystemKeyborad();
							}
							ShowPageItem(mSystemKeyborad);
							return;
						case 19:
							if (mUpdateMultipleControlsValue == null)
							{
								mUpdateMultipleControlsValue = new UpdateMultipleControlsValue();
							}
							ShowPageItem(mUpdateMultipleControlsValue);
							return;
						case 20:
							if (mMultipleLanguage == null)
							{
								mMultipleLanguage = new MultipleLanguage();
							}
							ShowPageItem(mMultipleLanguage);
							return;
						case 21:
							if (mVideoControl == null)
							{
								mVideoControl = new VideoControl();
							}
							ShowPageItem(mVideoControl);
							return;
						case 22:
							if (mAudio == null)
							{
								mAudio = new Audio();
							}
							ShowPageItem(mAudio);
							return;
						case 23:
							if (cameraSetup == null )
                            {
								cameraSetup = new CameraSet();
                            }
							ShowPageItem(cameraSetup);
							return;
					}
				}
				else if (parentIndex == 3)
				{
					switch (index)
					{
						default:
							return;
						case 0:
							if (mClearScreen == null)
							{
								mClearScreen = new ClearScreen();
							}
							ShowPageItem(mClearScreen);
							return;
						case 1:
							if (mScreenLayer == null)
							{
								mScreenLayer = new ScreenLayer();
							}
							ShowPageItem(mScreenLayer);
							return;
						case 2:
							if (mScreenShot == null)
							{
								mScreenShot = new ScreenShot();
							}
							ShowPageItem(mScreenShot);
							return;
						case 3:
							if (mText == null)
							{
								mText = new Text();
							}
							ShowPageItem(mText);
							return;
						case 4:
							if (mImage == null)
							{
								mImage = new Image();
							}
							ShowPageItem(mImage);
							return;
						case 5:
							if (mSimpleShape1 == null)
							{
								mSimpleShape1 = new SimpleShape1();
							}
							ShowPageItem(mSimpleShape1);
							return;
						case 6:
							if (mSimpleShape2 == null)
							{
								mSimpleShape2 = new SimpleShape2();
							}
							ShowPageItem(mSimpleShape2);
							return;
						case 7:
							if (mPolygonalLine == null)
							{
								mPolygonalLine = new PolygonalLine();
							}
							ShowPageItem(mPolygonalLine);
							return;
					}
				}
				else if (parentIndex == 4)
				{
					switch (index)
					{
						default:
							return;
						case 0:
							if (mEnableDisableScreenUpdate == null)
							{
								mEnableDisableScreenUpdate = new EnableDisableScreenUpdate();
							}
							ShowPageItem(mEnableDisableScreenUpdate);
							return;
						case 1:
							if (mFlash == null)
							{
								mFlash = new Flash();
							}
							ShowPageItem(mFlash);
							return;
						case 2:
							if (mAutomaticBacklightAdjustment == null)
							{
								mAutomaticBacklightAdjustment = new AutomaticBacklightAdjustment();
							}
							ShowPageItem(mAutomaticBacklightAdjustment);
							return;
					}
				}
				else if (parentIndex == 5)
				{
					switch (index)
					{
						default:
							return;
						case 0:
							if (mSystemKeyboard == null)
							{
								mSystemKeyboard = new Keyboard();
							}
							ShowPageItem(mSystemKeyboard);
							return;
						case 1:
							if (mLocalExternalAVInputVideo == null)
							{
								mLocalExternalAVInputVideo = new LocalExternalAVInputVideo();
							}
							ShowPageItem(mLocalExternalAVInputVideo);
							return;
						case 2:
							if (mRs485Address == null)
							{
								mRs485Address = new RS485Address();
							}
							ShowPageItem(mRs485Address);
							return;
					}
				}
			}
		}
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			if (disposing && mutex != null)
				mutex.Dispose();
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("自定义调试");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("设备配置");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("切换/获取画面");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("按钮控件");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("文本控件1");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("文本控件2");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("进度条/仪表/滑块");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("RTC时钟控件");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("动画控件");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("图标控件");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("曲线控件");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("菜单控件");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("滑动选择控件");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("二维码控件");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("表格控件");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("历史曲线");
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("圆形进度条");
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("旋转控件");
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("显示/隐藏控件");
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("禁/使能控件");
            System.Windows.Forms.TreeNode treeNode21 = new System.Windows.Forms.TreeNode("系统键盘");
            System.Windows.Forms.TreeNode treeNode22 = new System.Windows.Forms.TreeNode("批量更新控件数值");
            System.Windows.Forms.TreeNode treeNode23 = new System.Windows.Forms.TreeNode("多语言");
            System.Windows.Forms.TreeNode treeNode24 = new System.Windows.Forms.TreeNode("视频播放控件");
            System.Windows.Forms.TreeNode treeNode25 = new System.Windows.Forms.TreeNode("音频");
            System.Windows.Forms.TreeNode treeNode26 = new System.Windows.Forms.TreeNode("摄像头");
            System.Windows.Forms.TreeNode treeNode27 = new System.Windows.Forms.TreeNode("组态控件指令集", new System.Windows.Forms.TreeNode[] {
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14,
            treeNode15,
            treeNode16,
            treeNode17,
            treeNode18,
            treeNode19,
            treeNode20,
            treeNode21,
            treeNode22,
            treeNode23,
            treeNode24,
            treeNode25,
            treeNode26});
            System.Windows.Forms.TreeNode treeNode28 = new System.Windows.Forms.TreeNode("清屏");
            System.Windows.Forms.TreeNode treeNode29 = new System.Windows.Forms.TreeNode("图层");
            System.Windows.Forms.TreeNode treeNode30 = new System.Windows.Forms.TreeNode("截图");
            System.Windows.Forms.TreeNode treeNode31 = new System.Windows.Forms.TreeNode("文字");
            System.Windows.Forms.TreeNode treeNode32 = new System.Windows.Forms.TreeNode("图片显示");
            System.Windows.Forms.TreeNode treeNode33 = new System.Windows.Forms.TreeNode("简单图形1");
            System.Windows.Forms.TreeNode treeNode34 = new System.Windows.Forms.TreeNode("简单图形2");
            System.Windows.Forms.TreeNode treeNode35 = new System.Windows.Forms.TreeNode("曲线");
            System.Windows.Forms.TreeNode treeNode36 = new System.Windows.Forms.TreeNode("基本图形指令集", new System.Windows.Forms.TreeNode[] {
            treeNode28,
            treeNode29,
            treeNode30,
            treeNode31,
            treeNode32,
            treeNode33,
            treeNode34,
            treeNode35});
            System.Windows.Forms.TreeNode treeNode37 = new System.Windows.Forms.TreeNode("禁/使能屏幕更新");
            System.Windows.Forms.TreeNode treeNode38 = new System.Windows.Forms.TreeNode("存储器读写");
            System.Windows.Forms.TreeNode treeNode39 = new System.Windows.Forms.TreeNode("自动背光调节");
            System.Windows.Forms.TreeNode treeNode40 = new System.Windows.Forms.TreeNode("基本指令集", new System.Windows.Forms.TreeNode[] {
            treeNode37,
            treeNode38,
            treeNode39});
            System.Windows.Forms.TreeNode treeNode41 = new System.Windows.Forms.TreeNode("矩阵键盘");
            System.Windows.Forms.TreeNode treeNode42 = new System.Windows.Forms.TreeNode("本地/外部AV输入视频显示");
            System.Windows.Forms.TreeNode treeNode43 = new System.Windows.Forms.TreeNode("RS485地址设置");
            System.Windows.Forms.TreeNode treeNode44 = new System.Windows.Forms.TreeNode("与硬件相关外设指令集", new System.Windows.Forms.TreeNode[] {
            treeNode41,
            treeNode42,
            treeNode43});
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.item_treeView = new System.Windows.Forms.TreeView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // item_treeView
            // 
            this.item_treeView.BackColor = System.Drawing.Color.White;
            this.item_treeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.item_treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.item_treeView.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.item_treeView.ForeColor = System.Drawing.SystemColors.WindowText;
            this.item_treeView.Indent = 19;
            this.item_treeView.Location = new System.Drawing.Point(0, 0);
            this.item_treeView.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.item_treeView.Name = "item_treeView";
            treeNode1.Name = "节点0";
            treeNode1.Text = "自定义调试";
            treeNode2.Name = "节点1";
            treeNode2.Text = "设备配置";
            treeNode3.Name = "节点6";
            treeNode3.Text = "切换/获取画面";
            treeNode4.Name = "节点7";
            treeNode4.Text = "按钮控件";
            treeNode5.Name = "节点8";
            treeNode5.Text = "文本控件1";
            treeNode6.Name = "节点9";
            treeNode6.Text = "文本控件2";
            treeNode7.Name = "节点10";
            treeNode7.Text = "进度条/仪表/滑块";
            treeNode8.Name = "节点11";
            treeNode8.Text = "RTC时钟控件";
            treeNode9.Name = "节点12";
            treeNode9.Text = "动画控件";
            treeNode10.Name = "节点13";
            treeNode10.Text = "图标控件";
            treeNode11.Name = "节点14";
            treeNode11.Text = "曲线控件";
            treeNode12.Name = "节点15";
            treeNode12.Text = "菜单控件";
            treeNode13.Name = "节点16";
            treeNode13.Text = "滑动选择控件";
            treeNode14.Name = "节点17";
            treeNode14.Text = "二维码控件";
            treeNode15.Name = "节点18";
            treeNode15.Text = "表格控件";
            treeNode16.Name = "节点19";
            treeNode16.Text = "历史曲线";
            treeNode17.Name = "节点20";
            treeNode17.Text = "圆形进度条";
            treeNode18.Name = "节点21";
            treeNode18.Text = "旋转控件";
            treeNode19.Name = "节点22";
            treeNode19.Text = "显示/隐藏控件";
            treeNode20.Name = "节点23";
            treeNode20.Text = "禁/使能控件";
            treeNode21.Name = "节点24";
            treeNode21.Text = "系统键盘";
            treeNode22.Name = "节点25";
            treeNode22.Text = "批量更新控件数值";
            treeNode23.Name = "节点26";
            treeNode23.Text = "多语言";
            treeNode24.Name = "节点27";
            treeNode24.Text = "视频播放控件";
            treeNode25.Name = "节点28";
            treeNode25.Text = "音频";
            treeNode26.Name = "节点29";
            treeNode26.Text = "摄像头";
            treeNode27.Name = "节点2";
            treeNode27.Text = "组态控件指令集";
            treeNode28.Name = "节点29";
            treeNode28.Text = "清屏";
            treeNode29.Name = "节点30";
            treeNode29.Text = "图层";
            treeNode30.Name = "节点31";
            treeNode30.Text = "截图";
            treeNode31.Name = "节点32";
            treeNode31.Text = "文字";
            treeNode32.Name = "节点33";
            treeNode32.Text = "图片显示";
            treeNode33.Name = "节点34";
            treeNode33.Text = "简单图形1";
            treeNode34.Name = "节点35";
            treeNode34.Text = "简单图形2";
            treeNode35.Name = "节点36";
            treeNode35.Text = "曲线";
            treeNode36.Name = "节点3";
            treeNode36.Text = "基本图形指令集";
            treeNode37.Name = "节点37";
            treeNode37.Text = "禁/使能屏幕更新";
            treeNode38.Name = "节点38";
            treeNode38.Text = "存储器读写";
            treeNode39.Name = "节点39";
            treeNode39.Text = "自动背光调节";
            treeNode40.Name = "节点4";
            treeNode40.Text = "基本指令集";
            treeNode41.Name = "节点40";
            treeNode41.Text = "矩阵键盘";
            treeNode42.Name = "节点41";
            treeNode42.Text = "本地/外部AV输入视频显示";
            treeNode43.Name = "节点42";
            treeNode43.Text = "RS485地址设置";
            treeNode44.Name = "节点5";
            treeNode44.Text = "与硬件相关外设指令集";
            this.item_treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode27,
            treeNode36,
            treeNode40,
            treeNode44});
            this.item_treeView.Size = new System.Drawing.Size(185, 770);
            this.item_treeView.TabIndex = 0;
            this.item_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.item_treeView_AfterSelect);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel1.Controls.Add(this.item_treeView);
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Size = new System.Drawing.Size(838, 770);
            this.splitContainer1.SplitterDistance = 185;
            this.splitContainer1.TabIndex = 2;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(838, 770);
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "指令助手";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWindow_FormClosed);
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
