namespace zalnoRa
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lbStatus = new System.Windows.Forms.ListBox();
            this.txtConnectsTotal = new System.Windows.Forms.TextBox();
            this.txtConnectsCurrent = new System.Windows.Forms.TextBox();
            this.lblConnectsTotal = new System.Windows.Forms.Label();
            this.lblConnectsCurrent = new System.Windows.Forms.Label();
            this.btnLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbStatus
            // 
            this.lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbStatus.Location = new System.Drawing.Point(12, 41);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(560, 290);
            this.lbStatus.TabIndex = 0;
            // 
            // lblConnectsTotal
            // 
            this.lblConnectsTotal.Location = new System.Drawing.Point(12, 15);
            this.lblConnectsTotal.Name = "lblConnectsTotal";
            this.lblConnectsTotal.Size = new System.Drawing.Size(40, 20);
            this.lblConnectsTotal.Text = "Total:";
            // 
            // txtConnectsTotal
            // 
            this.txtConnectsTotal.Location = new System.Drawing.Point(55, 12);
            this.txtConnectsTotal.Name = "txtConnectsTotal";
            this.txtConnectsTotal.ReadOnly = true;
            this.txtConnectsTotal.Size = new System.Drawing.Size(60, 20);
            this.txtConnectsTotal.TabIndex = 1;
            this.txtConnectsTotal.Text = "0";
            // 
            // lblConnectsCurrent
            // 
            this.lblConnectsCurrent.Location = new System.Drawing.Point(130, 15);
            this.lblConnectsCurrent.Name = "lblConnectsCurrent";
            this.lblConnectsCurrent.Size = new System.Drawing.Size(50, 20);
            this.lblConnectsCurrent.Text = "Current:";
            // 
            // txtConnectsCurrent
            // 
            this.txtConnectsCurrent.Location = new System.Drawing.Point(183, 12);
            this.txtConnectsCurrent.Name = "txtConnectsCurrent";
            this.txtConnectsCurrent.ReadOnly = true;
            this.txtConnectsCurrent.Size = new System.Drawing.Size(60, 20);
            this.txtConnectsCurrent.TabIndex = 2;
            this.txtConnectsCurrent.Text = "0";
            // 
            // btnLogin
            // 
            this.btnLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLogin.Location = new System.Drawing.Point(497, 10);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 23);
            this.btnLogin.TabIndex = 3;
            this.btnLogin.Text = "Login";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(584, 341);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.lblConnectsTotal);
            this.Controls.Add(this.txtConnectsTotal);
            this.Controls.Add(this.lblConnectsCurrent);
            this.Controls.Add(this.txtConnectsCurrent);
            this.Controls.Add(this.btnLogin);
            this.Name = "Form1";
            this.Text = PRODUCT_TITLE_LONG;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public System.Windows.Forms.ListBox lbStatus;
        public System.Windows.Forms.TextBox txtConnectsTotal;
        public System.Windows.Forms.TextBox txtConnectsCurrent;
        private System.Windows.Forms.Label lblConnectsTotal;
        private System.Windows.Forms.Label lblConnectsCurrent;
        private System.Windows.Forms.Button btnLogin;
    }
}
