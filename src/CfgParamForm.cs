/*
 * A dialog for editing the database connection string and the web service address that GlbVarible
 * holds. OK trims both values, stores them back into GlbVarible, saves them to the config file and
 * closes the dialog; Cancel closes it without touching them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.obvolor.qpauth.view
{
	/// <summary>
	/// 参数配置：本地数据库连接串和WebService地址
	/// </summary>
	public class CfgParamForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtDbConnstr;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtWebServiceUrl;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public CfgParamForm()
		{
			InitializeComponent();
			// The boxes start with the current global values, so OK with nothing edited writes
			// back the same settings.
			txtDbConnstr.Text = GlbVarible.dbConnstr;
			txtWebServiceUrl.Text = GlbVarible.strWebServiceUrl;
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtDbConnstr = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtWebServiceUrl = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "数据库连接";
			// 
			// txtDbConnstr
			// 
			this.txtDbConnstr.Location = new System.Drawing.Point(112, 16);
			this.txtDbConnstr.Name = "txtDbConnstr";
			this.txtDbConnstr.Size = new System.Drawing.Size(400, 21);
			this.txtDbConnstr.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "WebService地址";
			// 
			// txtWebServiceUrl
			// 
			this.txtWebServiceUrl.Location = new System.Drawing.Point(112, 48);
			this.txtWebServiceUrl.Name = "txtWebServiceUrl";
			this.txtWebServiceUrl.Size = new System.Drawing.Size(400, 21);
			this.txtWebServiceUrl.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(360, 84);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 24);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "确定";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(440, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "取消";
			// 
			// CfgParamForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(528, 120);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtDbConnstr);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtWebServiceUrl);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CfgParamForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "参数配置";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			GlbVarible.dbConnstr = txtDbConnstr.Text.Trim();
			GlbVarible.strWebServiceUrl = txtWebServiceUrl.Text.Trim();
			// The values are saved to the file before the dialog closes, so the next run reads the
			// corrected settings.
			GlbVarible.SaveCfg();
			// Setting DialogResult closes the modal dialog and returns OK to whoever showed it.
			this.DialogResult = DialogResult.OK;
		}
	}
}
