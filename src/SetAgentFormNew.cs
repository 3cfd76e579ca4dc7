/*
 * Shows a window for assigning operator cards to a registered manual and sending that assignment.
 * The constructor that takes a CA service and run directory sets shared globals. For a privileged
 * card it builds the controls, loads the manual and assignment tables through updateDao and fills
 * the manual list; otherwise it shows a small message view. Focusing a manual fills three card
 * lists from the card table and the cached assignments, and the arrow and copy buttons move cards
 * between lists while counting changes in iHasChanged. Saving writes statements for the manual at
 * iFocusIndex, reloads the cached tables and sends a message keyed by strCOP_EMS_NO.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using com.obvolor.cusdeci.common.interfacedefination;
using com.obvolor.qpauth.bll;
using com.obvolor.qpauth.dao;
using com.obvolor.qpauth.view;
using com.obvolor.eportca;
using com.obvolor.eportca.interfacedefination;

namespace com.obvolor.qpauth.view
{
	/// <summary>
	/// SetAgentFormNew 的摘要说明。
	/// </summary>
	public class SetAgentFormNew : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button btnCancelAll;
        private System.Windows.Forms.Button btnCancelOne;
        private System.Windows.Forms.Button btnChooseAll;
        private System.Windows.Forms.Button btnChooseOne;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ListBox lbxAssigned;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListBox lbxToAssign;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TextBox txtCOP_EMS_NO;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtEMS_NO;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView m_lvEmsList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader6;  
        private System.Windows.Forms.ColumnHeader columnHeader7; 
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSendResult;
        private System.Windows.Forms.ListBox lbxHaveAuth;
        private System.Windows.Forms.Button btnCopyHisAuth;
        private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		// 授权信息数据库接口
		AgentProcessor processor = null;
		UpdateDao updateDao = null;
		/// <summary>
		/// Manual rows shown in m_lvEmsList and filtered by the search button; filled by
		/// AtFirstLoad and reloaded after every save.
		/// </summary>
		DataTable m_dtCorpIcInfo = null;
		/// <summary>
		/// Existing card-to-manual assignment rows; FillListBox and the send handler query it by
		/// card_code and cop_ems_no to decide which cards belong in lbxHaveAuth.
		/// </summary>
		DataTable m_dtOperIcInfo = null;
        /// <summary>
        /// Empty table with the same schema as m_dtOperIcInfo, rebuilt whenever that table is
        /// reloaded.
        /// </summary>
        DataTable m_dtAddOperIcInfo = null;  
		private com.obvolor.cusdeci.common.interfacedefination.IInitParameter m_objParam;
        /// <summary>
        /// Row index in m_lvEmsList of the manual whose cards are shown; it is updated only after
        /// the unsaved-change prompt, so DoSaveToDb writes for the manual being left.
        /// </summary>
        private int iFocusIndex;
        /// <summary>
        /// Internal number (list view column 1) of the manual last filled by FillListBox; used by
        /// Send, by the delete statement in DoSaveToDb and by the refill after sending.
        /// </summary>
        private string strCOP_EMS_NO = "";

        private Button m_btnError = null;
        /// <summary>
        /// Number of card moves since the last save or reload; any nonzero value makes a manual
        /// switch ask whether to save.
        /// </summary>
        private int iHasChanged = 0;
        private int iToRow = 0;


        /// <summary>
        /// Replaced by a fresh instance at the end of InitializeComponent, which also installs it
        /// as the list view's sorter.
        /// </summary>
        private ListViewColumnSorter lvwColumnSorter=new ListViewColumnSorter(); 

		/// <summary>
		/// Builds the controls only; it sets no globals and loads no data, unlike the two-argument
		/// constructor.
		/// </summary>
		public SetAgentFormNew()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.btnCancelAll = new System.Windows.Forms.Button();
            this.btnCancelOne = new System.Windows.Forms.Button();
            this.btnChooseAll = new System.Windows.Forms.Button();
            this.btnChooseOne = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.lbxAssigned = new System.Windows.Forms.ListBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lbxToAssign = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.lbxHaveAuth = new System.Windows.Forms.ListBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.txtCOP_EMS_NO = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtEMS_NO = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_lvEmsList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSendResult = new System.Windows.Forms.Button();
            this.btnCopyHisAuth = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancelAll
            // 
            this.btnCancelAll.Location = new System.Drawing.Point(368, 312);
            this.btnCancelAll.Name = "btnCancelAll";
            this.btnCancelAll.Size = new System.Drawing.Size(40, 24);
            this.btnCancelAll.TabIndex = 17;
            this.btnCancelAll.Text = "<<";
            this.btnCancelAll.Click += new System.EventHandler(this.btnCancelAll_Click);
            // 
            // btnCancelOne
            // 
            this.btnCancelOne.Location = new System.Drawing.Point(368, 280);
            this.btnCancelOne.Name = "btnCancelOne";
            this.btnCancelOne.Size = new System.Drawing.Size(40, 24);
            this.btnCancelOne.TabIndex = 16;
            this.btnCancelOne.Text = "<";
            this.btnCancelOne.Click += new System.EventHandler(this.btnCancelOne_Click);
            // 
            // btnChooseAll
            // 
            this.btnChooseAll.Location = new System.Drawing.Point(368, 240);
            this.btnChooseAll.Name = "btnChooseAll";
            this.btnChooseAll.Size = new System.Drawing.Size(40, 24);
            this.btnChooseAll.TabIndex = 15;
            this.btnChooseAll.Text = ">>";
            this.btnChooseAll.Click += new System.EventHandler(this.btnChooseAll_Click);
            // 
            // btnChooseOne
            // 
            this.btnChooseOne.Location = new System.Drawing.Point(368, 208);
            this.btnChooseOne.Name = "btnChooseOne";
            this.btnChooseOne.Size = new System.Drawing.Size(40, 24);
            this.btnChooseOne.TabIndex = 14;
            this.btnChooseOne.Text = ">";
            this.btnChooseOne.Click += new System.EventHandler(this.btnChooseOne_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.lbxAssigned);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Right;
            this.groupBox4.Location = new System.Drawing.Point(440, 184);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(336, 261);
            this.groupBox4.TabIndex = 13;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "本次分配授权的操作员卡";
            // 
            // lbxAssigned
            // 
            this.lbxAssigned.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxAssigned.ItemHeight = 12;
            this.lbxAssigned.Items.AddRange(new object[] {
            ""});
            this.lbxAssigned.Location = new System.Drawing.Point(3, 17);
            this.lbxAssigned.Name = "lbxAssigned";
            this.lbxAssigned.ScrollAlwaysVisible = true;
            this.lbxAssigned.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxAssigned.Size = new System.Drawing.Size(330, 232);
            this.lbxAssigned.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lbxToAssign);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox3.Location = new System.Drawing.Point(0, 184);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(336, 261);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "待分配授权的操作员卡";
            // 
            // lbxToAssign
            // 
            this.lbxToAssign.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxToAssign.ItemHeight = 12;
            this.lbxToAssign.Location = new System.Drawing.Point(3, 17);
            this.lbxToAssign.Name = "lbxToAssign";
            this.lbxToAssign.ScrollAlwaysVisible = true;
            this.lbxToAssign.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxToAssign.Size = new System.Drawing.Size(330, 232);
            this.lbxToAssign.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox5);
            this.groupBox1.Controls.Add(this.btnSearch);
            this.groupBox1.Controls.Add(this.txtCOP_EMS_NO);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtEMS_NO);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.m_lvEmsList);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(776, 184);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "待分配手册";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.lbxHaveAuth);
            this.groupBox5.Location = new System.Drawing.Point(571, 0);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(205, 184);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "已发送分配授权的操作员卡";
            // 
            // lbxHaveAuth
            // 
            this.lbxHaveAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxHaveAuth.ItemHeight = 12;
            this.lbxHaveAuth.Location = new System.Drawing.Point(3, 17);
            this.lbxHaveAuth.Name = "lbxHaveAuth";
            this.lbxHaveAuth.ScrollAlwaysVisible = true;
            this.lbxHaveAuth.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxHaveAuth.Size = new System.Drawing.Size(199, 160);
            this.lbxHaveAuth.TabIndex = 0;
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(496, 16);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(56, 24);
            this.btnSearch.TabIndex = 7;
            this.btnSearch.Text = "查询";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // txtCOP_EMS_NO
            // 
            this.txtCOP_EMS_NO.Location = new System.Drawing.Point(328, 16);
            this.txtCOP_EMS_NO.Name = "txtCOP_EMS_NO";
            this.txtCOP_EMS_NO.Size = new System.Drawing.Size(152, 21);
            this.txtCOP_EMS_NO.TabIndex = 6;
            this.txtCOP_EMS_NO.Text = "";
            this.txtCOP_EMS_NO.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCOP_EMS_NO_KeyPress);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(248, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 16);
            this.label2.TabIndex = 5;
            this.label2.Text = "企业内部编号";
            // 
            // txtEMS_NO
            // 
            this.txtEMS_NO.Location = new System.Drawing.Point(87, 16);
            this.txtEMS_NO.Name = "txtEMS_NO";
            this.txtEMS_NO.Size = new System.Drawing.Size(144, 21);
            this.txtEMS_NO.TabIndex = 4;
            this.txtEMS_NO.Text = "";
            this.txtEMS_NO.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEMS_NO_KeyPress);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "备案手册编号";
            // 
            // m_lvEmsList
            // 
            this.m_lvEmsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader5,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader6,
            this.columnHeader7});
            this.m_lvEmsList.FullRowSelect = true;
            this.m_lvEmsList.GridLines = true;
            this.m_lvEmsList.HideSelection = false;
            this.m_lvEmsList.Location = new System.Drawing.Point(3, 45);
            this.m_lvEmsList.MultiSelect = false;
            this.m_lvEmsList.Name = "m_lvEmsList";
            this.m_lvEmsList.Size = new System.Drawing.Size(565, 136);
            this.m_lvEmsList.TabIndex = 2;
            this.m_lvEmsList.View = System.Windows.Forms.View.Details;
            this.m_lvEmsList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.m_lvEmsList_ColumnClick);
            this.m_lvEmsList.SelectedIndexChanged += new System.EventHandler(this.m_lvEmsList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "经营单位代码";
            this.columnHeader1.Width = 110;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "企业内部编号";
            this.columnHeader2.Width = 105;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "手册号";
            this.columnHeader5.Width = 105;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "业务类型";
            this.columnHeader3.Width = 80;
            //
            // columnHeader4
            // 
            this.columnHeader4.Text = "权限信息";
            this.columnHeader4.Width = 80;
            //
            // columnHeader6
            // 
            this.columnHeader6.Text = "是否授权报关行全部操作员";     
            this.columnHeader6.Width = 195; 
            //
            // columnHeader7
            // 
            this.columnHeader7.Text = "被授权企业海关代码";   
          
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnClose);
            this.groupBox2.Controls.Add(this.btnSendResult);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox2.Location = new System.Drawing.Point(0, 445);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(776, 48);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(701, 16);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(64, 24);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSendResult
            // 
            this.btnSendResult.Location = new System.Drawing.Point(549, 16);
            this.btnSendResult.Name = "btnSendResult";
            this.btnSendResult.Size = new System.Drawing.Size(144, 24);
            this.btnSendResult.TabIndex = 0;
            this.btnSendResult.Text = "发送委托关系授权信息";
            this.btnSendResult.Click += new System.EventHandler(this.btnSendResult_Click);
            // 
            // btnCopyHisAuth
            // 
            this.btnCopyHisAuth.Location = new System.Drawing.Point(352, 368);
            this.btnCopyHisAuth.Name = "btnCopyHisAuth";
            this.btnCopyHisAuth.Size = new System.Drawing.Size(64, 24);
            this.btnCopyHisAuth.TabIndex = 18;
            this.btnCopyHisAuth.Text = "复制历史分配方案";
            this.btnCopyHisAuth.Click += new System.EventHandler(this.btnCopyHisAuth_Click);
            // 
            // SetAgentFormNew
            // 
            this.AcceptButton = this.btnSendResult;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(776, 493);
            this.Controls.Add(this.btnCopyHisAuth);
            this.Controls.Add(this.btnCancelAll);
            this.Controls.Add(this.btnCancelOne);
            this.Controls.Add(this.btnChooseAll);
            this.Controls.Add(this.btnChooseOne);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(784, 520);
            this.MinimumSize = new System.Drawing.Size(784, 520);
            this.Name = "SetAgentFormNew";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "设置授权";
            this.Load += new System.EventHandler(this.SetAgentForm_Load);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);	
            //设置ListView的ListViewItemSorter属性为自定义类ListViewColumnSorter
            lvwColumnSorter=new ListViewColumnSorter();
            this.m_lvEmsList.ListViewItemSorter=lvwColumnSorter; 
		}
		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Null and an empty string keep the current global CA service and take the run
			// directory from the entry assembly.
			Application.Run(new SetAgentFormNew(null,""));  
		}

        /// <summary>
        /// 启动方式二 
        /// </summary>
        /// <param name="CAService"></param>
        /// <param name="SysPath">运行目录，为空时取入口程序集所在目录</param>
         public SetAgentFormNew(IEPortCA CAService, string SysPath)
         {
             // A null service leaves GlbVarible.CAService unchanged, and CheckPwd creates its own
             // CA object while that global is null.
             if (CAService != null)
             {
                 GlbVarible.CAService = CAService;
             }
             // Any non-empty path is stored as given; an empty path makes the code derive the
             // directory of the running executable.
             if (SysPath != "")
             {
                 GlbVarible.strLocalRunDir = SysPath;
             }
             else
             {

                 string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;   //得到当前运行程序集的文件路径
                 string tempPath = "";
                 // For "D:\run\tool.exe", the last backslash is at index 6 and Substring(0, 6)
                 // gives "D:\run"; a path with no backslash leaves the directory as "".
                 int iIndex = exePath.LastIndexOf("\\");
                 if (iIndex != -1)
                 {
                     tempPath = exePath.Substring(0, iIndex);
                 }
                 GlbVarible.strLocalRunDir = tempPath;
             }
             // Controls must exist before AtFirstLoad and LoadListViewData fill them. In the else
             // branch InitializeComponent is never called, so neither the designer controls nor
             // the Load handler exist.
             if (GlbVarible.IsPrivCard == true)    //  非企业法人卡显示错误界面
             {
                 InitializeComponent();
                 AtFirstLoad();
                 LoadListViewData();
             }
             else
             {              
                ErrorView();
             }

         }

         /// <summary>
         /// 启动方式一 对外接口
         /// </summary>
         /// <param name="Param"></param>
         public void InitForm(IInitParameter Param)
         {
             // Stores the caller's parameter object in m_objParam.
             m_objParam = Param;
         }

         /// <summary>
         /// 错误界面 
         /// </summary>
         private void ErrorView()
         {
             // Builds the message label and confirm button at run time and shrinks the form to a
             // fixed 360 by 120 dialog.
             this.Text = "系统提示";
             Label label = new Label();
             label.Text = "您没有权限访问该模块，如果要访问请用企业法人卡登录！";
             label.Left = 25;
             label.Top = 20;
             label.AutoSize = true;
             m_btnError = new Button();
             m_btnError.Text = "确定";
             m_btnError.Left = 140;
             m_btnError.Top = 50;
             m_btnError.FlatStyle = FlatStyle.System;
             m_btnError.Click += new System.EventHandler(m_btnError_Click);

             this.FormBorderStyle = FormBorderStyle.FixedDialog;
             this.MaximizeBox = false;
             this.MinimizeBox = false;
             this.Width = 360;
             this.Height = 120;
             this.Controls.Add(label);
             this.Controls.Add(m_btnError);
         }

         private void m_btnError_Click(object sender, EventArgs e)
         {
             // Dispose closes the form and releases its controls.
             this.Dispose();
         }

		private void SetAgentForm_Load(object sender, EventArgs e)
		{
			try
			{
				// InitializeAgent handles its own setup failure with the configuration dialog;
				// this empty catch absorbs anything thrown outside that handling.
				InitializeAgent();
			}
			catch
			{
			}

			if (CheckPwd(GlbVarible.CardPwd))
			{
			}
		}

		/// <summary>
		/// Recreates processor and updateDao. On failure it warns, opens the configuration form and
		/// recurses on OK, so each failed retry opens the dialog again. Cancel leaves updateDao at
		/// whatever value it held before.
		/// </summary>
		private void InitializeAgent()
		{
			// 创建新数据访问对象
			try
			{
				if (processor != null)
				{
					processor = null;
				}
				processor = new AgentProcessor();
				updateDao = new UpdateDao(GlbVarible.dbConnstr);
			}
			catch
			{
				MessageBox.Show("数据库连接或者WebService不可用，请重新配置！", "警告",MessageBoxButtons.OK,MessageBoxIcon.Warning );

				CfgParamForm cfgParamForm = new CfgParamForm();
				if (cfgParamForm.ShowDialog() == DialogResult.OK)
				{
					processor = null;
					InitializeAgent();
				}
			}
		}

		/// <summary>
		/// 装载ListView数据
		/// </summary>
		private void LoadListViewData()
		{
			// A null updateDao means the database setup failed, so the list view is left as it is.
			if (updateDao == null	)
			{
				return;
			}
			m_lvEmsList.Items.Clear();
			updateDao.QryForOperIcInfo();
			// Subitem order trade_code, cop_ems_no, ems_no, biz_type, auth_code, ALL_OPERATOR,
			// synonym_code gives indices 0 to 6. FillListBox and DoSaveToDb read columns by these
			// indices, and btnSearch_Click must build rows in the same order.
			for (int i=0;i<m_dtCorpIcInfo.Rows.Count;i++)
			{
				DataRow dr=m_dtCorpIcInfo.Rows [i];
				string[] subitems ={dr["trade_code"].ToString(),dr["cop_ems_no"].ToString(),dr["ems_no"].ToString(),
									  dr["biz_type"].ToString(),dr["auth_code"].ToString(),dr["ALL_OPERATOR"].ToString(),dr["synonym_code"].ToString()};
                 ListViewItem lsi=new ListViewItem(subitems); 
				m_lvEmsList.Items.Add(lsi);
			}
		}
         /// <summary>
         /// 检查卡的合法性
         /// </summary>
         /// <param name="pwd"></param>
         /// <returns></returns>
		private bool CheckPwd(string pwd)
		{
			// Uses the injected CA service when one is set and otherwise a locally created CA
			// object. Init comes before the request and release runs in finally. Any exception,
			// including one from Init, is shown and yields false.
			com.obvolor.eportca.Result eResult;
            try
            {
                if (GlbVarible.CAService==null)
                {
                    com.obvolor.eportca.EPortCA EPortCa = new com.obvolor.eportca.EPortCA();//注册监听器
                    EPortCa.Init();

                    // The password is checked through the CA link with a VERIFYPASSWD request, and
                    // the link is released right after the call, even when it throws.
                    try
                    {
                        eResult = EPortCa.AchieveCALink(new string[] { "VERIFYPASSWD", pwd });
                    }
                    finally
                    {
                        EPortCa.release();
                    }
                }
                else
                {
                    IEPortCA CAService = GlbVarible.CAService;  //引用提供的接口
                    CAService.Init();    //注册监听器
                    try
                    {
                        eResult = CAService.AchieveCALink(new string[] { "VERIFYPASSWD", pwd });
                    }
                    finally
                    {
                        CAService.release();  //释放接口
                    }
                }
                // The verification outcome is the success flag of the CA reply.
                return eResult.blnSucced;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                return false;
            }
		}
        /// <summary>
         /// 加载数据
        /// </summary>
        private void AtFirstLoad()
        {
            // 创建新数据访问对象
            try
            {
                // Uses the same configure-and-retry loop as InitializeAgent. The second block
                // loads both cached tables only when updateDao was created.
                if (processor != null) 
                {
                    processor = null; 
                }                
                processor = new AgentProcessor();
                updateDao = new UpdateDao(GlbVarible.dbConnstr);   //  操作数据库
            }
            catch
            {
                MessageBox.Show("数据库连接或者WebService不可用，请重新配置！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                CfgParamForm cfgParamForm = new CfgParamForm();
                if (cfgParamForm.ShowDialog() == DialogResult.OK)
                {
                    processor = null;
                    this.AtFirstLoad();
                }
            }
            try
            {
                if (updateDao != null)
                {
                    DataSet dsm = new DataSet();
                    updateDao.QryForCorpIcInfo(dsm);
                    // Assumes the query fills at least one table into the data set; an empty set
                    // throws here and the catch below shows the message.
                    m_dtCorpIcInfo = dsm.Tables[0];
                    DataSet ds2 = updateDao.QryForOperIcInfo("");

                    m_dtOperIcInfo = ds2.Tables[0];
                    // Clone copies the schema without rows; the Clear keeps the table empty.
                    m_dtAddOperIcInfo = m_dtOperIcInfo.Clone();
                    m_dtAddOperIcInfo.Rows.Clear();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }    
         /// <summary>
        /// 绑定数据滚动列表框
         /// </summary>
        private void FillListBox()   //显示  哪些已经授权  哪些没有
		{
			// Fills the lists only while the list view itself has focus and a focused row;
			// otherwise it returns with strCOP_EMS_NO left as "" and the lists as the caller
			// cleared them.
			try
			{
                strCOP_EMS_NO = "";
                if (m_lvEmsList.Focused)
                {
                    if (m_lvEmsList.FocusedItem != null)
                    {
                        // Column 1 holds cop_ems_no, as laid out by LoadListViewData.
                        strCOP_EMS_NO = m_lvEmsList.FocusedItem.SubItems[1].Text;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
				DataTable dtQ;
				dtQ = updateDao.QryForIcCardInfo().Tables[0];
				for (int i=0;i<dtQ.Rows.Count;i++)
				{
					string strCardCode = dtQ.Rows[i]["card_code"].ToString();
					// Quotes are doubled so a code such as a'b becomes a''b inside the Select
					// literal. A nonzero count means this card already has an assignment for this
					// manual.
					int iRows = m_dtOperIcInfo.Select(" card_code='"+EscapeQuote(strCardCode)+"' and cop_ems_no ='"+EscapeQuote(strCOP_EMS_NO)+"'").Length;
					if (iRows != 0)
					{
						lbxHaveAuth.Items.Add(strCardCode);
					}
					// Every card is added to lbxToAssign, including cards also listed in
					// lbxHaveAuth.
					lbxToAssign.Items.Add(strCardCode);
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message);
			}
		}                  
 

        //**********************************   界面事件

        private void m_lvEmsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when a selection is cleared, so the FocusedItem
            // check keeps those events from refilling the lists.
            if (m_lvEmsList.FocusedItem != null)
            {
                if (iHasChanged != 0)
                {
                    // 切换焦点，非确定授权先不保存
                    DialogResult result = MessageBox.Show("是否保存？", "授权信息已更改", MessageBoxButtons.YesNoCancel);
                    // Yes saves and sends for the manual at iFocusIndex, which is still the old
                    // one because iFocusIndex is only updated below, then fills the lists anew.
                    if (result == DialogResult.Yes)
                    {
                        iHasChanged = 0;
                        DoSaveToDb();
                        Send();
                        lbxToAssign.Items.Clear();
                        lbxAssigned.Items.Clear();
                        lbxHaveAuth.Items.Clear();
                        FillListBox();
                    }
                    else if (result == DialogResult.No)
                    {
                        lbxToAssign.Items.Clear();
                        lbxAssigned.Items.Clear();
                        lbxHaveAuth.Items.Clear();
                        FillListBox();
                        iHasChanged = 0;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        // Cancel moves only the focus mark back to the previous row and returns
                        // before iFocusIndex changes. The lists keep the earlier manual's pending
                        // moves and iHasChanged stays nonzero.
                        m_lvEmsList.Items[iFocusIndex].Focused = true;
                        return;
                    }
                }
                else
                {
                    lbxToAssign.Items.Clear();
                    lbxAssigned.Items.Clear();
                    lbxHaveAuth.Items.Clear();                
                    FillListBox();
                }
                // Stored only after the lists are refilled, so the next prompt saves for this
                // manual; a column sort remaps it to the row's new position.
                iFocusIndex = m_lvEmsList.FocusedItem.Index;
            }
        }

        /// <summary>
         /// 授权按钮
        /// </summary>
        private void btnChooseOne_Click(object sender, EventArgs e)
        {
            // Selected items are collected into al first and removed afterwards, because removing
            // while indexing SelectedItems would shift that collection during the loop.
            if (lbxToAssign.SelectedItems.Count != 0)
            {
                ArrayList al = new ArrayList(lbxToAssign.SelectedItems.Count);
                for (int i = 0; i < lbxToAssign.SelectedItems.Count; i++)
                {
                    lbxAssigned.Items.Add(lbxToAssign.SelectedItems[i]);
                    al.Add(lbxToAssign.SelectedItems[i]);
                }

                for (int i = 0; i < al.Count; i++)
                {
                    lbxToAssign.Items.Remove(al[i]);
                }
                iHasChanged++;
            }
            else
            {
                MessageBox.Show("请选择需要授权的卡号！");
            }
        }

        private void btnChooseAll_Click(object sender, EventArgs e)
        {
            // Moves every pending card at once. The counter rises even when the list was empty, so
            // a later manual switch still prompts.
            for (int i = 0; i < lbxToAssign.Items.Count; i++)
            {
                lbxAssigned.Items.Add(lbxToAssign.Items[i]);
            }
            lbxToAssign.Items.Clear();
            iHasChanged++;
        }
       /// <summary>
        /// 取消授权
       /// </summary>
        private void btnCancelOne_Click(object sender, EventArgs e)
        {
            if (lbxAssigned.SelectedItems.Count != 0)
            {
                // Mirrors btnChooseOne_Click in the other direction, buffering the selection in al
                // before removing it.
                ArrayList al = new ArrayList(lbxAssigned.SelectedItems.Count);
                for (int i = 0; i < lbxAssigned.SelectedItems.Count; i++)
                {
                    lbxToAssign.Items.Add(lbxAssigned.SelectedItems[i]);
                    al.Add(lbxAssigned.SelectedItems[i]);
                }

                for (int i = 0; i < al.Count; i++)
                {
                    lbxAssigned.Items.Remove(al[i]);
                }
                iHasChanged++;
            }
            else
            {
                MessageBox.Show("请选择需要授权的卡号！");
            }
        }

        private void btnCancelAll_Click(object sender, EventArgs e)
        {
            // Returns every assigned card to the pending list and counts this as a change even
            // when nothing moved.
            for (int i = 0; i < lbxAssigned.Items.Count; i++)
            {
                lbxToAssign.Items.Add(lbxAssigned.Items[i]);
            }
            lbxAssigned.Items.Clear();
            iHasChanged++;
        }

        /// <summary>
        /// 转义单引号
        /// </summary>
        private static string EscapeQuote(string value)
        {
            // Doubles single quotes for use inside quoted literals, for example "a'b" becomes
            // "a''b". Null passes through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

         /// <summary>
         /// 保存本次分配的授权信息到数据库，并删除对应的取消授权记录
         /// </summary>
        private void DoSaveToDb()
        {
            // Each assigned card whose text matches no entry in lbxHaveAuth adds two statements:
            // an insert with DEAL_FLAG '1' and ALL_OPERATOR '0', and a delete of that card's row
            // for this manual in OperDelIcInfo. For example, three assigned cards with one already
            // authorized give four statements. Cards in both lists give none.
            ArrayList arr = new ArrayList();
            string strExecSql = "";
            for (int i = 0; i < lbxAssigned.Items.Count; i++)
            {
                bool bIsNew = true;
                for (int j = 0; j < lbxHaveAuth.Items.Count; j++)
                {
                    if (lbxAssigned.Items[i].ToString() == lbxHaveAuth.Items[j].ToString())
                    {
                        bIsNew = false;
                        break;
                    }
                }
                if (bIsNew)
                {
                    // Values come from the row at iFocusIndex: subitem 3 biz_type, 0 trade_code, 1
                    // cop_ems_no, 2 ems_no, 6 synonym_code, 4 auth_code.
                    strExecSql = "insert into OperIcInfo (biz_type, trade_code, cop_ems_no, ems_no, synonym_code, auth_code, card_code,DEAL_FLAG,ALL_OPERATOR)" +
                        " VALUES('" + EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[3].Text) + "','" +
                        EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[0].Text) + "','" +
                        EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[1].Text) + "','" +
                        EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[2].Text) + "','" +
                        EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[6].Text) + "','" +
                        EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[4].Text) + "','" +
                        EscapeQuote(lbxAssigned.Items[i].ToString()) + "','1','0')";
                    arr.Add(strExecSql);

                    strExecSql = "Delete from OperDelIcInfo WHERE cop_ems_no = '" + EscapeQuote(strCOP_EMS_NO) + "' and card_code='" + EscapeQuote(lbxAssigned.Items[i].ToString()) + "' and ems_no='" + EscapeQuote(m_lvEmsList.Items[iFocusIndex].SubItems[2].Text) + "'";
                    arr.Add(strExecSql);
                }
            }
            // Converts the collected statements to the string array expected by Update. When no
            // card is new the array is empty.
            string[] strAddArr = new string[arr.Count];
            for (int i = 0; i < arr.Count; i++)    
            {
                strAddArr[i] = arr[i].ToString();
            }
            updateDao.Update(strAddArr, true);
            // Reloads both cached tables so a later FillListBox or refill sees the rows just
            // written.
            DataSet dsm = new DataSet();
            updateDao.QryForCorpIcInfo(dsm);
            m_dtCorpIcInfo = dsm.Tables[0];
            DataSet ds2 = updateDao.QryForOperIcInfo("");
            m_dtOperIcInfo = ds2.Tables[0];
            m_dtAddOperIcInfo = m_dtOperIcInfo.Clone();
            m_dtAddOperIcInfo.Rows.Clear();
            iHasChanged = 0;
        }
         /// <summary>
         /// 发送     同时保存到数据库
         /// </summary>
        private void btnSendResult_Click(object sender, EventArgs e)
        {
            // The wait cursor is restored in finally on every exit path, including the early
            // returns and a failure.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Only checks that some row is selected; the save itself writes for the row at
                // iFocusIndex.
                if (m_lvEmsList.SelectedItems.Count == 0)
                {
                    MessageBox.Show("没有选择手册！");
                    return;
                }
                if (lbxAssigned.Items.Count == 0)
                {
                    MessageBox.Show("没有设置授权任何卡号！");
                    return;
                }

                // Saves before sending, then rebuilds the three lists the same way FillListBox
                // does but without its focus check, filtering by the strCOP_EMS_NO of the last
                // fill.
                DoSaveToDb();
                Send();
                lbxToAssign.Items.Clear();
                lbxAssigned.Items.Clear();
                lbxHaveAuth.Items.Clear();
                DataTable dtQ;
                dtQ = updateDao.QryForIcCardInfo().Tables[0];
                for (int i = 0; i < dtQ.Rows.Count; i++)
                {
                    string strCardCode = dtQ.Rows[i]["card_code"].ToString();
                    int iRows = m_dtOperIcInfo.Select(" card_code='" + EscapeQuote(strCardCode) + "' and cop_ems_no ='" + EscapeQuote(strCOP_EMS_NO) + "'").Length;
                    if (iRows != 0)  // 如果等于0，说明没有被授权；不等于0表示被授权了
                    {
                        lbxHaveAuth.Items.Add(strCardCode);
                    }
                    lbxToAssign.Items.Add(strCardCode);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("发送失败！" + exp.Message, "结果", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Sends the manual's internal number through AgentSendRecv. Non-privileged cards return
        /// without sending. Failures are reported here and not rethrown, so callers continue with
        /// their refill. Each success increments the global send counter.
        /// </summary>
        private void Send()
        {
            if (!GlbVarible.IsPrivCard)
            {
                return;
            }
            try
            {
                AgentSendRecv send = new AgentSendRecv();
                send.SendMessage(strCOP_EMS_NO);
                MessageBox.Show("发送成功！", "结果", MessageBoxButtons.OK, MessageBoxIcon.Information);
                GlbVarible.iCountSendToWebService = GlbVarible.iCountSendToWebService + 1;
            }
            catch (Exception exp)
            {
                MessageBox.Show("发送失败！" + exp.Message, "结果", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Filters the cached m_dtCorpIcInfo in memory rather than querying the database. Empty
        /// boxes give '%%', which matches every row, and "123" would match an ems_no such as
        /// "A1234".
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            string strEmsNo = txtEMS_NO.Text.Trim();
            string strCopEmsNo = txtCOP_EMS_NO.Text.Trim();
            if (updateDao == null)
            {
                return;
            }
            m_lvEmsList.Items.Clear();

            DataRow[] drs = m_dtCorpIcInfo.Select("ems_no like '%" + EscapeQuote(strEmsNo) + "%' and cop_ems_no like '%" + EscapeQuote(strCopEmsNo) + "%'");
            foreach (DataRow dr in drs)
            {
                // Builds the subitems in the same column order as LoadListViewData so the
                // index-based reads elsewhere still line up.
                string[] subitems ={dr["trade_code"].ToString(), dr["cop_ems_no"].ToString(), dr["ems_no"].ToString(),
                                  dr["biz_type"].ToString(),dr["auth_code"].ToString(),dr["ALL_OPERATOR"].ToString(),dr["synonym_code"].ToString()};
                ListViewItem lsi = new ListViewItem(subitems);
                m_lvEmsList.Items.Add(lsi);
            }
        }

        /// <summary>
        /// Each previously authorized card that is not yet in lbxAssigned is added there and
        /// removed from lbxToAssign; the counter rises once per click.
        /// </summary>
        private void btnCopyHisAuth_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lbxHaveAuth.Items.Count; i++)
            {
                bool bIsInsert = true;
                for (int j = 0; j < lbxAssigned.Items.Count; j++)
                {
                    if (lbxAssigned.Items[j] == lbxHaveAuth.Items[i])
                    {
                        bIsInsert = false;
                        break;
                    }
                }
                if (bIsInsert)
                {
                    lbxAssigned.Items.Add(lbxHaveAuth.Items[i]);
                    lbxToAssign.Items.Remove(lbxHaveAuth.Items[i]);
                }
            }
            iHasChanged++;
        }

        /// <summary>
        /// Sets Handled only for a typed single quote, so that key is rejected and every other
        /// character is accepted.
        /// </summary>
        private void txtEMS_NO_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
            if (e.KeyChar != '\'')
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Rejects typed single quotes in the same way as the manual-number box.
        /// </summary>
        private void txtCOP_EMS_NO_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
            if (e.KeyChar != '\'')
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// 排序
        /// </summary>
        private void m_lvEmsList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the current sort column flips the order between ascending and descending,
            // and clicking another column sorts it ascending.
            try
            {
                //点击标题进行排序
                this.m_lvEmsList.ListViewItemSorter = lvwColumnSorter;
                if (e.Column == lvwColumnSorter.SortColumn)
                {
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                    {
                        lvwColumnSorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        lvwColumnSorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    lvwColumnSorter.SortColumn = e.Column;
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
                // Sorting reorders the rows, so iFocusIndex follows its manual to the new row.
                ListViewItem focusItem = iFocusIndex < m_lvEmsList.Items.Count ? m_lvEmsList.Items[iFocusIndex] : null;
                m_lvEmsList.Sort();
                // When iFocusIndex was outside the item range, no item is tracked and the index is
                // left unchanged.
                iFocusIndex = focusItem == null ? iFocusIndex : focusItem.Index;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
	}
}
