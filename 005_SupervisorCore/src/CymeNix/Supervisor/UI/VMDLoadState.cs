using System;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Valores de SpvVideoMiscRecordedControls.LoadVMDState.
	/// </summary>
	public sealed class VMDLoadState
	{
		/// <summary>
		/// Private constructor: this class only holds int constants and is never instantiated.
		/// </summary>
		private VMDLoadState()
		{
		}

		/// <summary>
		/// Sin cargar: el botón ofrece ver las cuadrículas
		/// </summary>
		public const int Default = 0;
		/// <summary>
		/// Cuadrículas VMD elegidas: el botón ofrece cargar los datos VMD
		/// </summary>
		public const int VMDData = 3;
	}
}
