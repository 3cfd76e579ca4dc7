/*
 * Builds a Windows form for withdrawing operator IC cards from a manual's authorization, or a
 * short notice when GlbVarible.IsPrivCard is false. At construction AtFirstLoad caches the manual
 * table and the existing delete records, and LoadListViewData shows the manuals. Selecting a
 * manual calls FillListBox, which lists its cards and marks those that already have delete
 * records. The arrow buttons move cards between the pending list and the deletion list, and each
 * move raises iHasChanged. DoSaveToDb then Send write and send the deletion for the manual held in
 * strCOP_EMS_NO and the list row at iFocusIndex, and DoSaveToDb reloads the cached tables.
 */
using System;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Reflection;

using com.obvolor.eportca;
using com.obvolor.eportca.interfacedefination;
using com.obvolor.cusdeci.common.interfacedefination;
using com.obvolor.qpauth.bll;
using com.obvolor.qpauth.dao;

namespace com.obvolor.qpauth.view
{
	/// <summary>
	/// DelAgentForm 的摘要说明。
	/// </summary>
	public class DelAgentFormNew : System.Windows.Forms.Form
	{
		/// <summary>
		/// 初始化参数
		/// </summary>
		private IInitParameter m_objParam;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private AgentProcessor processor = null;//处理
		private UpdateDao updateDao = null;//访问数据库
		/// <summary>
		/// Manual rows behind m_lvEmsList, loaded by AtFirstLoad and reloaded after each save;
		/// btnSearch_Click filters this table in memory.
		/// </summary>
		private DataTable m_dtCorpIcInfo=null;
		/// <summary>
		/// Existing OperDelIcInfo rows; FillListBox and btnSendResult_Click look up card_code plus
		/// cop_ems_no here to fill lbxHaveAuth.
		/// </summary>
		private DataTable m_dtOperDelIcInfo=null;
		/// <summary>
		/// Empty copy of the OperDelIcInfo columns, rebuilt after each load or save.
		/// </summary>
		private DataTable m_dtAddOperIcInfo=null;

		private System.Windows.Forms.Button m_btnError = null;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView m_lvEmsList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button btnSendResult;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ListBox lbxToAssign;
		private System.Windows.Forms.ListBox lbxAssigned;
		private System.Windows.Forms.Button btnChooseOne;
		private System.Windows.Forms.Button btnChooseAll;
		private System.Windows.Forms.Button btnCancelOne;
		private System.Windows.Forms.Button btnCancelAll;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtEMS_NO;
		private System.Windows.Forms.TextBox txtCOP_EMS_NO;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ListBox lbxHaveAuth;
		private System.Windows.Forms.Button btnCopyHisAuth;
		private ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();

		/// <summary>
		/// Internal number of the manual whose cards are shown; DoSaveToDb and Send act on it, so
		/// it must be set by FillListBox before either runs.
		/// </summary>
		private string strCOP_EMS_NO="";

		//判断是否改变显示信息
		private int iHasChanged=0;
		/// <summary>
		/// Index of the manual row that DoSaveToDb reads its column values from;
		/// m_lvEmsList_ColumnClick keeps it on the same item after a sort.
		/// </summary>
		private int iFocusIndex=0;
		private int iToRow=0;

