using System;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Valores de la propiedad State (índice del icono de estado) de las unidades, cámaras, entradas y salidas de una unidad VS.
	/// </summary>
	public sealed class SpvObjectState
	{
		private SpvObjectState()
		{
		}

		#region Unidad
		/// <summary>
		/// Unidad correcta (SpvUnitStates.Ok).
		/// </summary>
		public const int ObjectOk = (int)SpvUnitStates.Ok;
		#endregion

		#region Cámaras
		/// <summary>
		/// Cámara grabando en continuo.
		/// </summary>
		public const int CameraRecording = 1;
		/// <summary>
		/// Cámara grabando por evento.
		/// </summary>
		public const int CameraRecordingEvent = 2;
		/// <summary>
		/// Cámara grabando por alarma.
		/// </summary>
		public const int CameraRecordingAlarm = 4;
		/// <summary>
		/// Cámara en reposo (sin grabar).
		/// </summary>
		public const int CameraIdle = 0;
		/// <summary>
		/// Cámara sin señal de vídeo.
		/// </summary>
		public const int CameraLostSignal = 5;
		/// <summary>
		/// Cámara desactivada: la unidad no la carga (FxObjectState.NotLoaded, no cuenta como error de grabación).
		/// </summary>
		public const int CameraDeactivated = FxObjectState.NotLoaded;
		#endregion

		#region Entradas binarias
		// Entrada normalmente cerrada: desactivada / activada; normalmente abierta: abierta / cerrada
		public const int BinaryInputsOff = 0;
		public const int BinaryInputsOn = 1;
		public const int BinaryInputsNo = 2;
		public const int BinaryInputsNc = 3;
		#endregion

		#region Salidas binarias
		// Salida invertida: desactivada / activada; normalmente abierta: abierta / cerrada
		public const int BinaryOutputsOff = 0;
		public const int BinaryOutputsOn = 1;
		public const int BinaryOutputsNo = 2;
		public const int BinaryOutputsNc = 3;
		#endregion
	}
}
