using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Licenses;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.WinUI.Forms;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The framework's windows: the viewers that FxWinUIManager chooses, the object viewer built from a class's sections,
	/// the owner-drawn tree, the calendar, and the administrator's login of RepairDatabase.
	/// </summary>
	[Collection("Framework")]
	public class FrameworkUITests
	{
		private readonly FrameworkFixture fixture;

		public FrameworkUITests(FrameworkFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Runs a job in a client logged in to the fixture's server, as supervisorApp runs its client: in an AppDomain of
		/// its own, on a thread of its own, while the server's thread (this one) answers it.
		/// </summary>
		private static T InClient<T>(Func<FxClient, T> job)
		{
			AppDomain domain = AppDomain.CreateDomain("SupervisorClient", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				ClientDomain client = (ClientDomain)domain.CreateInstanceAndUnwrap(typeof(ClientDomain).Assembly.FullName, typeof(ClientDomain).FullName);
				FxValidator validator = new FxValidator();
				object result = null;
				ExceptionDispatchInfo error = null;
				Thread thread = new Thread(() =>
				{
					try { result = client.Run(validator, job); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				while (!thread.Join(10))
				{
					Application.DoEvents();
				}
				if (error != null)
				{
					error.Throw();
				}
				return (T)result;
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// What a user's press and release of the left button at a point delivers to a control.
		/// </summary>
		private static void Click(Control control, Point point)
		{
			MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
			foreach (string handler in new string[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
			{
				typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
			}
		}

		private static Point Center(Rectangle bounds)
		{
			return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
		}

		/// <summary>
		/// The tiles of a tiled viewer, each as its type and, for a property, the property, its content's type and whether it is read only.
		/// </summary>
		private static List<string> Tiles(FxTiledViewer viewer)
		{
			List<string> tiles = new List<string>();
			foreach (Control tile in viewer.Controls)
			{
				FxWrappedPropertyViewer property = tile as FxWrappedPropertyViewer;
				tiles.Add(property == null ? tile.GetType().Name : tile.GetType().Name + " " + property.Property.Property.Name + " "
					+ property.Content.GetType().Name + (property.ReadOnly ? " read-only" : string.Empty));
			}
			return tiles;
		}

		/// <summary>
		/// Whether the tree, painted as the screen shows it, draws a node's row in the skin's selection colour.
		/// </summary>
		private static bool PaintedSelected(FxTreeView tree, FxTreeNode node)
		{
			Color[] selection = new Color[] {
				FxViewer.Skin.GetStyleInformation(FxControlStyles.SelectedFocus).BackgroundColor,
				FxViewer.Skin.GetStyleInformation(FxControlStyles.SelectedWithoutFocus).BackgroundColor };
			using (Bitmap picture = new Bitmap(tree.Width, tree.Height))
			{
				tree.DrawToBitmap(picture, new Rectangle(Point.Empty, tree.Size));
				for (int y = node.Bounds.Top; y < node.Bounds.Bottom; y++)
				{
					for (int x = node.Bounds.Left; x < node.Bounds.Right; x++)
					{
						if (Array.IndexOf(selection, picture.GetPixel(x, y)) >= 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		[Fact]
		public void TheManagerChoosesTheRegisteredViewerThenAnInterfacesThenTheFrameworksOwn()
		{
			string[] viewers = InClient(client =>
			{
				FxWinUIManager manager = (FxWinUIManager)client.UiManager;
				// As SpvWinUIManager registers its viewers: for a class (and its subclasses) and for an interface
				manager.AddContentViewers(typeof(FxSecurityItem), typeof(FxTextContentViewer));
				manager.AddContentEditors(typeof(IFxMatrix), typeof(FxGridContentViewer));
				FxObjectViewer objectViewer = (FxObjectViewer)manager.GetNewContentViewer(FxViewerStyle.OnTheFlyEditor, typeof(FxFilterEditorAndNodeSelector), false, false);
				return new string[] {
					manager.GetNewContentViewer(FxViewerStyle.Viewer, typeof(FxSecurityUser), false, false).GetType().Name,
					manager.GetNewContentViewer(FxViewerStyle.OnTheFlyEditor, typeof(FxFilter), false, false).GetType().Name,
					manager.GetNewContentViewer(FxViewerStyle.Viewer, typeof(DateTime), false, false).GetType().Name,
					manager.GetNewContentViewer(FxViewerStyle.Viewer, typeof(string), true, false).GetType().Name,
					objectViewer.GetType().Name + " " + objectViewer.ClassInfo.ClassType.Name
				};
			});
			Assert.Equal(new string[] { "FxTextContentViewer", "FxGridContentViewer", "FxDateTimeContentViewer", "FxComboContentViewer", "FxObjectViewer FxFilterEditorAndNodeSelector" }, viewers);
			Assert.Throws<ArgumentException>(() => new FxWinUIManager().AddContentViewers(typeof(FxSecurityUser), typeof(FxForm)));
		}

		private static readonly DateTime EndTime = new DateTime(2026, 12, 11, 6, 1, 9);

		/// <summary>
		/// A date field as an event's viewer shows its times (the manager's viewer of DateTime): a date, then an empty date
		/// (DateTime.MinValue, an event not ended), which shows nothing instead of the date before it, then the date again;
		/// each repainted on the screen
		/// </summary>
		[Fact]
		public void ADateFieldShowsItsDateAndNothingForAnEmptyOne()
		{
			string[] shown = InClient(client =>
			{
				using (Form form = new Form())
				{
					Control field = (Control)client.UiManager.GetNewContentViewer(FxViewerStyle.Viewer, typeof(DateTime), false, false);
					form.Controls.Add(field);
					form.Show();
					bool repainted = false;
					field.Controls[0].Invalidated += (sender, e) => repainted = true;
					List<string> texts = new List<string>();
					foreach (DateTime date in new DateTime[] { EndTime, DateTime.MinValue, EndTime })
					{
						repainted = false;
						((IFxContentViewer)field).Value = date;
						texts.Add(field.Controls[0].Text.Trim() + (repainted ? string.Empty : " not repainted"));
					}
					return texts.ToArray();
				}
			});
			DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
			string text = EndTime.ToString(format.ShortDatePattern + " " + format.LongTimePattern);
			Assert.Equal(new string[] { text, string.Empty, text }, shown);
		}

		[Fact]
		public void TheObjectViewerBuildsTheUsersTilesFromTheSitesOfTheViewerStyle()
		{
			List<string>[] tabs = InClient(client =>
			{
				FxClassInfo users = client.Reflector.GetClassInfo(typeof(FxSecurityUser));
				List<string>[] result = new List<string>[3];
				FxViewerStyle[] styles = new FxViewerStyle[] { FxViewerStyle.Viewer, FxViewerStyle.OnTheFlyEditor, FxViewerStyle.DeferredEditor };
				for (int i = 0; i < styles.Length; i++)
				{
					using (FxObjectViewer viewer = (FxObjectViewer)client.UiManager.GetNewObjectViewer(styles[i], users, true, null, false))
					{
						// The main tab holds the class's own section
						FxTiledTabControl tab = (FxTiledTabControl)viewer.Controls[0].Controls[0];
						result[i] = new List<string>();
						foreach (TabPage page in tab.TabPages)
						{
							result[i].Add(page.Name);
						}
						result[i].AddRange(Tiles(tab.GetSectionViewer("!strClassFxSecurityUserObjectName")));
						if (viewer.AcceptButton != null)
						{
							result[i].Add(viewer.AcceptButton.DialogResult + " " + viewer.CancelButton.DialogResult);
						}
					}
				}
				return result;
			});
			// Viewing shows what the View site allows, read only; the users' internal name and the keys (NoUI) nowhere
			Assert.Equal(new string[] {
				"!strClassFxSecurityUserObjectName",
				"FxLabeledPropertyViewer Name FxTextContentViewer read-only",
				"FxLabeledPropertyViewer Description FxTextContentViewer read-only",
				"FxFramedPropertyViewer Group FxComboContentViewer read-only" }, tabs[0]);
			// Editing shows the Edit site, each in the wrapper its attribute names
			string[] editor = new string[] {
				"!strClassFxSecurityUserObjectName",
				"FxLabeledPropertyViewer NameUI FxTextContentViewer",
				"FxLabeledPropertyViewer DescriptionUI FxTextContentViewer",
				"FxLabeledPropertyViewer Password FxTextContentViewer",
				"FxLabeledPropertyViewer ConfirmPassword FxTextContentViewer",
				"FxFramedPropertyViewer Group FxComboContentViewer",
				"FxWrappedPropertyViewer DefUserText FxTextContentViewer" };
			Assert.Equal(editor, tabs[1]);
			// The deferred editor adds the accept and cancel buttons first
			List<string> deferred = new List<string>(editor);
			deferred.Insert(1, "FxOldCommandPanel");
			deferred.Add("None Cancel");
			Assert.Equal(deferred, tabs[2]);
		}

		[Fact]
		public void NamedSectionsBecomeTabsAndAViewerTheClassLacksFallsBackToOneItHas()
		{
			string[] built = InClient(client =>
			{
				List<string> result = new List<string>();
				FxClassInfo selector = client.Reflector.GetClassInfo(typeof(FxFilterEditorAndNodeSelector));
				using (FxObjectViewer viewer = (FxObjectViewer)client.UiManager.GetNewObjectViewer(FxViewerStyle.OnTheFlyEditor, selector, true, null, false))
				{
					FxTiledTabControl main = (FxTiledTabControl)viewer.Controls[0].Controls[0];
					FxTiledTabControl sections = (FxTiledTabControl)main.GetSectionViewer("!strClassFxFilterEditorAndNodeSelectorObjectName").Controls[0];
					foreach (TabPage page in sections.TabPages)
					{
						result.Add(page.Name + ": " + string.Join(", ", Tiles(sections.GetSectionViewer(page.Name))));
					}
				}
				// FxCollection offers the on-the-fly editor only: asked for the deferred one, it gets that, without buttons
				using (FxObjectViewer viewer = (FxObjectViewer)client.UiManager.GetNewObjectViewer(FxViewerStyle.DeferredEditor, client.Reflector.GetClassInfo(typeof(FxCollection)), true, null, false))
				{
					result.Add(viewer.ViewerStyle + " " + (viewer.AcceptButton == null));
				}
				return result.ToArray();
			});
			Assert.Equal(new string[] {
				"!strSectionFxSelectorTree: FxWrappedPropertyViewer Tree FxTreeContentViewer",
				"!strSectionFxSelectorFilter: FxWrappedPropertyViewer Filter FxMatrixContentViewer",
				FxViewerStyle.OnTheFlyEditor + " True" }, built);
		}

		[Fact]
		public void TheOwnerDrawnTreeExpandsAndSelectsUnderTheMouse()
		{
			string[] events = InClient(client =>
			{
				List<string> log = new List<string>();
				using (FxTreeView tree = new FxTreeView())
				{
					FxTreeNode units = new FxTreeNode("Units", -1, -1, 1);
					FxTreeNode groups = new FxTreeNode("Groups", -1, -1, 1);
					tree.Nodes.Add(units);
					tree.Nodes.Add(groups);
					units.Nodes.Add(new FxTreeNode("Unit 1", -1, -1, 1));
					units.Nodes.Add(new FxTreeNode("Unit 2", -1, -1, 1));
					tree.Size = new Size(200, 200);
					tree.HideSelection = false;   // as FxTreeContentViewer sets it for a ShowSelection property
					tree.AfterExpand += (sender, e) => log.Add("expanded " + e.Node.Text);
					tree.AfterCollapse += (sender, e) => log.Add("collapsed " + e.Node.Text);
					tree.AfterSelect += (sender, e) => log.Add("selected " + e.Node.Text);

					// The button of the first root shows its children, between it and the second root
					Click(tree, Center(units.ExpandCollapseBounds));
					FxTreeNode unit2 = units.Nodes[1];
					log.Add(tree.GetNodeAt(Center(unit2.Bounds)).Text + " above " + tree.GetNodeAt(new Point(50, unit2.Bounds.Bottom + 1)).Text);

					// A click on a child selects it, drawn in the selection's colour; collapsing its parent moves the selection to the parent
					Click(tree, Center(unit2.Bounds));
					log.Add(tree.SelectedNode.Text + " " + unit2.IsSelected);
					log.Add("painted " + PaintedSelected(tree, unit2) + " " + PaintedSelected(tree, units.Nodes[0]));
					Click(tree, Center(units.ExpandCollapseBounds));
					log.Add(tree.SelectedNode.Text + " " + unit2.IsSelected);
					log.Add("painted " + PaintedSelected(tree, units));
					log.Add("Units above " + tree.GetNodeAt(new Point(50, units.Bounds.Bottom + 1)).Text);
				}
				return log.ToArray();
			});
			Assert.Equal(new string[] {
				"expanded Units", "Unit 2 above Groups",
				"selected Unit 2", "Unit 2 True", "painted True False",
				"selected Units", "collapsed Units", "Units False", "painted True",
				"Units above Groups" }, events);
		}

		[Fact]
		public void TheTreesArrowKeysGoIntoAnOpenNodeAndStopAtItsEnds()
		{
			string[] steps = InClient(client =>
			{
				List<string> log = new List<string>();
				using (FxTreeView tree = new FxTreeView())
				{
					FxTreeNode units = new FxTreeNode("Units", -1, -1, 1);
					FxTreeNode cameras = new FxTreeNode("Cameras", -1, -1, 2);
					tree.Nodes.Add(units);
					tree.Nodes.Add(cameras);
					units.Nodes.Add(new FxTreeNode("Unit 1", -1, -1, 1));
					units.Nodes.Add(new FxTreeNode("Unit 2", -1, -1, 1));
					cameras.Nodes.Add(new FxTreeNode("Camera 1", -1, -1, 1));
					cameras.Nodes.Add(new FxTreeNode("Camera 2", -1, -1, 1));
					cameras.Nodes.Add(new FxTreeNode("Camera 3", -1, -1, 1));
					tree.Size = new Size(200, 200);
					units.Expand();
					cameras.Expand();

					// Right on an open node goes to its first child; Up on the first node and Down on the last stay;
					// Left on a first column and Down on a last row of a parent of two columns stay
					tree.SelectedNode = units;
					foreach (Keys key in new Keys[] { Keys.Right, Keys.Down, Keys.Down, Keys.Left, Keys.Left, Keys.Up, Keys.Down, Keys.Right, Keys.Left, Keys.Down, Keys.Down })
					{
						typeof(FxTreeView).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { new KeyEventArgs(key) });
						log.Add(key + " " + tree.SelectedNode.Text);
					}
				}
				return log.ToArray();
			});
			Assert.Equal(new string[] {
				"Right Unit 1", "Down Unit 2", "Down Unit 2", "Left Units", "Left Units", "Up Units",
				"Down Cameras", "Right Camera 1", "Left Camera 1", "Down Camera 3", "Down Camera 3" }, steps);
		}

		[Fact]
		public void AListsClickAndDoubleClickReachItsListeners()
		{
			// The matrix opens a row on its list's DoubleClick, the combo box takes the item of its drop-down list on Click
			string[] events = InClient(client =>
			{
				List<string> log = new List<string>();
				using (FxListView list = new FxListView())
				{
					list.Size = new Size(200, 200);
					list.Click += (sender, e) => log.Add("click");
					list.DoubleClick += (sender, e) => log.Add("double click");
					MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, 50, 50, 0);
					foreach (string handler in new string[] { "OnMouseDown", "OnClick", "OnMouseUp", "OnMouseDown", "OnDoubleClick", "OnMouseUp" })
					{
						typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { handler.StartsWith("OnMouse") ? args : EventArgs.Empty });
					}
				}
				return log.ToArray();
			});
			Assert.Equal(new string[] { "click", "double click" }, events);
		}

		[Fact]
		public void TheCalendarSelectsTheDayClickedAndItsArrowsChangeTheMonth()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			try
			{
				using (FxCalendarContentViewer calendar = new FxCalendarContentViewer())
				{
					// 7 columns and 8 rows (header, day names, six weeks) of 30 pixels inside the border; weeks start on Sunday
					calendar.Size = new Size(7 * 30 + 2 * calendar.BorderSize, 8 * 30 + 2 * calendar.BorderSize);
					calendar.SelectedDate = new DateTime(2024, 2, 10, 9, 30, 0);
					List<string> log = new List<string>();
					calendar.SelectedDateChanged += (sender, e) => log.Add("changed " + calendar.SelectedDate.ToString("yyyy-MM-dd HH:mm"));
					calendar.ClickOnDay += (sender, e) => log.Add("day " + calendar.SelectedDate.Day);
					Func<int, int, Point> cell = (row, column) => new Point(calendar.BorderSize + 30 * column + 15, calendar.BorderSize + 30 * row + 15);

					Click(calendar, cell(4, 3));   // 1 February 2024 is a Thursday: the 14th is on the third week's Wednesday
					Click(calendar, cell(2, 0));   // before the 1st: no day
					Click(calendar, cell(0, 6));   // next month
					Assert.Equal(new string[] { "changed 2024-02-14 09:30", "day 14", "changed 2024-03-14 09:30" }, log);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}

		/// <summary>
		/// Shows RepairDatabase's administrator login on the database of Startup.config, types a password and accepts it.
		/// </summary>
		private static DialogResult AdminLogin(string database, string password)
		{
			FxStartupManager manager = new FxStartupManager();
			Assert.False(File.Exists(manager.FullStartupFileName));
			FxStartupSettings settings = new FxStartupSettings();
			settings.Database = database;
			manager.WriteToStartupConfig(settings);
			try
			{
				using (FxAdminLoginForm form = new FxAdminLoginForm())
				{
					form.Shown += (sender, e) =>
					{
						form.Controls["txtPassword"].Text = password;
						((Button)form.AcceptButton).PerformClick();
					};
					return form.ShowDialog();
				}
			}
			finally
			{
				File.Delete(manager.FullStartupFileName);
			}
		}

		[Fact]
		public void TheAdministratorsLoginIsOKForHisPasswordAndAbortForAnother()
		{
			// The install gave the administrator an empty password
			Assert.Equal(DialogResult.OK, AdminLogin(this.fixture.ConnectionString, string.Empty));
			Assert.Equal(DialogResult.Abort, AdminLogin(this.fixture.ConnectionString, "wrong"));
		}

		[Fact]
		public void TheAdministratorsLoginIsAbortWhenTheDatabaseCannotBeRead()
		{
			string missing = Path.Combine(this.fixture.Folder, "missing", "Supervisor.mdb");
			Assert.Equal(DialogResult.Abort, AdminLogin("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + missing, string.Empty));
		}

		[Fact]
		public void TheLicenceDialogRefusesAWrongLicenceNumber()
		{
			string result = InClient(client =>
			{
				// As SpvClientLoader prepares the licence dialog, then the number the user typed (a wrong checksum).
				FxLicenseManagement licence = new FxLicenseManagement();
				licence.License = new FxLicense();
				licence.LicenseString = "010200501000220240131123";
				try
				{
					licence.Save(true);
					return "saved";
				}
				catch (FxException e)
				{
					return (e.Message == client.Translator.GetLocalizedString("!strExceptionInvalidLicense")) + " " + (client.LicenseString != licence.LicenseString);
				}
			});
			Assert.Equal("True True", result);
		}

		[Fact]
		public void AnObjectDialogWhoseOKIsRefusedStaysOpenWithWhatWasTypedAndClosesWithOKOnceAccepted()
		{
			string[] events = InClient(client =>
			{
				List<string> log = new List<string>();
				FxCollection groups = new FxCollection(typeof(FxSecurityGroup));
				groups.GetObjects();
				FxSecurityUser user = new FxSecurityUser();
				user.Group = (FxSecurityGroup)groups.Objects[0];
				using (FxForm form = (FxForm)client.GetObjectViewerForm(FxViewerStyle.DeferredEditor, new object[] { user }, null, false))
				using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
				{
					FxObjectViewer viewer = (FxObjectViewer)form.Viewer;
					Func<string, IFxContentViewer> field = name => ((IFxWrappedPropertyViewer)viewer.GetPropertyViewer(name)).Content;
					Action accept = () => form.BeginInvoke(new MethodInvoker(() => ((Button)viewer.AcceptButton).PerformClick()));
					form.Shown += (sender, e) =>
					{
						field("NameUI").Value = "Refused once";
						field("Password").Value = "one";
						field("ConfirmPassword").Value = "two";
						accept();
						timer.Start();
					};
					timer.Interval = 100;
					timer.Tick += (sender, e) =>
					{
						IFxForm top = (IFxForm)client.UiManager.WindowsList.Peek();
						if (top != form && ((Form)top).Visible && log.Count == 0)
						{
							// The refusal's message box: its OK closes it alone
							string label = ((FxDialogBox)((System.Collections.IList)top.Viewer.Value)[0]).Label;
							log.Add("refused " + (label == client.Translator.GetLocalizedString("!strExceptionDifferentPassword")));
							((FxObjectViewer)top.Viewer).AcceptButton.PerformClick();
						}
						else if (top == form && log.Count == 1)
						{
							log.Add(form.Visible + " " + field("NameUI").Value + " " + field("Password").Value);
							field("ConfirmPassword").Value = "one";
							accept();
						}
					};
					log.Add(form.ShowDialog().ToString());
				}
				return log.ToArray();
			});
			Assert.Equal(new string[] { "refused True", "True Refused once one", "OK" }, events);
		}
	}

	/// <summary>
	/// The client's side: an FxClient with the framework's FxWinUIManager, logged in as the installed administrator
	/// (empty password) through the server's FxValidator, as SpvClientLoader.RunClientLifeCycle logs in.
	/// </summary>
	public class ClientDomain : MarshalByRefObject
	{
		public object Run<T>(FxValidator validator, Func<FxClient, T> job)
		{
			using (FxWinUIManager uiManager = new FxWinUIManager())
			using (FxClient client = new FxClient(typeof(FxTranslator), uiManager, null, "Supervisor VS", null, null, false, null))
			{
				client.ExecutionMode = FxExecutionModes.StandAlone;
				using (FxSession session = validator.GetSession(typeof(Session), client.Translator.GetLocalizedString("!strUserAdministrator"), string.Empty, true))
				{
					client.SetSession(session);
					return job(client);
				}
			}
		}
	}
}
