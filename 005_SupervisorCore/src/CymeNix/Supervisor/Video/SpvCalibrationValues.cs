using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Valores de calibración de la imagen (brillo, contraste y saturación) de una cámara, guardados por la conexión
	/// del cliente (SpvClientConnection.CalibrationCamera) para aplicarlos de nuevo a cada flujo de vídeo de la cámara.
	/// Un valor igual a ushort.MaxValue indica que aún no se conoce: se toma del primer flujo de vídeo.
	/// </summary>
	[Serializable]
	public class SpvCalibrationValues
	{
		#region Constantes
		/// <summary>
		/// Valor mínimo de brillo, contraste y saturación del visor de vídeo
		/// </summary>
		public const int MinValue = 0;
		/// <summary>
		/// Valor máximo de brillo, contraste y saturación del visor de vídeo
		/// </summary>
		public const int MaxValue = 255;
		/// <summary>
		/// Valor aún no conocido
		/// </summary>
		public const int UnknownValue = ushort.MaxValue;
		#endregion

		#region Variables
		/// <summary>
		/// Every field starts at UnknownValue (65535). That is outside 0..255, so CheckValue
		/// rejects it until a real value is stored.
		/// </summary>
		private int brightness = UnknownValue;
		private int contrast = UnknownValue;
		private int saturation = UnknownValue;
		#endregion

		public SpvCalibrationValues()
		{
		}

		#region Propiedades
		/// <summary>
		/// Brillo
		/// </summary>
		public int Brightness
		{
			get { return this.brightness; }
			// The setters store any int unchecked. Use the Check methods before sending a value to
			// the viewer.
			set { this.brightness = value; }
		}

		/// <summary>
		/// Contraste
		/// </summary>
		public int Contrast
		{
			get { return this.contrast; }
			set { this.contrast = value; }
		}

		/// <summary>
		/// Saturación
		/// </summary>
		public int Saturation
		{
			get { return this.saturation; }
			set { this.saturation = value; }
		}
		#endregion

		#region Comprobación de valores
		/// <summary>
		/// Indica si el valor de brillo puede enviarse al visor de vídeo
		/// </summary>
		public static bool CheckBrightnessValue(int value)
		{
			return CheckValue(value);
		}

		/// <summary>
		/// Indica si el valor de contraste puede enviarse al visor de vídeo
		/// </summary>
		public static bool CheckContrastValue(int value)
		{
			return CheckValue(value);
		}

		/// <summary>
		/// Indica si el valor de saturación puede enviarse al visor de vídeo
		/// </summary>
		public static bool CheckSaturationValue(int value)
		{
			return CheckValue(value);
		}

		/// <summary>
		/// Inclusive range: 0 and 255 pass, while -1, 256 and UnknownValue fail.
		/// </summary>
		private static bool CheckValue(int value)
		{
			return value >= MinValue && value <= MaxValue;
		}
		#endregion
	}
}
