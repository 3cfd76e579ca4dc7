using System.Linq;
using System.Windows.Forms;
using Xunit;
using static com.obvolor.qpauth.tests.Ui;

namespace com.obvolor.qpauth.tests
{
	public class ModuleTests
	{
		public ModuleTests()
		{
			// xUnit builds a new instance for each test, so the database is reseeded before every
			// test and no test sees another test's rows.
			ResetDb();
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void OperatorCardGetsTheNoPermissionNoticeAndConfirmClosesIt(string module)
		{
			// privCard false is an operator card: the module shows its notice form instead of the
			// screen, which is why the manual list control is absent.
			Form form = Open(module, privCard: false);
			Assert.Equal("系统提示", form.Text);
			Assert.Empty(form.Controls.Find("m_lvEmsList", true));
			form.Controls.OfType<Button>().Single(b => b.Text == "确定").PerformClick();
			Assert.True(form.IsDisposed);
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void LegalPersonCardOpensTheScreenWithTheManualsAndCloseClosesIt(string module)
		{
			Form form = Open(module);
			Assert.Equal(new[] { "TEST-A", "TEST-B" }, Manuals(form));
			Click(form, "btnClose");
			Assert.True(form.IsDisposed);
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void TheCardPasswordReachesTheHostsCAWhenTheScreenLoads(string module)
		{
			RecordingCA ca = new RecordingCA();
			// The password that Ui.Open passes, "1234", reaches the CA service as a VERIFYPASSWD
			// call between Init and release, all while the form opens.
			using (Open(module, ca: ca))
				Assert.Equal(new[] { "Init", "VERIFYPASSWD 1234", "release" }, ca.Calls);
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void SearchMatchesPartOfBothNumbersAndTheQuoteKeyIsRefused(string module)
		{
			using (Form form = Open(module))
			{
				// "0001" is part of TEST-B's E0002-style number E0001 and not of TEST-A's E0002,
				// while "ST-A" is part of TEST-A only. Matching is therefore on a part of the
				// number, not the whole of it.
				Get<TextBox>(form, "txtEMS_NO").Text = "0001";
				Click(form, "btnSearch");
				Assert.Equal(new[] { "TEST-B" }, Manuals(form));
				Get<TextBox>(form, "txtEMS_NO").Text = "";
				Get<TextBox>(form, "txtCOP_EMS_NO").Text = "ST-A";
				Click(form, "btnSearch");
				Assert.Equal(new[] { "TEST-A" }, Manuals(form));
				Get<TextBox>(form, "txtCOP_EMS_NO").Text = "";
				Click(form, "btnSearch");
				Assert.Equal(new[] { "TEST-A", "TEST-B" }, Manuals(form));
				foreach (string box in new[] { "txtEMS_NO", "txtCOP_EMS_NO" })
				{
					KeyPressEventArgs quote = new KeyPressEventArgs('\''), digit = new KeyPressEventArgs('1');
					foreach (KeyPressEventArgs key in new[] { quote, digit })
						typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Get<TextBox>(form, box), new object[] { key });
					Assert.True(quote.Handled);
					Assert.False(digit.Handled);
				}
			}
		}

		[Theory, InlineData("set", "C1"), InlineData("del", "C3")]
		public void PickingAManualListsEveryCardAndTheOnesAlreadySent(string module, string sent)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				// The cards to assign are every row of IcCardInfo, including the one already sent.
				// The sent list holds only the picked manual's rows, and TEST-B has none.
				Assert.Equal(new[] { "C1", "C2", "C3" }, Items(form, "lbxToAssign"));
				Assert.Equal(new[] { sent }, Items(form, "lbxHaveAuth"));
				Pick(form, "TEST-B");
				Assert.Empty(Items(form, "lbxHaveAuth"));
			}
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void CardsMoveOneOrAllBothWaysAndAMoveWithNothingSelectedIsRefused(string module)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				// With nothing selected, a move opens exactly one message box and moves no card;
				// the same holds for moving back.
				Assert.Single(Dialogs(() => Click(form, "btnChooseOne")));
				Select(form, "lbxToAssign", "C2");
				Click(form, "btnChooseOne");
				Assert.Equal(new[] { "C1", "C3" }, Items(form, "lbxToAssign"));
				Assert.Equal(new[] { "C2" }, Items(form, "lbxAssigned"));
				Click(form, "btnChooseAll");
				Assert.Empty(Items(form, "lbxToAssign"));
				Assert.Single(Dialogs(() => Click(form, "btnCancelOne")));
				Select(form, "lbxAssigned", "C1");
				Click(form, "btnCancelOne");
				Assert.Equal(new[] { "C1" }, Items(form, "lbxToAssign"));
				Click(form, "btnCancelAll");
				Assert.Empty(Items(form, "lbxAssigned"));
				// After all cards are sent back, all three cards are in the list to assign again,
				// so no card is lost or doubled by the moves.
				Assert.Equal(3, Items(form, "lbxToAssign").Length);
			}
		}

