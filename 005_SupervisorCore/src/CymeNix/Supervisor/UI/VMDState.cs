using System;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Valores de SpvVideoMiscRecordedControls.RecordedVMDState.
	/// </summary>
	public sealed class VMDState
	{
		/// <summary>
		/// Private constructor: only a holder of int constants, never instantiated.
		/// </summary>
		private VMDState()
		{
		}

		/// <summary>
		/// Sin VMD: se ve el vídeo grabado
		/// </summary>
		public const int Default = 0;
		/// <summary>
		/// Se ve la configuración VMD sobre la imagen
		/// </summary>
		public const int Vis = 1;
	}
}
