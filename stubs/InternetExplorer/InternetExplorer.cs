// Stand-in for Internet Explorer's automation object (COM CLSID 0002DF01-0000-0000-C000-000000000046), which
// these machines lack. FxInternetExplorerWrapper (005_SupervisorCore) creates it instead of the COM object under
// Mono and drives it late-bound exactly as it drives Internet Explorer (InvokeMember of ToolBar, FullScreen,
// StatusBar, MenuBar, AddressBar, Left, Top, Width, Height, Visible, Navigate, HWND, Quit and Busy).
// It is a plain window that fetches the page it is sent to (WebClient) and shows its text; Quit closes it, and
// once it is closed (by Quit or by the user) Busy throws, as the automation object of a closed Internet Explorer
// does: that is how the wrapper's timer learns that it was closed and raises OnQuit.
// Compiled into Supervisor.Core (see Supervisor.Core.csproj).
using System;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CymeNix.Stubs
{
	public class InternetExplorer
	{
		private readonly Form window = new Form();
		private readonly TextBox address = new TextBox();
		private readonly TextBox page = new TextBox();
		private readonly StatusStrip statusBar = new StatusStrip();
		private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
		private bool closed;
		private bool busy;
		private string locationUrl = "";

		public InternetExplorer()
		{
			this.window.Text = "Internet Explorer";
			this.window.StartPosition = FormStartPosition.Manual;
			this.window.Size = new Size(800, 600);
			this.page.Multiline = true;
			this.page.ReadOnly = true;
			this.page.ScrollBars = ScrollBars.Both;
			this.page.WordWrap = false;
			this.page.Dock = DockStyle.Fill;
			this.page.Font = new Font(FontFamily.GenericMonospace, 9f);
			this.address.ReadOnly = true;
			this.address.Dock = DockStyle.Top;
			this.statusBar.Items.Add(this.status);
			this.window.Controls.Add(this.page);
			this.window.Controls.Add(this.address);
			this.window.Controls.Add(this.statusBar);
			this.window.FormClosed += (sender, e) => this.closed = true;
		}

		private void CheckOpen()
		{
			if (this.closed)
				throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
		}

		// The bars: ToolBar is set as an int by the wrapper, the others as booleans
		public int ToolBar { get; set; }
		public bool FullScreen { get; set; }
		public bool MenuBar { get; set; }

		public bool StatusBar
		{
			get { return this.statusBar.Visible; }
			set { this.statusBar.Visible = value; }
		}

		public bool AddressBar
		{
			get { return this.address.Visible; }
			set { this.address.Visible = value; }
		}

		public int Left
		{
			get { return this.window.Left; }
			set { this.window.Left = value; }
		}

		public int Top
		{
			get { return this.window.Top; }
			set { this.window.Top = value; }
		}

		public int Width
		{
			get { return this.window.Width; }
			set { this.window.Width = value; }
		}

		public int Height
		{
			get { return this.window.Height; }
			set { this.window.Height = value; }
		}

		public bool Visible
		{
			get { return !this.closed && this.window.Visible; }
			set
			{
				this.CheckOpen();
				if (value)
				{
					this.window.Show();
					this.window.Activate();
				}
				else
					this.window.Hide();
			}
		}

		/// <summary>The window's handle, as Internet Explorer's HWND (what the wrapper hands to SetForegroundWindow)</summary>
		public int HWND
		{
			get
			{
				this.CheckOpen();
				return unchecked((int)this.window.Handle.ToInt64());
			}
		}

		/// <summary>True while the page is being fetched; throws once the window is closed</summary>
		public bool Busy
		{
			get
			{
				this.CheckOpen();
				return this.busy;
			}
		}

		public string LocationURL
		{
			get { return this.locationUrl; }
		}

		public string LocationName
		{
			get { return this.window.Text; }
		}

		/// <summary>The text shown for the page (what a person reads in the window)</summary>
		public string PageText
		{
			get { return this.page.Text; }
		}

		/// <summary>Fetches the page and shows it when it arrives</summary>
		public void Navigate(string url)
		{
			this.CheckOpen();
			this.locationUrl = url;
			this.address.Text = url;
			this.page.Text = "";
			this.status.Text = "Opening " + url + "...";
			this.busy = true;
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			client.DownloadStringCompleted += (sender, e) =>
			{
				client.Dispose();
				if (this.closed)
					return;
				MethodInvoker show = () =>
				{
					if (this.closed)
						return;
					this.busy = false;
					if (e.Error != null)
					{
						this.window.Text = "Cannot display the webpage - Internet Explorer";
						this.page.Text = "Internet Explorer cannot display the webpage\r\n\r\n" + url + "\r\n\r\n" + e.Error.Message;
						this.status.Text = "Error";
					}
					else
					{
						Match title = Regex.Match(e.Result, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
						this.window.Text = (title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) + " - " : "") + "Internet Explorer";
						this.page.Text = Text(e.Result);
						this.status.Text = "Done";
					}
				};
				if (this.window.IsHandleCreated && this.window.InvokeRequired)
					this.window.BeginInvoke(show);
				else
					show();
			};
			client.DownloadStringAsync(new Uri(url));
		}

		/// <summary>Closes the window, as Internet Explorer's Quit does</summary>
		public void Quit()
		{
			if (!this.closed)
			{
				this.closed = true;
				this.window.Close();
				this.window.Dispose();
			}
		}

		/// <summary>The page's text: the markup without scripts, styles and tags, one line a block, entities decoded</summary>
		public static string Text(string html)
		{
			string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"<!--.*?-->", "", RegexOptions.Singleline);
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<(br|/?p|/?div|/?h\d|/?tr|/?table|/?ul|/?ol|li|/?form|hr|/?fieldset|legend)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<(td|th)\b[^>]*>", "\t", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<input\b[^>]*\btype=""hidden""[^>]*>", "", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<input\b[^>]*\bvalue=""([^""]*)""[^>]*>", "[$1]", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]+>", "");
			text = WebUtility.HtmlDecode(text);
			StringBuilder lines = new StringBuilder();
			foreach (string line in text.Split('\n'))
				if (line.Trim().Length > 0)
					lines.Append(line.Trim() + "\r\n");
			return lines.ToString();
		}
	}
}
