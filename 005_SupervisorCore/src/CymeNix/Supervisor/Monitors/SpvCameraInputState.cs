using System;

namespace CymeNix.Supervisor.Monitors
{
	/// <summary>
	/// Valores de SpvMonitor.State: si el monitor muestra el vídeo de las alarmas.
	/// </summary>
	public sealed class SpvCameraInputState
	{
		/// <summary>
		/// Private constructor, because the class only holds constants for SpvMonitor.State and is
		/// never instantiated.
		/// </summary>
		private SpvCameraInputState()
		{
		}

		/// <summary>
		/// El monitor no muestra el vídeo de las alarmas
		/// </summary>
		public const int Normal = 0;
		/// <summary>
		/// El monitor muestra el vídeo de las alarmas
		/// </summary>
		public const int Alert = 1;
	}
}
