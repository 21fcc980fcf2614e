/*
 * Extends TabControl with skin-based owner drawing, automatic tab sizing and guarded tab
 * selection. Adding a page or changing its caption measures the text with the skin's padding and
 * may break a space-separated caption into lines in Buttons mode. It then grows the shared fixed
 * ItemSize when the caption needs more room. In Buttons appearance with ShowAboutBox, a disabled,
 * text-less page with a reserved name sits first; its tab shows the application logo, and
 * selecting it with the mouse opens the about box before the selection is undone.
 * OnSelectedIndexChanged also rejects disabled pages or selections vetoed by
 * BeforeSelectedIndexChanged, and restores a page chosen according to the last mouse or arrow-key
 * action.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	public class FxTabControl : TabControl
	{
		#region class constants & variables
		/// <summary>
		/// Index of the last accepted selection, or -1 until one has passed OnSelectedIndexChanged;
		/// canceled selections are reverted to it.
		/// </summary>
		private int lastTabIndex = -1;
		/// <summary>
		/// Lower bound compared with ItemSize.Width for left-aligned tabs in OnControlAdded.
		/// </summary>
		private const int minTabPageHeight = 24;
		/// <summary>
		/// Lower bound applied to ItemSize.Height for horizontal tabs in OnControlAdded and
		/// tab_TextChanged.
		/// </summary>
		private const int minTabPageWidth = 24;
        /// <summary>
        /// A 6-point font of the control's family, created in InitializeComponent and disposed in
        /// Dispose; it is used for captions containing a line break.
        /// </summary>
        private Font littleFont;
		private bool showAboutBox;
		private TabAppearance appearance;
		/// <summary>
		/// Consulted only while firstTime is true, so a programmatic revert does not ask the
		/// handlers again.
		/// </summary>
		private event CancelEventHandler beforeSelectedIndexChanged;
		private event EventHandler specialKeyPressed;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Shows a tab's full caption while the pointer is over a Buttons-mode tab and the special
		/// page is first.
		/// </summary>
		private System.Windows.Forms.ToolTip alertTooltip;
		/// <summary>
		/// Set to false while OnSelectedIndexChanged reverts a canceled selection. The revert
		/// assigns SelectedTab, which re-enters OnSelectedIndexChanged.
		/// </summary>
		private bool firstTime=true;
		/// <summary>
		/// Last pointer position in client coordinates, reset to Empty when the mouse leaves;
		/// PaintTab uses it for hot styles and the tooltip.
		/// </summary>
		private Point lastPoint=Point.Empty;
		#endregion

		#region constructors and destructors
		public FxTabControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.HotTrack=true;		
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

                if (littleFont != null)
                {
                    littleFont.Dispose();
                }
			}
			base.Dispose( disposing );
		}
		#endregion

		#region class properties
		const string specialTabName = "logoTabName";
		public static string SpecialTabName
		{
			get { return specialTabName; }
		}

		public static bool IsSpecialTab(TabPage page)
		{
			// The special page is recognised only by its Name, so any page given that name is
			// treated as the about-box page.
			return page.Name == specialTabName;
		}

		public bool ShowAboutBox
		{
			get { return this.showAboutBox; }
			set 
			{
				if(this.showAboutBox!=value)
				{
					this.showAboutBox=value;
					// The page is added here only if Appearance is already Buttons; switching
					// Appearance to Buttons later adds it in that setter.
					if(this.appearance==TabAppearance.Buttons && this.showAboutBox)
					{
						bool addSpecialTab=true;
						// Check previous tab Button special tabs
						foreach(TabPage tab in TabPages)
						{
							if(IsSpecialTab(tab))
							{
								addSpecialTab=false;
								break;
							}
						}
						if(addSpecialTab)
						{
							// Only one special tabpage
							AddSpecialTab();
						}
					}
				}
			}
		}
		private void AddSpecialTab()
		{
			TabPage specialTab=new TabPage();
			specialTab.Dock=DockStyle.Fill;
			specialTab.Name=SpecialTabName;
			specialTab.Text="";
			specialTab.Enabled=false;
			// The pages are copied, the special page is placed at index 0 and the collection is
			// rebuilt. Each page therefore passes through OnControlRemoved and OnControlAdded
			// again, which re-runs the sizing.
			ArrayList pages=new ArrayList(this.TabPages);
			pages.Insert(0,specialTab);
			this.TabPages.Clear();
			this.TabPages.AddRange((TabPage[])pages.ToArray(typeof(TabPage)));
		}

		/// <summary>
		/// Hides the base Appearance. The base property is never set here, so this value only
		/// steers this class's drawing, sizing and selection logic.
		/// </summary>
		public new TabAppearance Appearance
		{
			get { return appearance; }
			set 
			{
				if(this.appearance!=value)
				{
					if(value==TabAppearance.Buttons)
					{
						if(this.showAboutBox)
						{
							AddSpecialTab();
						}
						// In Fixed mode ItemSize applies to every tab, so all button tabs take the
						// logo's size and the logo fills the special tab.
						this.ItemSize = FxViewer.Skin.ApplicationLogo.Size;
					}
					else
					{
						// eliminate special tabpage
						if(this.TabPages.Count>0 && this.TabPages[0].Name==SpecialTabName)
						{
							// Disposing the page also removes it from TabPages, which runs
							// OnControlRemoved.
							this.TabPages[0].Dispose();
						}
					}
					this.appearance=value;
				}
			}
		}

		#endregion

		#region events management

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			// Detaches the two handlers that OnControlAdded attached, so removed pages no longer
			// trigger resizing or repainting.
			TabPage http = e.Control as TabPage;
			if(http != null)
			{
				http.EnabledChanged -= new EventHandler(this.tabPage_EnabledChanged);
				http.TextChanged -= new EventHandler(this.tab_TextChanged);
			}
			base.OnControlRemoved (e);
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			TabPage http = e.Control as TabPage;
			if(http != null)
			{
				http.EnabledChanged += new EventHandler(this.tabPage_EnabledChanged);
				// Calculate if smaller than default tabpage size
				int h = 0;
				int wTotal = 0;int hTotal=0;
				bool isVertical=this.Alignment==TabAlignment.Left;
				using( Graphics graphics = FxViewer.GetGraphics(this))
				{
					if(isVertical)
					{
						using(StringFormat format = new StringFormat())
						{
							format.FormatFlags |= StringFormatFlags.DirectionVertical;
							SizeF taille=graphics.MeasureString(http.Text,http.Font,http.Location,format);
							// The measured Width plus DefaultHeightTaken at both ends is later
							// compared with ItemSize.Height.
							hTotal=(int)taille.Width + (2*FxViewer.Skin.DefaultHeightTaken);
						}
					}
					else
					{
						// Controle si on a du texte trop long, qu'on a pas de marge et qu'on a mode button ==> multiligne text
						if(http.Text.IndexOf(' ')>=0 && this.Appearance == TabAppearance.Buttons)
						{
							// Each word goes on its own line joined with CR LF. h becomes the
							// widest word plus padding and wTotal the sum of word widths; for
							// example, words of 40 and 60 px with padding 10 give h = 70 and
							// wTotal = 100.
							string text="";
							string[] splitted=http.Text.Split(' ');
							for(int i=0;i<splitted.Length;i++)
							{
								text+=splitted[i];
								if(i+1<splitted.Length)
								{
									text+="\r\n";
								}
								SizeF taille=graphics.MeasureString(splitted[i],http.Font);
								int wSize=(int)taille.Width;
								h=Math.Max(h,wSize + FxViewer.Skin.DefaultWidthTaken);
								wTotal+=wSize;
							}

							// The line-broken text is used only if the one-line caption plus
							// padding exceeds the tab width. tab_TextChanged is attached only
							// after this step, so the assignment does not run it.
							if(wTotal+FxViewer.Skin.DefaultWidthTaken>this.ItemSize.Width)
							{
								http.Text=text;
							}
						}
						else
						{
							h=(int)(graphics.MeasureString(http.Text,http.Font).Width)+FxViewer.Skin.DefaultWidthTaken;
						}
						if(this.appearance!=TabAppearance.Buttons)
						{
							// Because of control border
							h+=FxViewer.Skin.DefaultWidthTaken;
						}
					}
				}
				// In Fixed mode ItemSize is shared, so one long caption widens every tab; SizeMode
				// is set to Normal around each change and always ends as Fixed.
				if(isVertical)
				{
					if(hTotal>this.ItemSize.Height)
					{
						// Enlarge width
						this.SizeMode=TabSizeMode.Normal;
						this.ItemSize = new Size(Math.Max(FxTabControl.minTabPageHeight,this.ItemSize.Width), (int)hTotal);
						// Back to fixed mode
						this.SizeMode=TabSizeMode.Fixed;
					}
					else if(FxTabControl.minTabPageHeight>this.ItemSize.Width)
					{
						// Enlarge height
						this.SizeMode=TabSizeMode.Normal;
						this.ItemSize = new Size(this.ItemSize.Height, FxTabControl.minTabPageHeight);
						// Back to fixed mode
						this.SizeMode=TabSizeMode.Fixed;
					}
				}
				else
				{
					// For example, ItemSize 80x20 with h = 110 becomes 110x24, with the height
					// raised to minTabPageWidth.
					if(h>this.ItemSize.Width)
					{
						// Enlarge width
						this.SizeMode=TabSizeMode.Normal;
						this.ItemSize = new Size(h, Math.Max(FxTabControl.minTabPageWidth,this.ItemSize.Height));
						// Back to fixed mode
						this.SizeMode=TabSizeMode.Fixed;
					}
					else if(FxTabControl.minTabPageWidth>this.ItemSize.Height)
					{
						// Enlarge height
						this.SizeMode=TabSizeMode.Normal;
						this.ItemSize = new Size(this.ItemSize.Width, FxTabControl.minTabPageWidth);
						// Back to fixed mode
						this.SizeMode=TabSizeMode.Fixed;
					}
				}
				http.TextChanged += new EventHandler(this.tab_TextChanged);
				// Keyboard focus by Tab is enabled only when two or more pages exist.
				this.TabStop=this.TabPages.Count>=2;
				// Only TabPage additions reach base.OnControlAdded.
				base.OnControlAdded (e);
			}
			// Runs for any added control. In Buttons mode with the about box, a selection on index
			// 0 is moved to the page after it.
			if(this.Appearance==TabAppearance.Buttons && this.SelectedIndex==0 && showAboutBox)
			{
				// Default tabpage selected
				this.SelectedIndex=1;
			}
		}

        /// <summary>
        /// Re-measures a caption after its text changes and only widens ItemSize. Unlike
        /// OnControlAdded, the line-break threshold compares wTotal without padding. Assigning the
        /// line-broken text re-enters this handler; that text has no spaces, so the second pass
        /// only measures it.
        /// </summary>
        private void tab_TextChanged(object sender, EventArgs e)
		{
			TabPage http = sender as TabPage;
			if(http != null)
			{
                // Any failure while measuring or resizing is shown through the framework's message
                // box instead of leaving the event handler.
                try
                {
                    using (StringFormat format = new StringFormat())
                    {
                        // Calculate if smaller than minimum width taken from Tabpage display
                        if (this.Alignment == TabAlignment.Left)
                        {
                            format.FormatFlags |= StringFormatFlags.DirectionVertical;
                        }
                        int h = 0;
                        int wTotal = 0;
                        using (Graphics graphics = FxViewer.GetGraphics(this))
                        {
                            // Controle si on a du texte trop long, qu'on a pas de marge et qu'on a mode button ==> multiligne text
                            if (http.Text.IndexOf(' ') >= 0 && this.Appearance == TabAppearance.Buttons)
                            {
                                string text = "";
                                string[] splitted = http.Text.Split(' ');
                                for (int i = 0; i < splitted.Length; i++)
                                {
                                    text += splitted[i];
                                    if (i + 1 < splitted.Length)
                                    {
                                        text += "\r\n";
                                    }
                                    int wSize = (int)graphics.MeasureString(splitted[i], http.Font).Width;
                                    h = Math.Max(h, wSize + FxViewer.Skin.DefaultWidthTaken);
                                    wTotal += wSize;
                                }

                                if (wTotal > this.ItemSize.Width)
                                {
                                    http.Text = text;
                                }
                            }
                            else
                            {
                                // For left-aligned tabs the format carries DirectionVertical, but
                                // the result's Width is still compared with ItemSize.Width.
                                h = (int)graphics.MeasureString(http.Text, http.Font, new PointF(http.Location.X, http.Location.Y), format).Width + FxViewer.Skin.DefaultWidthTaken;
                            }
                            if (appearance != TabAppearance.Buttons)
                            {
                                // Because of control border
                                h += FxViewer.Skin.DefaultWidthTaken;
                            }
                        }
                        if (h > this.ItemSize.Width)
                        {
                            // Enlarge
                            this.SizeMode = TabSizeMode.Normal;
                            this.ItemSize = new Size(h, Math.Max(FxTabControl.minTabPageWidth, this.ItemSize.Height));
                            // Back to fixed mode
                            this.SizeMode = TabSizeMode.Fixed;
                        }
                    }
                }
                catch (Exception exc)
                {
                    (FxFramework.Client as FxFramework).ApplicationMessages.ShowMessageBox(exc.Message, exc.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Hand);
                }
			}
		}

		private void tabPage_EnabledChanged(object sender, EventArgs e)
		{
			// Finds the sender's position and invalidates only its tab rectangle so its disabled
			// or enabled style is repainted.
			int cpt=0;
			foreach(TabPage page in TabPages)
			{
				if(page.Equals(sender))
				{
					this.Invalidate(this.GetTabRect(cpt));
					break;
				}
				cpt++;
			}
		}

		public event CancelEventHandler BeforeSelectedIndexChanged
		{
			add
			{
				this.beforeSelectedIndexChanged = (CancelEventHandler) Delegate.Combine(this.beforeSelectedIndexChanged, value);
			}
			remove
			{
				this.beforeSelectedIndexChanged = (CancelEventHandler) Delegate.Remove(this.beforeSelectedIndexChanged, value);
			}
		}

		public event EventHandler SpecialKeyPressed
		{
			add
			{
				this.specialKeyPressed = (EventHandler) Delegate.Combine(this.specialKeyPressed, value);
			}
			remove
			{
				this.specialKeyPressed = (EventHandler) Delegate.Remove(this.specialKeyPressed, value);
			}
		}
		#endregion

		#region class event management

		/// <summary>
		/// Records how the latest selection change started; OnSelectedIndexChanged uses it to
		/// decide where a canceled selection goes.
		/// </summary>
		internal enum TabActions { Mouse, KeyBoardLeft, KeyBoardRight}

		TabActions lastAction = TabActions.Mouse;
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			if(this.SelectedIndex>=0)
			{
				try
				{
					bool cancel=false;
					// With more than one tab, a disabled page is never kept selected; this covers
					// the special page, which is created disabled.
					if(TabCount>1 && !this.SelectedTab.Enabled)
					{
						// Cancel about box specific TabPage
						cancel=true;
					}
					else
					{
						if(TabCount>1 && this.Appearance==TabAppearance.Buttons && this.SelectedIndex==0 && showAboutBox)
						{
							// About Box
							if(this.SelectedIndex==0 && IsSpecialTab(TabPages[0]))
							{
								// The about box opens only for mouse clicks; arrow keys landing on
								// index 0 just bounce to another page.
								if(lastAction == TabActions.Mouse)
								{
									((FxClient)FxFramework.Client).ShowAboutBox();
								}
							}
							// Utilise un tabpage special
							cancel=true;
						}
						else
						{
							// Ask if we can change tabpage
							if(this.beforeSelectedIndexChanged!=null && firstTime)
							{
								// Handlers can veto the change through Cancel; they are not asked
								// during the nested call caused by a revert.
								CancelEventArgs cae=new CancelEventArgs();
								this.beforeSelectedIndexChanged(this,cae);
								cancel=cae.Cancel;
							}
						}
					}
					// Assigning SelectedTab below re-enters this method with firstTime false, and
					// firstTime is restored to true once the revert finishes.
					if(cancel)
					{
						// Revert Selection
						firstTime=false;
						if(lastAction == TabActions.Mouse)
						{
							// A mouse revert returns to the last accepted page. If none has been
							// accepted yet, it picks the first enabled page that is not special.
							if(lastTabIndex!=-1)
							{
								this.SelectedTab=this.TabPages[lastTabIndex];
							}
							else
							{
								for(int i=0;i<this.TabCount;i++)
								{
									if(TabPages[i].Enabled && TabPages[i].Name!=SpecialTabName)
									{
										SelectedTab=TabPages[i];
                                        break;
									}
								}
							}
						}
						else
						{
							// A keyboard revert starts from the newly selected page. Right takes
							// the next enabled regular page after it, and Left scans from index 0
							// and takes the lowest-index enabled regular page before it.
							int newIndex=-1;
							for(int i=0;i<this.TabCount && newIndex==-1;i++)
							{
								if(TabPages[i]==this.SelectedTab)
								{
									if(lastAction==TabActions.KeyBoardRight)
									{
										for(int j=i+1;j<this.TabCount && newIndex==-1;j++)
										{
											if(TabPages[j].Enabled && TabPages[j].Name!=SpecialTabName)
											{
												newIndex = j;
											}
										}
									}
									else
									{
										for(int j=0;j<i && newIndex==-1;j++)
										{
											if(TabPages[j].Enabled && TabPages[j].Name!=SpecialTabName)
											{
												newIndex = j;
											}
										}
									}
								}
							}
							if(newIndex==-1)
							{
								this.SelectedTab=this.TabPages[lastTabIndex];
							}
							else
							{
								this.SelectedTab=this.TabPages[newIndex];
							}
						}
						firstTime=true;
					}
					else
					{
						// Only accepted selections update lastTabIndex and reach
						// SelectedIndexChanged subscribers.
						lastTabIndex=this.SelectedIndex;
						base.OnSelectedIndexChanged (e);
					}
				}
				catch(Exception th)
				{
					string test=th.Message;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.lastPoint=new Point(e.X,e.Y);
			base.OnMouseMove (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.lastPoint=Point.Empty;
			base.OnMouseLeave (e);
		}

		/// <summary>
		/// Paints one tab and builds layout for OnPaint. top and left grow to the furthest bottom
		/// and right edge of the tabs painted so far, and the tab rectangle is cut from rg. The
		/// style depends on appearance and alignment, then in order on disabled, selected, hovered
		/// or normal.
		/// </summary>
		private void PaintTab(TabPage tab, Region rg, int index, System.Drawing.Graphics g, ref int top, ref int left, Rectangle clipRectangle)
		{
			FxControlStyles style;
			Rectangle rc = GetTabRect(index);
			top = Math.Max(top, rc.Bottom);
			left = Math.Max(left, rc.Right);
			rg.Exclude(rc);
			if(rc.IntersectsWith(clipRectangle))
			{
				if(this.Appearance==TabAppearance.Buttons)
				{
					if(!tab.Enabled)
					{
						style=FxControlStyles.DisabledTabPageTopButtons;
					}
					else if(SelectedTab==tab)
					{
						style=FxControlStyles.SelectedTabPageTopButtons;
					}
					else
					{
						if(rc.Contains(this.lastPoint))
						{
							style=FxControlStyles.HotTabPageTopButtons;
						}
						else
						{
							style=FxControlStyles.NormalTabPageTopButtons;
						}
					}
					// Button specific
					if(rc.Contains(this.lastPoint) && IsSpecialTab(TabPages[0]))
					{
						if(IsSpecialTab(tab))
						{
							alertTooltip.Hide(tab);
						}
						else
						{
							alertTooltip.Show(tab.Text,tab,this.lastPoint.X,0,3000);
						}
					}
				}
				else if(this.Appearance==TabAppearance.FlatButtons)
				{
					style=FxControlStyles.PushedButton;
				}
				else
				{
					// Normal TabPage
					if(this.Alignment==TabAlignment.Left)
					{
						if(!tab.Enabled)
						{
							style=FxControlStyles.DisabledTabPageTopLeft;
						}
						else if(SelectedTab==tab)
						{
							style=FxControlStyles.SelectedTabPageTopLeft;
						}
						else
						{
							if(rc.Contains(this.lastPoint))
							{
								style=FxControlStyles.HotTabPageTopLeft;
							}
							else
							{
								style=FxControlStyles.NormalTabPageTopLeft;
							}
						}
					}
					else
					{
						if(!tab.Enabled)
						{
							style=FxControlStyles.DisabledTabPageTopRight;
						}
						else if(SelectedTab==tab)
						{
							style=FxControlStyles.SelectedTabPageTopRight;
						}
						else
						{
							if(rc.Contains(this.lastPoint))
							{
								style=FxControlStyles.HotTabPageTopRight;
							}
							else
							{
								style=FxControlStyles.NormalTabPageTopRight;
							}
						}
					}
				}

				if(tab.Name==FxTabControl.SpecialTabName)
				{
					GraphicsUnit graphicsUnit = GraphicsUnit.Pixel;
					// The whole logo image, in pixels, is stretched into the tab rectangle.
					g.DrawImage(FxViewer.Skin.ApplicationLogo,rc,0,0, FxViewer.Skin.ApplicationLogo.Width, FxViewer.Skin.ApplicationLogo.Height,graphicsUnit);
				}
				else
				{
                    FxViewer.Skin.DrawButtonPiece(g, style, rc, clipRectangle, null, true);
					if(this.Focused && SelectedTab==tab)
					{
						// The focus rectangle is inset 4 px at the top and left, with its width
						// reduced by 10 and its height by 12.
						g.DrawRectangle(FxViewer.Skin.GetFocusPen(),rc.X + 4, rc.Y + 4, rc.Width - 10, rc.Height - 12);
					}
					// Captions split into lines are drawn in littleFont; the last argument
					// requests vertical text for left-aligned tabs.
					if(tab.Text.IndexOf('\n')>=0)
					{
						FxViewer.Skin.DrawText(rc, g, tab.Text, this.littleFont, style, StringAlignment.Center, StringAlignment.Center, false, Color.Empty, this.Alignment==TabAlignment.Left);
					}
					else
					{
						FxViewer.Skin.DrawText(rc, g, tab.Text, tab.Font, style, StringAlignment.Center, StringAlignment.Center, false, Color.Empty, this.Alignment==TabAlignment.Left);
					}
				}
				// Removing the tab from the clip keeps the later header and body drawing from
				// covering it.
				g.SetClip(rc, CombineMode.Exclude);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle r;
			int top = 0;
			int left = 0;
			int index = 0;
			// rg starts as the clip area and loses each painted tab; in Normal appearance whatever
			// is left after also removing the body is filled with the parent color.
			Region rg = new Region(e.ClipRectangle);
			// Mono: con las pestañas desplazadas, las anteriores a la primera visible guardan su sitio y no se pintan
			PropertyInfo showSlider = typeof(TabControl).GetProperty("ShowSlider", BindingFlags.Instance | BindingFlags.NonPublic);
			// firstTab is the first visible tab when tabs are scrolled. It is -1 when the
			// non-public ShowSlider property is absent or false, so every tab is painted.
			int firstTab = (showSlider != null && (bool)showSlider.GetValue(this, null)) ? (int)typeof(TabControl).GetProperty("SliderPos", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this, null) : -1;
			try
			{
				if(TabPages.Count>0)
				{
					foreach(TabPage tb in TabPages)
					{
						if(index >= firstTab)
						{
							PaintTab(tb, rg, index, g, ref top, ref left, e.ClipRectangle);
						}
						index++;
					}
				}

				// Button appearances draw a header strip from 0 down to the tabs' bottom edge,
				// then the body below it.
				if(this.Appearance!=TabAppearance.Normal)
				{
					r = this.ClientRectangle;
					r.Height = top;
                    FxViewer.Skin.DrawButtonPiece(g, this.Appearance == TabAppearance.FlatButtons ? FxControlStyles.DefaultHeaderButtonFlat : FxControlStyles.DefaultHeaderButton, r, e.ClipRectangle, null, true);
					g.SetClip(r, CombineMode.Exclude);
	
					r = this.ClientRectangle;
					r.Y = top;
					r.Height -= top;
                    FxViewer.Skin.DrawButtonPiece(g, FxControlStyles.DefaultHeaderBottom, r, e.ClipRectangle);
					g.SetClip(r, CombineMode.Exclude);
				}
				else
				{
					// Windows tab!
					top-=3;
					left-=3;

					// Default method
					r =  ClientRectangle;
					// The body starts 3 px inside the tab strip's far edge, beside left-aligned
					// tabs or below top ones; for example, tabs ending at y 27 give a body
					// starting at y 24.
					if(this.Alignment == TabAlignment.Left)
					{
						r.X = left;
						r.Width -= left;
					}
					else
					{
						r.Y = top;
						r.Height -= top;
					}
                    FxViewer.Skin.DrawButtonPiece(g, FxControlStyles.DefaultHeaderBottom, r, e.ClipRectangle);
					g.SetClip(r, CombineMode.Exclude);
					rg.Exclude(r);
					e.Graphics.FillRegion(FxViewer.Skin.GetBrush(FxViewer.GetBackColor(this.Parent)), rg);
				}

				// Mono no pinta (UserPaint) las flechas que desplazan las pestañas que no caben: se pintan aqui
				if(firstTab >= 0)
				{
					// The clip is cleared so the scroll buttons are drawn even over areas excluded
					// earlier.
					g.ResetClip();
					ControlPaint.DrawScrollButton(g, (Rectangle)typeof(TabControl).GetProperty("LeftScrollButtonArea", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this, null), ScrollButton.Left, ButtonState.Normal);
					ControlPaint.DrawScrollButton(g, (Rectangle)typeof(TabControl).GetProperty("RightScrollButtonArea", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this, null), ScrollButton.Right, ButtonState.Normal);
				}
			}
			finally
			{
                if (rg!=null)
				    rg.Dispose();
			}
		}

		/// <summary>
		/// Counts progress through the key sequence T, R, A, C, E, S, from 0 to 6.
		/// </summary>
		int intReloadTraces=0;
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Arrows match on KeyData, so arrows with a modifier fall through to the reset branch,
			// while letters match on KeyCode and ignore modifiers. Any other key resets the count,
			// and a T in mid-sequence also resets to 0 rather than 1.
			if(e.KeyData==Keys.Left)
			{
				lastAction = TabActions.KeyBoardLeft;
			}
			else if(e.KeyData==Keys.Right)
			{
				lastAction = TabActions.KeyBoardRight;
			}
			else if(e.KeyCode==Keys.T && intReloadTraces==0)
			{
				intReloadTraces=1;
			}
			else if(e.KeyCode==Keys.R && intReloadTraces==1)
			{
				intReloadTraces++;
			}
			else if(e.KeyCode==Keys.A && intReloadTraces==2)
			{
				intReloadTraces++;
			}
			else if(e.KeyCode==Keys.C && intReloadTraces==3)
			{
				intReloadTraces++;
			}
			else if(e.KeyCode==Keys.E && intReloadTraces==4)
			{
				intReloadTraces++;
			}
			else if(e.KeyCode==Keys.S && intReloadTraces==5)
			{
				intReloadTraces++;
			}
			else
			{
				intReloadTraces=0;
			}
			// On the sixth key of the sequence the event is raised and counting starts again.
			if(intReloadTraces==6)
			{
				// SpecialKeyPressed
				if(specialKeyPressed!=null)
				{
					specialKeyPressed(this,EventArgs.Empty);
				}
				intReloadTraces=0;
			}
			base.OnKeyDown (e);
		}


		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

        #endregion

        /// <summary>
        /// littleFont is derived from Font at construction, so later Font changes do not update it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SizeMode = TabSizeMode.Fixed;
            this.littleFont = new Font(this.Font.FontFamily,6F);
            this.alertTooltip = new ToolTip();
            this.alertTooltip.ShowAlways = true;
        }

        private bool minimizable = false;
        public bool Minimizable
        {
            get { return this.minimizable; }
            set { this.minimizable = value; }
        }

        /// <summary>
        /// Thickness of the tab strip taken from the first tab: width for side alignments, height
        /// otherwise, and 0 with no tabs.
        /// </summary>
        public int TabSize
        {
            get
            {
                int h = 0;
                if (this.TabCount > 0)
                {
                    if (this.Alignment == TabAlignment.Left || this.Alignment == TabAlignment.Right)
                    {
                        Rectangle rc = GetTabRect(0);
                        h = rc.Width;
                    }
                    else
                    {
                        h = GetTabRect(0).Height;
                    }
                }
                return h;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button marks the next selection change as mouse-driven; other buttons
            // leave lastAction unchanged.
            if (e.Button == MouseButtons.Left)
            {
                lastAction = TabActions.Mouse;
            }

            base.OnMouseDown(e);
        }
	}
}