		[Theory, InlineData("set", "C1"), InlineData("del", "C3")]
		public void CopyingTheHistoryPutsTheSentCardsIntoThisTimesList(string module, string sent)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				Click(form, "btnCopyHisAuth");
				// Copying the history moves the already sent card out of the list to assign and
				// into this time's list.
				Assert.Equal(new[] { sent }, Items(form, "lbxAssigned"));
				Assert.DoesNotContain(sent, Items(form, "lbxToAssign"));
			}
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void SendingWithoutAManualOrACardSavesNothing(string module)
		{
			int before = MessageFiles().Length;
			using (Form form = Open(module))
			{
				// With no manual picked the message names that problem. With a manual but no card,
				// one other message appears. Neither case changes the seeded rows or posts a
				// message.
				Assert.Equal(new[] { "没有选择手册！" }, Dialogs(() => Click(form, "btnSendResult")));
				Pick(form, "TEST-A");
				Assert.Single(Dialogs(() => Click(form, "btnSendResult")));
				Assert.Single(Rows("OperIcInfo"));
				Assert.Single(Rows("OperDelIcInfo"));
				Assert.Equal(before, MessageFiles().Length);
			}
		}

		[Theory]
		[InlineData("set", "C3", "OperIcInfo", "OperDelIcInfo", "1")]
		[InlineData("del", "C1", "OperDelIcInfo", "OperIcInfo", "3")]
		public void SendingSavesTheNewCardsSendsTheManualAndRebuildsTheLists(string module, string card, string saved, string cleared, string flag)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				Select(form, "lbxToAssign", card);
				Click(form, "btnChooseOne");
				int before = MessageFiles().Length;
				Assert.Equal(new[] { "发送成功！" }, Dialogs(() => Click(form, "btnSendResult")));
				// The flag is 1 for set and 3 for del, as in the seeded rows. The seeded row for
				// TEST-A in the other table is gone after the send.
				Assert.Contains("TEST-A E0002 " + card + " " + flag, Rows(saved));
				Assert.Empty(Rows(cleared));
				Assert.Contains(card, Items(form, "lbxHaveAuth"));
				Assert.Empty(Items(form, "lbxAssigned"));
				// Stub file names begin with a timestamp to the millisecond, so sorting by name
				// puts the newest message last.
				string message = System.IO.File.ReadAllText(MessageFiles().Last());
				Assert.Equal(before + 1, MessageFiles().Length);
				Assert.Contains("<card_code>" + card + "</card_code>", message);
				Assert.Contains("<cop_ems_no>TEST-A</cop_ems_no>", message);
			}
		}

		[Theory, InlineData("set", "OperIcInfo"), InlineData("del", "OperDelIcInfo")]
		public void PickingAnotherManualWithUnsavedMovesAsksAndNoDropsTheMovesYesSavesThem(string module, string saved)
		{
			using (Form form = Open(module))
			{
				// First the answer is No, which drops the moved card, then Yes, which saves it.
				// Either way the list of this time's cards empties once the other manual takes
				// over.
				foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
				{
					Pick(form, "TEST-A");
					Select(form, "lbxToAssign", "C2");
					Click(form, "btnChooseOne");
					// TEST-B takes the focus, then TEST-A loses the selection: the event that asks.
					ListView list = Get<ListView>(form, "m_lvEmsList");
					Assert.Equal("是否保存？", Dialogs(() => { list.Items[1].Focused = true; list.Items[0].Selected = false; }, answer).First());
					Assert.Equal(answer == DialogResult.Yes, Rows(saved).Contains("TEST-A E0002 C2 " + (module == "set" ? "1" : "3")));
					Assert.Empty(Items(form, "lbxAssigned"));
				}
			}
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void AHeaderClickSortsByThatColumnAndASecondClickReverses(string module)
		{
			using (Form form = Open(module))
			{
				// A first click sorts by column 2 and puts TEST-B first in the seeded data. A
				// second click on the same column reverses that order.
				ClickHeader(form, 2);
				Assert.Equal(new[] { "TEST-B", "TEST-A" }, Manuals(form));
				ClickHeader(form, 2);
				Assert.Equal(new[] { "TEST-A", "TEST-B" }, Manuals(form));
			}
		}

		[Theory, InlineData("set", "OperIcInfo"), InlineData("del", "OperDelIcInfo")]
		public void ASortBeforeSendingKeepsTheRowsOnThePickedManual(string module, string saved)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				Select(form, "lbxToAssign", "C2");
				Click(form, "btnChooseOne");
				ClickHeader(form, 2);
				// After the sort, the picked manual sits at index 1; the rows saved by the send
				// must still carry TEST-A.
				Assert.Equal("TEST-A", Manuals(form)[1]);
				Dialogs(() => Click(form, "btnSendResult"));
				Assert.Contains("TEST-A E0002 C2 " + (module == "set" ? "1" : "3"), Rows(saved));
			}
		}

		[Theory, InlineData("set", "OperIcInfo", "C1"), InlineData("del", "OperDelIcInfo", "C3")]
		public void AnAlreadySentCardIsNotInsertedTwice(string module, string saved, string sent)
		{
			using (Form form = Open(module))
			{
				Pick(form, "TEST-A");
				Click(form, "btnCopyHisAuth");
				Assert.Equal(new[] { "发送成功！" }, Dialogs(() => Click(form, "btnSendResult")));
				// Copying the history puts the sent card back into this time's list, so sending it
				// again must leave exactly one row with that card.
				Assert.Single(Rows(saved), r => r.Contains(sent));
			}
		}

		[Theory, InlineData("set"), InlineData("del")]
		public void AnUnusableDatabaseBringsUpTheSettingsAndCorrectingThemOpensTheScreen(string module)
		{
			// The wrong password makes the database unusable, so opening the module shows the
			// message and then the settings dialog. The Action answer types the working connection
			// string and clicks OK, which saves it to this run directory's config file, and the
			// screen then opens.
			string runDir = RunDirWith("Host=localhost;Database=qpauth_test;Username=qpauth;Password=wrong", Url);
			Form form = null;
			Assert.Equal(new[] { "数据库连接或者WebService不可用，请重新配置！" }, Dialogs(() => form = Open(module, runDir: runDir),
				DialogResult.OK, (System.Action<Form>)(cfg =>
				{
					Assert.Equal("CfgParamForm", cfg.Name);
					Get<TextBox>(cfg, "txtDbConnstr").Text = DbConnstr;
					Get<Button>(cfg, "btnOK").PerformClick();
				})));
			using (form)
				Assert.Equal(new[] { "TEST-A", "TEST-B" }, Manuals(form));
			Assert.Contains("dbConnstr=" + DbConnstr, System.IO.File.ReadAllLines(System.IO.Path.Combine(runDir, GlbVarible.CFG_FILE)));
		}

		[Fact]
		public void AnUnreachableServiceShowsSendFailedAndKeepsTheSavedRows()
		{
			using (Form form = Open("set", runDir: RunDirWith(DbConnstr, "http://localhost:18092/qpauth/")))
			{
				Pick(form, "TEST-A");
				Select(form, "lbxToAssign", "C2");
				Click(form, "btnChooseOne");
				string text = Dialogs(() => Click(form, "btnSendResult")).Single();
				Assert.StartsWith("发送失败！", text);
				Assert.Contains("TEST-A E0002 C2 1", Rows("OperIcInfo"));
			}
		}

		[Fact]
		public void AFailingStatementRollsTheWholeUpdateBack()
		{
			com.obvolor.qpauth.dao.UpdateDao dao = new com.obvolor.qpauth.dao.UpdateDao(DbConnstr);
			// The second statement fails on a missing table, so the transaction also rolls back
			// the delete and the seeded row remains.
			Assert.ThrowsAny<System.Exception>(() => dao.Update(new[] { "delete from OperIcInfo", "insert into NoSuchTable values (1)" }, true));
			Assert.Single(Rows("OperIcInfo"));
		}
	}
}
