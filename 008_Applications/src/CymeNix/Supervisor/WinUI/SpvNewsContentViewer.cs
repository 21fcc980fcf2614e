/*
 * A viewer control that lists news items (SpvNew) each time Value is set to an SpvNewsViewer. The
 * item whose Identifier equals channelInfoKey is not listed; it fills the header label instead.
 * The other items are kept only if not deleted and valid for the filter, then shown newest first.
 * Selecting an item shows its detail and marks it read through SaveNew, which saves an edit clone
 * and puts the cached version back into the row's Tag. Deleting saves the item as read and
 * deleted, then removes the row. Framework errors are stored in the viewer's LastError, and links
 * open only for absolute http or https addresses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Visor de las noticias (SpvNewsViewer): lista las noticias (SpvNew) descargadas del canal RSS de información,
	/// muestra el detalle de la seleccionada y la marca como leída; permite borrar noticias.
	/// </summary>
	public class SpvNewsContentViewer : FxContentViewer
	{
		/// <summary> 
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label channelLabel;
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.ListView newsList;
		private System.Windows.Forms.ColumnHeader dateColumn;
		private System.Windows.Forms.ColumnHeader titleColumn;
		private System.Windows.Forms.TextBox detailText;
		private System.Windows.Forms.LinkLabel linkLabel;
		private System.Windows.Forms.Button deleteButton;

		/// <summary>
		/// Identificador de la noticia que guarda la información del canal
		/// </summary>
		private const string channelInfoKey = "-1 key";

		#region Constructor y Dispose
		public SpvNewsContentViewer()
		{
			// InitializeComponent must run first so the columns and button exist before their
			// texts are set from translation keys.
			InitializeComponent();

			this.dateColumn.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvNewNewDateLabel");
			this.titleColumn.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxDBObjectNameLabel");
			this.deleteButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvNewIsDeletedLabel");
		}

		/// <summary> 
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Código generado por el Diseñador de componentes
		private void InitializeComponent()
		{
			this.channelLabel = new System.Windows.Forms.Label();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.newsList = new System.Windows.Forms.ListView();
			this.dateColumn = new System.Windows.Forms.ColumnHeader();
			this.titleColumn = new System.Windows.Forms.ColumnHeader();
			this.detailText = new System.Windows.Forms.TextBox();
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.deleteButton = new System.Windows.Forms.Button();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// channelLabel
			// 
			this.channelLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.channelLabel.Name = "channelLabel";
			this.channelLabel.Size = new System.Drawing.Size(600, 40);
			this.channelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer.Panel1.Controls.Add(this.newsList);
			this.splitContainer.Panel2.Controls.Add(this.detailText);
			this.splitContainer.Panel2.Controls.Add(this.linkLabel);
			this.splitContainer.Panel2.Controls.Add(this.deleteButton);
			this.splitContainer.Size = new System.Drawing.Size(600, 400);
			this.splitContainer.SplitterDistance = 180;
			// 
			// newsList
			// 
			this.newsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.dateColumn, this.titleColumn });
			this.newsList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.newsList.FullRowSelect = true;
			this.newsList.HideSelection = false;
			this.newsList.MultiSelect = false;
			this.newsList.Name = "newsList";
			this.newsList.View = System.Windows.Forms.View.Details;
			this.newsList.SelectedIndexChanged += new System.EventHandler(this.newsList_SelectedIndexChanged);
			// 
			// dateColumn
			// 
			this.dateColumn.Width = 120;
			// 
			// titleColumn
			// 
			this.titleColumn.Width = 440;
			// 
			// detailText
			// 
			this.detailText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.detailText.Multiline = true;
			this.detailText.Name = "detailText";
			this.detailText.ReadOnly = true;
			this.detailText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			// 
			// linkLabel
			// 
			this.linkLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(600, 20);
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			// 
			// deleteButton
			// 
			this.deleteButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.deleteButton.Enabled = false;
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(600, 24);
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// SpvNewsContentViewer
			// 
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.channelLabel);
			this.Name = "SpvNewsContentViewer";
			this.Size = new System.Drawing.Size(600, 440);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.Panel2.PerformLayout();
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Propiedades de la clase
		public override object Value
		{
			get { return base.Value; }
			set
			{
				// Every assignment reloads from the database, even if the same value is assigned
				// again.
				base.Value = value;
				this.LoadNews();
			}
		}

		public override int MinWidth
		{
			get { return 400; }
		}

		public override int MinHeight
		{
			get { return 300; }
		}

		public override FxWidthStyle WidthStyle
		{
			get { return FxWidthStyle.Variable; }
		}

		public override FxHeightStyle HeightStyle
		{
			get { return FxHeightStyle.Variable; }
		}
		#endregion

		#region Métodos privados
		/// <summary>
		/// Carga las noticias de la base de datos: la información del canal arriba y las noticias válidas para la licencia, de la más reciente a la más antigua.
		/// </summary>
		private void LoadNews()
		{
			// EndUpdate runs in the finally block, so list redrawing resumes even after an early
			// return or an exception.
			this.newsList.BeginUpdate();
			try
			{
				this.newsList.Items.Clear();
				this.channelLabel.Text = "";
				// Clears the detail pane and disables Delete before loading, so no stale selection
				// stays visible.
				this.ShowDetail(null);

				SpvNewsViewer newsViewer = base.Value as SpvNewsViewer;
				if (newsViewer == null)
				{
					return;
				}

				try
				{
					// All SpvNew objects are fetched, and the filtering below happens in memory.
					FxCollection collection = new FxCollection(typeof(SpvNew));
					collection.GetObjects();

					List<SpvNew> news = new List<SpvNew>();
					foreach (SpvNew item in collection.Objects)
					{
						if (item.Identifier == channelInfoKey)
						{
							// The label joins name, description and error, each on its own line,
							// leaving out empty parts.
							this.channelLabel.Text = item.Name + (string.IsNullOrEmpty(item.Description) ? "" : Environment.NewLine + item.Description)
								+ (string.IsNullOrEmpty(item.ErrorMsg) ? "" : Environment.NewLine + item.ErrorMsg);
						}
						else if (!item.IsDeleted && item.IsValidForFilter())
						{
							news.Add(item);
						}
					}
					// Compares b to a, so the list is sorted by date in descending order (newest
					// first).
					news.Sort(delegate(SpvNew a, SpvNew b) { return b.NewDate.CompareTo(a.NewDate); });

					foreach (SpvNew item in news)
					{
						ListViewItem listItem = new ListViewItem(item.NewDate.ToString("g"));
						listItem.SubItems.Add(item.Name);
						// The Tag holds the SpvNew object that the selection and delete handlers
						// read back.
						listItem.Tag = item;
						this.SetReadedFont(listItem, item.IsReaded);
						this.newsList.Items.Add(listItem);
					}
					newsViewer.LastError = null;
				}
				catch (FxException ex)
				{
					// Only FxException is caught. The label then shows its translated message, and
					// any other exception propagates.
					newsViewer.LastError = ex;
					this.channelLabel.Text = FxFramework.Framework.Translator.GetLocalizedString(ex.Message);
				}
			}
			finally
			{
				this.newsList.EndUpdate();
			}
		}

		/// <summary>
		/// Las noticias sin leer se muestran en negrita.
		/// </summary>
		private void SetReadedFont(ListViewItem listItem, bool readed)
		{
			// Unread items are bold and read items are regular. A new Font is created on every
			// call.
			listItem.Font = new Font(this.newsList.Font, readed ? FontStyle.Regular : FontStyle.Bold);
		}

		/// <summary>
		/// Muestra el detalle de una noticia.
		/// </summary>
		private void ShowDetail(SpvNew item)
		{
			if (item == null)
			{
				this.detailText.Text = "";
				this.linkLabel.Text = "";
				this.linkLabel.Tag = null;
				this.deleteButton.Enabled = false;
			}
			else
			{
				this.detailText.Text = item.Name + Environment.NewLine + item.NewDate.ToString("f") + Environment.NewLine + Environment.NewLine + item.Description;
				// Shows LinkText when present and the raw link otherwise. The Tag keeps the raw
				// link for the click handler.
				this.linkLabel.Text = string.IsNullOrEmpty(item.LinkText) ? item.Link : item.LinkText;
				this.linkLabel.Tag = item.Link;
				this.deleteButton.Enabled = true;
			}
		}

		/// <summary>
		/// Guarda un cambio de una noticia y vuelve a comprobar si quedan noticias sin leer.
		/// </summary>
		private SpvNew SaveNew(SpvNew item, bool readed, bool deleted)
		{
			// The listed object is not modified. Changes go to an edit clone, and the cached
			// version is returned so the caller can replace its Tag.
			SpvNew edit = (SpvNew)item.GetEditClone();
			edit.IsReaded = readed;
			edit.IsDeleted = deleted;
			edit.Save();

			// When Client is null, the unread check is skipped.
			if (FxFramework.Client != null)
			{
				FxFramework.Client.CheckNewsUnreaded();
			}
			return (SpvNew)edit.GetCachedVersion();
		}
		#endregion

		#region Event handlers
		private void newsList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.newsList.SelectedItems.Count == 0)
			{
				this.ShowDetail(null);
				return;
			}

			ListViewItem listItem = this.newsList.SelectedItems[0];
			SpvNew item = listItem.Tag as SpvNew;
			this.ShowDetail(item);

			// Only unread items are saved, so selecting a read item again writes nothing. If the
			// save fails, the row stays bold and keeps its old Tag, so the next selection tries
			// again.
			if (item != null && !item.IsReaded)
			{
				try
				{
					listItem.Tag = this.SaveNew(item, true, false);
					this.SetReadedFont(listItem, true);
				}
				catch (FxException ex)
				{
					SpvNewsViewer newsViewer = base.Value as SpvNewsViewer;
					if (newsViewer != null)
					{
						newsViewer.LastError = ex;
					}
					Trace.WriteLine("Error saving news: " + ex.Message);
				}
			}
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			if (this.newsList.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem listItem = this.newsList.SelectedItems[0];
			SpvNew item = listItem.Tag as SpvNew;
			if (item != null)
			{
				try
				{
					// The row is removed only after the save succeeds. A failure leaves the list
					// unchanged.
					this.SaveNew(item, true, true);
					this.newsList.Items.Remove(listItem);
					this.ShowDetail(null);
				}
				catch (FxException ex)
				{
					SpvNewsViewer newsViewer = base.Value as SpvNewsViewer;
					if (newsViewer != null)
					{
						newsViewer.LastError = ex;
					}
					Trace.WriteLine("Error deleting news: " + ex.Message);
				}
			}
		}

		private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string link = this.linkLabel.Tag as string;
			Uri uri;
			// Links that are empty, relative or not http/https are ignored without any message.
			if (!string.IsNullOrEmpty(link) && Uri.TryCreate(link, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				try
				{
					// Failures to start the link are only written to the trace.
					Process.Start(uri.AbsoluteUri);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error opening news link " + link + ": " + ex.Message);
				}
			}
		}
		#endregion
	}
}
