using System;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Valores de los estados de los botones de calidad de SpvRecordedVMDLevels (HighQualityState, MediumQualityState, LowQualityState).
	/// </summary>
	public sealed class VMDQualityRadioButtonState
	{
		/// <summary>
		/// Private constructor: only a holder of int constants, never instantiated.
		/// </summary>
		private VMDQualityRadioButtonState()
		{
		}

		/// <summary>
		/// No seleccionado
		/// </summary>
		public const int Default = 0;
	}
}
