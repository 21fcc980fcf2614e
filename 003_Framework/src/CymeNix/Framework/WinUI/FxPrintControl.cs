using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Impresion de un documento con el dialogo de impresora: avisa antes de empezar
	/// (BeforePrintDocument) y pide cada pagina (BeginPrintDocument).
	/// </summary>
	public class FxPrintControl : IDisposable
	{
		private Control owner;
		/// <summary>
		/// Owned by this instance and released in Dispose.
		/// </summary>
		private PrintDocument document = new PrintDocument();

		public event PrintEventHandler BeforePrintDocument;
		public event PrintPageEventHandler BeginPrintDocument;

		public FxPrintControl(Control owner)
		{
			this.owner = owner;
			this.document.BeginPrint += new PrintEventHandler(this.document_BeginPrint);
			this.document.PrintPage += new PrintPageEventHandler(this.document_PrintPage);
		}

		/// <summary>
		/// Pide la impresora al usuario e imprime el documento
		/// </summary>
		public void PrintDocument()
		{
			using (PrintDialog dialog = new PrintDialog())
			{
				dialog.Document = this.document;
				// Selects the newer Windows print dialog.
				dialog.UseEXDialog = true;
				// Without an owner the dialog is shown unparented.
				DialogResult result = this.owner == null ? dialog.ShowDialog() : dialog.ShowDialog(this.owner);
				if (result == DialogResult.OK)
				{
					// Nothing is printed when the user cancels.
					this.document.Print();
				}
			}
		}

		private void document_BeginPrint(object sender, PrintEventArgs e)
		{
			if (this.BeforePrintDocument != null)
			{
				// Subscribers receive this control as sender, not the PrintDocument.
				this.BeforePrintDocument(this, e);
			}
		}

		private void document_PrintPage(object sender, PrintPageEventArgs e)
		{
			if (this.BeginPrintDocument != null)
			{
				this.BeginPrintDocument(this, e);
			}
		}

		public void Dispose()
		{
			// Handlers are detached before the document is disposed.
			this.document.BeginPrint -= new PrintEventHandler(this.document_BeginPrint);
			this.document.PrintPage -= new PrintPageEventHandler(this.document_PrintPage);
			this.document.Dispose();
		}
	}
}
