/*
 * Shows one PortCheckBox per label in a single row and lets the user check at most one.
 * GetSelectPortLabel returns that choice after the dialog closes. Clear also closes with OK but
 * with an empty label, so callers must tell cancelling apart by DialogResult.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Extension {
    public class DeviceSelectDialog : Form {
        protected List<PortCheckBox> pcbs;
        protected string selectLabel;

        /// <summary>
        /// The box whose label equals portLabel starts checked.
        /// </summary>
        public DeviceSelectDialog(List<string> list, string portLabel) {
            pcbs = new List<PortCheckBox>();
            selectLabel = "";
            InitializeComponent();

            pcbs.Clear();
            int totalWidth = 0;
            int xLocation = 20;
            foreach (var item in list) {
                var pcb = new PortCheckBox(item, new System.Drawing.Point(xLocation, 25));
                if (portLabel == item) {
                    pcb.Checked = true;
                }
                // Checking a box unchecks all the others, so at most one stays checked; unchecking
                // a box can leave none checked.
                pcb.CheckedChanged += (sender, args) => {
                    if (pcb.Checked) {
                        foreach (var t in pcbs) {
                            if (t != pcb) {
                                t.Checked = false;
                            }
                        }
                    }
                };
                this.Controls.Add(pcb);
                pcbs.Add(pcb);
                totalWidth += (15 + pcb.Width);
                xLocation += pcb.Width;
            }
            // The form is never narrower than its designer width.
            totalWidth = this.Width > totalWidth ? this.Width : totalWidth;
            this.Width = totalWidth;

            int btnW = this.okButton.Width;

            // Centres three buttons with 15-pixel gaps. With totalWidth 300 and btnW 75: x0 = 150
            // - (112 + 15) = 23, so Cancel is at 23, OK at 113 and Clear at 203.
            int x0 = totalWidth / 2 - (btnW * 3 / 2 + 15);
            this.cancelButton.Location = new System.Drawing.Point(x0, 75);
            this.okButton.Location = new System.Drawing.Point(x0 + btnW + 15, 75);
            this.btn_clear.Location = new System.Drawing.Point(x0 + btnW + btnW + 30, 75);
        }

        /// <summary>
        /// If several boxes were checked the last one would win; with none checked, selectLabel
        /// stays "".
        /// </summary>
        private void OkButton_Click(object sender, System.EventArgs e) {
            foreach (var item in pcbs) {
                if (item.Checked) {
                    selectLabel = item.PortLabel;
                }
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        public string GetSelectPortLabel() {
            return selectLabel;
        }

        private void CancelButton_Click(object sender, System.EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void Btn_clear_Click(object sender, System.EventArgs e) {
            selectLabel = "";
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region 重载
        /// <summary>
        /// Loads strings from the FormResource resources and lets CommonFunctions apply them to
        /// this form.
        /// </summary>
        public void ApplyResource() {
            var crm = new ComponentResourceManager(typeof(Extension.Resources.FormResource));
            ApplyResource(ref crm);
        }

        public void ApplyResource(ref ComponentResourceManager crm) {
            CommonFunctions.ApplyResource(this, ref crm);
        }
        #endregion

        #region 控件代码
        private IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private Button okButton;
        private Button cancelButton;
        private Button btn_clear;

        private void InitializeComponent() {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.btn_clear = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(174, 75);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 34);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "确定";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(12, 75);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 34);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "取消";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // btn_clear
            // 
            this.btn_clear.Location = new System.Drawing.Point(93, 75);
            this.btn_clear.Name = "btn_clear";
            this.btn_clear.Size = new System.Drawing.Size(75, 34);
            this.btn_clear.TabIndex = 2;
            this.btn_clear.Text = "清除";
            this.btn_clear.UseVisualStyleBackColor = true;
            this.btn_clear.Click += new System.EventHandler(this.Btn_clear_Click);
            // 
            // DeviceSelectDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(271, 123);
            this.Controls.Add(this.btn_clear);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceSelectDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "设备端口选择";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
