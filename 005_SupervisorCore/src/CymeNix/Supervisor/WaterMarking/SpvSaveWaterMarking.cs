using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CymeNix.Framework;

namespace CymeNix.Supervisor.WaterMarking
{
	/// <summary>
	/// Exporta una foto con marca de agua (SpvWaterMarking): pide el fichero al usuario y lo guarda sin pérdidas.
	/// </summary>
	public sealed class SpvSaveWaterMarking
	{
		/// <summary>
		/// Clave de las firmas de la marca de agua de Supervisor
		/// </summary>
		public const string Password = "CymeNix.Supervisor.WaterMarking";

		private SpvSaveWaterMarking()
		{
		}

		/// <summary>
		/// Pide al usuario un fichero y guarda en él la imagen con la marca de agua de la cámara y la unidad, y la hora actual
		/// del servidor. Devuelve el nombre del fichero, o null si el usuario cancela o no hay imagen.
		/// </summary>
		public static string SaveWaterMarkingImage(Image image, int cameraId, string unitName)
		{
			if (image == null)
				return null;

			string fileName = null;
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleSpvExportPhotoFile");
				dialog.DefaultExt = "png";
				dialog.Filter = "PNG Files (*.png)|*.png|Bitmap Files (*.bmp)|*.bmp";
				dialog.FilterIndex = 1;
				dialog.RestoreDirectory = true;

				// An empty file name is treated like a cancel.
				if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
					fileName = dialog.FileName;
			}

			if (fileName != null)
			{
				try
				{
					SpvWaterMarking waterMarking = new SpvWaterMarking();
					// (byte)cameraId keeps only the low 8 bits, so camera 300 is stored as 44.
					using (Bitmap marked = waterMarking.AddWaterMark(image, Password, FxFramework.Framework.GetServerDateTime(), (byte)cameraId, unitName))
					{
						// The format follows the chosen extension, not FilterIndex. Anything other
						// than .bmp is saved as PNG, and both are lossless, so the mark bits
						// survive.
						ImageFormat format = string.Equals(Path.GetExtension(fileName), ".bmp", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Bmp : ImageFormat.Png;
						marked.Save(fileName, format);
					}
				}
				catch (Exception e)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorSavingWaterMarking", e, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
					// Null on failure, the same as a cancel.
					fileName = null;
				}
			}
			return fileName;
		}
	}
}