		/// <summary>
		/// Designer变量
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DelAgentFormNew(IEPortCA CAService, string SysPath)
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			if (CAService != null)
			{
				// A null CAService leaves any service already held in GlbVarible in place.
				GlbVarible.CAService = CAService;
			}
			if (SysPath != "")
			{
				GlbVarible.strLocalRunDir = SysPath;
			}
			else
			{
				// With no path given, the run directory is the entry assembly's folder:
				// "D:\tools\run.exe" is cut at the last backslash to "D:\tools", and a path with
				// no backslash gives "".
				string AppPath = Assembly.GetEntryAssembly().Location;
				string locationPath = "";
				int	 i = AppPath.LastIndexOf(@"\"); 
				if(i!= -1)
				{
					locationPath = AppPath.Substring(0, i);
				}
				GlbVarible.strLocalRunDir = locationPath;
			}
			
			// Only here are the controls and the Load handler wired; in the other branch the form
			// holds just the notice built by ErrorView.
			if(GlbVarible.IsPrivCard)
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
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法
		/// </summary>
		private void InitializeComponent()
		{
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
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lbxToAssign = new System.Windows.Forms.ListBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lbxAssigned = new System.Windows.Forms.ListBox();
			this.btnChooseOne = new System.Windows.Forms.Button();
			this.btnChooseAll = new System.Windows.Forms.Button();
			this.btnCancelOne = new System.Windows.Forms.Button();
			this.btnCancelAll = new System.Windows.Forms.Button();
			this.btnCopyHisAuth = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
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
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "手册查询";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.lbxHaveAuth);
			this.groupBox5.Location = new System.Drawing.Point(568, 0);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(200, 184);
			this.groupBox5.TabIndex = 9;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "已发送删除授权的操作员卡";
			// 
			// lbxHaveAuth
			// 
			this.lbxHaveAuth.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxHaveAuth.ItemHeight = 12;
			this.lbxHaveAuth.Location = new System.Drawing.Point(3, 17);
			this.lbxHaveAuth.Name = "lbxHaveAuth";
			this.lbxHaveAuth.ScrollAlwaysVisible = true;
			this.lbxHaveAuth.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbxHaveAuth.Size = new System.Drawing.Size(194, 160);
			this.lbxHaveAuth.TabIndex = 0;
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(504, 16);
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
			this.txtEMS_NO.Location = new System.Drawing.Point(90, 16);
			this.txtEMS_NO.Name = "txtEMS_NO";
			this.txtEMS_NO.Size = new System.Drawing.Size(144, 21);
			this.txtEMS_NO.TabIndex = 4;
			this.txtEMS_NO.Text = "";
			this.txtEMS_NO.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEMS_NO_KeyPress);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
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
			this.m_lvEmsList.Location = new System.Drawing.Point(3, 45);
			this.m_lvEmsList.MultiSelect = false;
			this.m_lvEmsList.Name = "m_lvEmsList";
			this.m_lvEmsList.Size = new System.Drawing.Size(557, 136);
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
			this.groupBox2.TabIndex = 3;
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
			this.btnSendResult.Text = "发送委托关系删除信息";
			this.btnSendResult.Click += new System.EventHandler(this.btnSendResult_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.lbxToAssign);
			this.groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
			this.groupBox3.Location = new System.Drawing.Point(0, 184);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(336, 261);
			this.groupBox3.TabIndex = 4;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "待删除授权的操作员卡";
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
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.lbxAssigned);
			this.groupBox4.Dock = System.Windows.Forms.DockStyle.Right;
			this.groupBox4.Location = new System.Drawing.Point(440, 184);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(336, 261);
			this.groupBox4.TabIndex = 5;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "本次删除授权的操作员卡";
			// 
			// lbxAssigned
			// 
			this.lbxAssigned.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxAssigned.ItemHeight = 12;
			this.lbxAssigned.Location = new System.Drawing.Point(3, 17);
			this.lbxAssigned.Name = "lbxAssigned";
			this.lbxAssigned.ScrollAlwaysVisible = true;
			this.lbxAssigned.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbxAssigned.Size = new System.Drawing.Size(330, 232);
			this.lbxAssigned.TabIndex = 0;
			// 
			// btnChooseOne
			// 
			this.btnChooseOne.Location = new System.Drawing.Point(368, 208);
			this.btnChooseOne.Name = "btnChooseOne";
			this.btnChooseOne.Size = new System.Drawing.Size(40, 24);
			this.btnChooseOne.TabIndex = 6;
			this.btnChooseOne.Text = ">";
			this.btnChooseOne.Click += new System.EventHandler(this.btnChooseOne_Click);
			// 
			// btnChooseAll
			// 
			this.btnChooseAll.Location = new System.Drawing.Point(368, 240);
			this.btnChooseAll.Name = "btnChooseAll";
			this.btnChooseAll.Size = new System.Drawing.Size(40, 24);
			this.btnChooseAll.TabIndex = 7;
			this.btnChooseAll.Text = ">>";
			this.btnChooseAll.Click += new System.EventHandler(this.btnChooseAll_Click);
			// 
			// btnCancelOne
			// 
			this.btnCancelOne.Location = new System.Drawing.Point(368, 280);
			this.btnCancelOne.Name = "btnCancelOne";
			this.btnCancelOne.Size = new System.Drawing.Size(40, 24);
			this.btnCancelOne.TabIndex = 8;
			this.btnCancelOne.Text = "<";
			this.btnCancelOne.Click += new System.EventHandler(this.btnCancelOne_Click);
			// 
			// btnCancelAll
			// 
			this.btnCancelAll.Location = new System.Drawing.Point(368, 312);
			this.btnCancelAll.Name = "btnCancelAll";
			this.btnCancelAll.Size = new System.Drawing.Size(40, 24);
			this.btnCancelAll.TabIndex = 9;
			this.btnCancelAll.Text = "<<";
			this.btnCancelAll.Click += new System.EventHandler(this.btnCancelAll_Click);
			// 
			// btnCopyHisAuth
			// 
			this.btnCopyHisAuth.Location = new System.Drawing.Point(356, 368);
			this.btnCopyHisAuth.Name = "btnCopyHisAuth";
			this.btnCopyHisAuth.Size = new System.Drawing.Size(64, 24);
			this.btnCopyHisAuth.TabIndex = 19;
			this.btnCopyHisAuth.Text = "复制历史分配方案";
			this.btnCopyHisAuth.Click += new System.EventHandler(this.btnCopyHisAuth_Click);
			// 
			// DelAgentFormNew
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
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(784, 520);
			this.MinimumSize = new System.Drawing.Size(784, 520);
			this.Name = "DelAgentFormNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "删除授权信息";
			this.Load += new System.EventHandler(this.DelAgentForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.ResumeLayout(false);

			lvwColumnSorter = new ListViewColumnSorter();
			this.m_lvEmsList.ListViewItemSorter = lvwColumnSorter;
		}
		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new SetAgentFormNew(null, ""));
		}

		/// <summary>
		/// 初始化Form
		/// </summary>
		/// <param name="Param"></param>
		public void InitForm(IInitParameter Param)
		{
			m_objParam = Param;
		}
		
		/// <summary>
		/// 如果没有权限访问该控件的法人卡的访问接口
		/// </summary>
		private void ErrorView()
		{
			// Resizes the form to a fixed 360 by 120 dialog with one message and one button that
			// disposes the form.
			this.Text = "系统提示";
			Label lblRoot = new Label();
			lblRoot.Text = "您没有权限访问该模块，如果要访问请用企业法人卡登录！";
			lblRoot.Left = 25;
			lblRoot.Top = 20;			
			lblRoot.AutoSize = true;

			m_btnError = new Button();
			m_btnError.Text = "确定";
			m_btnError.Left = 140;
			m_btnError.Top = 50;
			m_btnError.FlatStyle = FlatStyle.System;
			m_btnError.Click += new System.EventHandler(this.m_btnError_Click);

			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;

			this.Width = 360;
			this.Height = 120;
			this.Controls.Add(lblRoot);
			this.Controls.Add(m_btnError);
		}

		private void m_btnError_Click(object sender, System.EventArgs e)
		{
			this.Dispose();
			return;
		}

		/// <summary>
		/// On a connection error, offers CfgParamForm and retries by recursion each time the user
		/// presses OK, so it ends only on success or on any other dialog result.
		/// </summary>
		private void InitializeAgent()
		{
			//初始化数据库值
			try
			{						
				//打开数据库连接，初始化AgentProcessor，初始化UpdateDao
				if (processor != null )
					processor = null;
				processor = new AgentProcessor();
				updateDao = new UpdateDao(GlbVarible.dbConnstr);

			}
			catch
			{
				//当连接错误，提示客户重新配置参数			
				MessageBox.Show( "数据库连接或者WebService不可用，请重新配置！", "警告",MessageBoxButtons.OK ,MessageBoxIcon.Warning);
				CfgParamForm cfgparam = new CfgParamForm();
				if ( cfgparam.ShowDialog() == DialogResult.OK) 
				{
					processor = null;
					InitializeAgent();
				}
			}
		}

		//初始加载企业清单数据
		private void LoadListViewData()
		{
			// Needs AtFirstLoad to have set m_dtCorpIcInfo; each of its rows becomes one list item
			// with seven columns in the order of the headers.
			if (updateDao == null) 
				return;
			m_lvEmsList.Items.Clear();
			updateDao.QryForOperDelIcInfo();
			for (int index = 0; index < m_dtCorpIcInfo.Rows.Count; index ++)
			{
				DataRow myRow = m_dtCorpIcInfo.Rows[index];
				string[] str = new string[7];
				str[0]=myRow["trade_code"].ToString();
				str[1]=myRow["cop_ems_no"].ToString();
				str[2]=myRow["ems_no"].ToString();
				str[3]=myRow["biz_type"].ToString();
				str[4]=myRow["auth_code"].ToString();
				str[5]=myRow["ALL_OPERATOR"].ToString();
				str[6]=myRow["synonym_code"].ToString();
				
				ListViewItem lvItem = new ListViewItem(str);
				m_lvEmsList.Items.Add(lvItem);
			}
		}

		private bool CheckPwd(string pwd)
		{
			// Verifies the card password through GlbVarible.CAService when set, otherwise through
			// a new EPortCA; release runs in finally so the link is freed even when AchieveCALink
			// throws, and any exception is shown and yields false.
			bool bResult;
			try
			{
				Result resultRead;
				if ( GlbVarible.CAService == null )
				{
					//对口岸用户卡密码进行验证
					EPortCA myEPortCA = new EPortCA();
					myEPortCA.Init();//初始化动态规格库
					try
					{
						resultRead = myEPortCA.AchieveCALink("VERIFYPASSWD",pwd);//VERIFYPASSWD
					}
					finally
					{
						myEPortCA.release();
					}
				
				}
				else
				{
					IEPortCA CAInterface;

					CAInterface = GlbVarible.CAService; 
					CAInterface.Init();
					try
					{
						resultRead = CAInterface.AchieveCALink("VERIFYPASSWD", pwd);//VERIFYPASSWD
					}
					finally
					{
						CAInterface.release();
					}
				}

				bResult = resultRead.blnSucced;
			}
			catch(System.Exception oe)
			{
				System.Windows.Forms.MessageBox.Show(oe.Message);
				bResult = false;
			}

			return bResult;
		}

		/// <summary>
		/// Same connection and retry logic as InitializeAgent, followed by the first load of the
		/// cached tables; if updateDao is still null after the retries the tables stay null.
		/// </summary>
		private void AtFirstLoad()
		{
			//初始化数据库值
			try
			{						
				//打开数据库连接，初始化AgentProcessor，初始化UpdateDao
				if (processor != null )
					processor = null;
				processor = new AgentProcessor();
				updateDao = new UpdateDao(GlbVarible.dbConnstr);

			}
			catch
			{
				//当连接错误，提示客户重新配置参数			
				MessageBox.Show( "数据库连接或者WebService不可用，请重新配置！", "警告",MessageBoxButtons.OK ,MessageBoxIcon.Warning);
				CfgParamForm cfgparam = new CfgParamForm();
				if ( cfgparam.ShowDialog() == DialogResult.OK) 
				{
					processor = null;
					AtFirstLoad();
				}
			}
			//初始化ListView
			try
			{
				if (updateDao!=null)
				{
					DataSet dsTemp = new DataSet();
					updateDao.QryForCorpIcInfo(dsTemp);
					m_dtCorpIcInfo = dsTemp.Tables[0];

					//企业删除了操作员IC卡
					DataSet dsDel = updateDao.QryForOperDelIcInfo("");
					m_dtOperDelIcInfo = dsDel.Tables[0];
					// Clone copies the columns only, so this table starts empty.
					m_dtAddOperIcInfo = m_dtOperDelIcInfo.Clone();
					m_dtAddOperIcInfo.Rows.Clear();
				}
			}
			catch(Exception oe)
			{
				MessageBox.Show(oe.Message);
			}
		}

		/// <summary>
		/// Every card from QryForIcCardInfo goes into lbxToAssign; a card with a delete record for
		/// this manual also goes into lbxHaveAuth. Example: card "A" with a row card_code='A' and
		/// the selected cop_ems_no appears in both lists.
		/// </summary>
		private void FillListBox()
		{
			//数据库连接
			try
			{
				strCOP_EMS_NO = "";
				// When the list view is not focused, strCOP_EMS_NO stays "" and the lookup matches
				// only records with an empty cop_ems_no.
				if (m_lvEmsList.Focused)
				{
					if (m_lvEmsList.FocusedItem != null)
					{
						strCOP_EMS_NO = m_lvEmsList.FocusedItem.SubItems[1].Text;
					}
					else
						return;
				}
				DataTable dt = updateDao.QryForIcCardInfo().Tables[0];
				for (int index=0;index<dt.Rows.Count;index++)
				{
					string strCardCode = dt.Rows[index]["card_code"].ToString();
					// SqlValue doubles quotes so a card code or manual number containing an
					// apostrophe does not break the DataTable filter.
					int iSelectLength = m_dtOperDelIcInfo.Select("card_code='"+ SqlValue(strCardCode) + "' and cop_ems_no ='"+ SqlValue(strCOP_EMS_NO) +"'").Length;
					//用来保存操作员是否授权卡给报关行
					if (iSelectLength != 0)	
					{
						lbxHaveAuth.Items.Add(strCardCode);
					}

					lbxToAssign.Items.Add(strCardCode);
				}
			}
			catch(Exception oe)
			{
				MessageBox.Show(oe.Message);
			}
		}

		private void m_lvEmsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_lvEmsList.FocusedItem != null)
			{
				DialogResult result;
				// iHasChanged counts unsaved moves. Choosing Yes saves and sends for the manual
				// held in strCOP_EMS_NO before iFocusIndex is moved to the new item, then refills
				// the card lists.
				if (iHasChanged != 0)
				{
					result = MessageBox.Show("是否保存？", "授权信息已更改", MessageBoxButtons.YesNo);
			
					switch(result)
					{
						case(DialogResult.Yes):
							iHasChanged = 0;
							this.DoSaveToDb();
							this.Send();
							this.lbxToAssign.Items.Clear();
							this.lbxAssigned.Items.Clear();
							this.lbxHaveAuth.Items.Clear();
							this.FillListBox();
							break;
						case(DialogResult.No):
							this.lbxToAssign.Items.Clear();
							this.lbxAssigned.Items.Clear();
							this.lbxHaveAuth.Items.Clear();
							this.FillListBox();
							iHasChanged = 0;
							break;
						case(DialogResult.Cancel):
							iHasChanged = 0;
							return;
						default:
							break;
					}
				}
				else
				{
					this.lbxToAssign.Items.Clear();
					this.lbxAssigned.Items.Clear();
					this.lbxHaveAuth.Items.Clear();
					this.FillListBox();
				}
				// Recorded only after the save prompt, so a Yes saves against the previously
				// selected row before this index moves.
				iFocusIndex = m_lvEmsList.FocusedItem.Index;
			}
		}
		
		private void btnChooseOne_Click(object sender, System.EventArgs e)
		{
			if (lbxToAssign.SelectedItems.Count != 0)
			{
				//用ArrayList保存要添加的选择项
				ArrayList arrtemp = new ArrayList(lbxToAssign.SelectedItems.Count);

				for(int i = 0; i < lbxToAssign.SelectedItems.Count; i++)
				{
					lbxAssigned.Items.Add(lbxToAssign.SelectedItems[i]);
					arrtemp.Add(lbxToAssign.SelectedItems[i]);
				}
				//把要添加的项从待授权选择框中移除
				for(int i = 0; i < arrtemp.Count; i++)
				{
					lbxToAssign.Items.Remove(arrtemp[i]);
				}

				iHasChanged++;
			}
			else
				MessageBox.Show("请选择需要删除授权的卡号！");
		}

		private void btnChooseAll_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < lbxToAssign.Items.Count; i++)
			{
				lbxAssigned.Items.Add(lbxToAssign.Items[i]);
			}

			// Cleared only after the copy loop; clearing first would leave nothing to move.
			lbxToAssign.Items.Clear();
			iHasChanged++;
		}

		private void btnCancelOne_Click(object sender, System.EventArgs e)
		{
			if (lbxAssigned.SelectedItems.Count != 0)
			{
				//用ArrayList保存要移回的选择项
				ArrayList arrtemp = new ArrayList(lbxAssigned.SelectedItems.Count);

				// Snapshot of the selection, as in btnChooseOne_Click, so removal does not disturb
				// the loop over SelectedItems.
				for(int i = 0; i < lbxAssigned.SelectedItems.Count; i++)
				{
					lbxToAssign.Items.Add(lbxAssigned.SelectedItems[i]);
					arrtemp.Add(lbxAssigned.SelectedItems[i]);
				}
				//把要移回的项从本次选择框中移除
				for(int i = 0; i < arrtemp.Count; i++)
				{
					lbxAssigned.Items.Remove(arrtemp[i]);
				}

				iHasChanged++;
			}
			else
				MessageBox.Show("请选择需要授权的卡号！");
		}

		private void btnCancelAll_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < lbxAssigned.Items.Count; i++)
			{
				lbxToAssign.Items.Add(lbxAssigned.Items[i]);
			}

			lbxAssigned.Items.Clear();
			iHasChanged++;
		}

		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SqlValue(string value)
		{
			// Null becomes "", and each apostrophe is doubled, so O'K becomes O''K; used for both
			// SQL text and DataTable filters.
			if (value == null)
				return "";
			return value.Replace("'", "''");
		}

		/// <summary>
		/// 保存到本地
		/// </summary>
		private void DoSaveToDb()
		{
			ArrayList sqlarray = new ArrayList();

			string strInsSql = "";
			// A card already listed in lbxHaveAuth is skipped, so each new card gives two
			// statements. Example: three cards assigned with one already recorded gives four
			// statements.
			for (int index=0; index<lbxAssigned.Items.Count; index ++)
			{
				//查找lbxAssigned到里面的卡是否重复
				bool bIsNew = true;
				for (int i=0;i<lbxHaveAuth.Items.Count;i++)
				{
					if (lbxAssigned.Items[index].ToString() == lbxHaveAuth.Items[i].ToString())
					{
						bIsNew = false;
					}
				}
				if (bIsNew)
				{
					//preparing for insert sql
					strInsSql = "insert into OperDelIcInfo (biz_type, trade_code, cop_ems_no, ems_no, synonym_code, auth_code, card_code,DEAL_FLAG,ALL_OPERATOR) VALUES('" 							
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[3].Text) + "','"//企业类型
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[0].Text) + "','"//经营单位
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[1].Text) +"','"//经营单位内部编码
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[2].Text) + "','"//手册编号
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[6].Text) +"','"//申报单位
						+ SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[4].Text) + "','"//权限信息
						+ SqlValue(lbxAssigned.Items[index].ToString()) +"','3','0')";
				
					sqlarray.Add(strInsSql);

					//del from opericinfo from db,no the card to Enterprises
					strInsSql = "Delete from OperIcInfo WHERE cop_ems_no = '"
						+ SqlValue(strCOP_EMS_NO) 
						+ "' and card_code='" + SqlValue(lbxAssigned.Items[index].ToString())
						+ "' and ems_no='" + SqlValue(m_lvEmsList.Items[iFocusIndex].SubItems[2].Text) +"'";
					sqlarray.Add(strInsSql);
				}
			}
			
			string [] strInserSql = new string[sqlarray.Count];
			for (int i=0; i<sqlarray.Count; i++)
			{
				strInserSql[i] = sqlarray[i].ToString();
			}
			// All statements go to UpdateDao in one call; an empty array is passed when every card
			// was already recorded.
			updateDao.Update(strInserSql,true);
			
			//在数据库被更改之后，重新进行查询更新datatable列表
			DataSet dsTemp = new DataSet();
			updateDao.QryForCorpIcInfo(dsTemp);
			m_dtCorpIcInfo = dsTemp.Tables[0];

			//企业删除了操作员IC卡
			DataSet dsDel = updateDao.QryForOperDelIcInfo("");
			m_dtOperDelIcInfo = dsDel.Tables[0];
			m_dtAddOperIcInfo = m_dtOperDelIcInfo.Clone();
			m_dtAddOperIcInfo.Rows.Clear();

			//清空标志
			iHasChanged = 0;
		}

		private void btnSendResult_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Saving needs a selected manual and at least one card in the deletion list.
				if (m_lvEmsList.SelectedItems.Count == 0) 
				{
					MessageBox.Show("没有选择手册！");
					return;
				}
				if (lbxAssigned.Items.Count == 0) 
				{
					MessageBox.Show("没有删除授权任何卡号！");
					return;
				}
				this.DoSaveToDb();
				this.Send();
				
				this.lbxToAssign.Items.Clear();
				this.lbxAssigned.Items.Clear();
				this.lbxHaveAuth.Items.Clear();
				
				// Refills the lists as FillListBox does, but keeps the current strCOP_EMS_NO
				// instead of reading the focused item.
				DataTable dt = updateDao.QryForIcCardInfo().Tables[0];
				for (int index=0;index<dt.Rows.Count;index++)
				{
					string strCardCode = dt.Rows[index]["card_code"].ToString();
					int iSelectLength = m_dtOperDelIcInfo.Select("card_code='"+ SqlValue(strCardCode) + "' and cop_ems_no ='"+ SqlValue(strCOP_EMS_NO) +"'").Length;
					//用来保存操作员是否授权卡给报关行
					if (iSelectLength != 0)	
					{
						this.lbxHaveAuth.Items.Add(strCardCode);
					}

					this.lbxToAssign.Items.Add(strCardCode);
				}
			}
			catch (Exception ce) 
			{
				System.Windows.Forms.MessageBox.Show("发送失败！" + ce.Message, "结果", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
		}

		private void Send()
		{
			// Sends nothing without the privileged card, even though DoSaveToDb has already
			// written the rows.
			if (!GlbVarible.IsPrivCard)
				return;
			// Errors are reported here and not rethrown, so callers carry on after a failed send;
			// the counter in GlbVarible rises only on success.
			try
			{
				//生成发送的XML信息
				AgentSendRecv myAgentSend = new AgentSendRecv();
				myAgentSend.SendDelMessage(strCOP_EMS_NO);		//进行发送
				System.Windows.Forms.MessageBox.Show("发送成功！", "结果", MessageBoxButtons.OK, MessageBoxIcon.Information);
				GlbVarible.iCountSendToWebService ++;
				return;
			}
			catch(Exception oe)
			{
				System.Windows.Forms.MessageBox.Show("发送失败！" + oe.Message, "结果", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		#region 新加的方法

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			string strEMS_NO = this.txtEMS_NO.Text.Trim();
			// This local copy hides the field, so a search never changes the manual that saves and
			// sends act on.
			string strCOP_EMS_NO = this.txtCOP_EMS_NO.Text.Trim();
			//数据库连接
			if (updateDao == null) 
				return;

			m_lvEmsList.Items.Clear();
			// Select uses DataTable filter syntax with LIKE wildcards on both sides. The KeyPress
			// handlers block typed single quotes, and pasted ones are doubled here.
			string myStr="ems_no like '%"+SqlValue(strEMS_NO)+"%' and cop_ems_no like '%"+SqlValue(strCOP_EMS_NO)+"%'";
			foreach(DataRow myRow in m_dtCorpIcInfo.Select(myStr))
			{
				string[] str = new string[7];
				str[0]=myRow["trade_code"].ToString();
				str[1]=myRow["cop_ems_no"].ToString();
				str[2]=myRow["ems_no"].ToString();
				str[3]=myRow["biz_type"].ToString();
				str[4]=myRow["auth_code"].ToString();
				str[5]=myRow["ALL_OPERATOR"].ToString();
				str[6]=myRow["synonym_code"].ToString();
				
				ListViewItem lvItem = new ListViewItem(str);
				m_lvEmsList.Items.Add(lvItem);
			}
		}

		#endregion

		/// <summary>
		/// Builds a new AgentProcessor and UpdateDao after the constructor's AtFirstLoad; the
		/// cached tables stay as loaded, and any exception is swallowed.
		/// </summary>
		private void DelAgentForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				InitializeAgent();
			}
			catch
			{}

			if (CheckPwd(GlbVarible.CardPwd)) 
			{
			}	
		}

		/// <summary>
		/// Moves every card that has a delete record into the deletion list; == compares the list
		/// items as objects, and Remove then drops the card from lbxToAssign.
		/// </summary>
		private void btnCopyHisAuth_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < lbxHaveAuth.Items.Count; i++)
			{
				bool bIsInsert = true;
				for (int index=0;index<lbxAssigned.Items.Count;index ++)
				{
					if (lbxAssigned.Items[index]==lbxHaveAuth.Items[i])
					{
						bIsInsert = false;
					}
				}
				if (bIsInsert)
				{
					lbxAssigned.Items.Add(lbxHaveAuth.Items[i]);
					lbxToAssign.Items.Remove(lbxHaveAuth.Items[i]);
				}
			}

			// Counts as a change even when no card was moved, so changing the manual will prompt
			// to save.
			iHasChanged++;
		}

		/// <summary>
		/// Rejects a typed apostrophe and lets every other key through.
		/// </summary>
		private void txtEMS_NO_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled=true;
			if(e.KeyChar != '\'')
				e.Handled=false;
		}

		/// <summary>
		/// Same apostrophe filter as the manual number box.
		/// </summary>
		private void txtCOP_EMS_NO_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled=true;
			if(e.KeyChar != '\'')
				e.Handled=false;
		}

		private void m_lvEmsList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			try
			{
				// Determine if clicked column is already the column that is being sorted.
				m_lvEmsList.ListViewItemSorter = lvwColumnSorter;
				if (e.Column == lvwColumnSorter.SortColumn)
				{
					// Reverse the current sort direction for this column.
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
					// Set the column number that is to be sorted; default to ascending.
					lvwColumnSorter.SortColumn = e.Column;
					lvwColumnSorter.Order = SortOrder.Ascending;
				}

				// Perform the sort with these new sort options.
				ListViewItem focusItem = iFocusIndex < m_lvEmsList.Items.Count ? m_lvEmsList.Items[iFocusIndex] : null;
				m_lvEmsList.Sort();
				iFocusIndex = focusItem == null ? iFocusIndex : focusItem.Index;
			}
			catch(System.Exception oe)
			{
				MessageBox.Show(oe.Message);
			}
		}
	}
}
