using System;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.WaterMarking
{
	/// <summary>
	/// Resultado de la comprobación de la marca de agua de una foto: los datos leídos de la marca (unidad, cámara, hora)
	/// y la imagen con los bloques modificados marcados.
	/// </summary>
	[FxClass(ObjectName="!strClassSpvWaterMarkingDialogObjectName", CommandDock=DockStyle.Bottom)]
	public class SpvWaterMarkingDialog : FxObject
	{
		#region Variables
		private string unitName;
		private string photoDate;
		private byte cameraId;
		private Image wmImage;
		private bool imageIsModify;
		private string fileName;
		#endregion

		public SpvWaterMarkingDialog()
		{
		}

		#region Propiedades
		/// <summary>
		/// Fichero comprobado
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, MaxPerRow=1)]
		public string FileName
		{
			get { return this.fileName; }
			set { this.fileName = value; }
		}

		/// <summary>
		/// Nombre de la unidad de la foto
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, MaxPerRow=1)]
		public string UnitName
		{
			get { return this.unitName; }
			set { this.unitName = value; }
		}

		/// <summary>
		/// Cámara de la foto (número en la unidad)
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, MaxPerRow=1)]
		public byte CameraId
		{
			get { return this.cameraId; }
			set { this.cameraId = value; }
		}

		/// <summary>
		/// Fecha de la foto
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, MaxPerRow=1)]
		public string PhotoDate
		{
			get { return this.photoDate; }
			set { this.photoDate = value; }
		}

		/// <summary>
		/// La imagen ha sido modificada después de marcarla
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, MaxPerRow=1)]
		public bool ImageIsModify
		{
			get { return this.imageIsModify; }
			set { this.imageIsModify = value; }
		}

		/// <summary>
		/// Imagen comprobada, con los bloques modificados marcados en rojo
		/// </summary>
		[FxProperty(NoDB=true, ReadOnly=true, SizeMode=PictureBoxSizeMode.Zoom, Width=640, Height=480)]
		public Image WMImage
		{
			get { return this.wmImage; }
			set { this.wmImage = value; }
		}
		#endregion
	}
}
