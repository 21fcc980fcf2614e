using System;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Valores de SpvRecordedEventSearch.EventSearchState: 0 búsqueda por eventos cerrada, 1 abierta, 2 búsqueda VMD cerrada, 3 abierta.
	/// </summary>
	public sealed class RecordedEventSearchStates
	{
		/// <summary>
		/// The constructor is private because the class only holds constants. The states are plain
		/// ints, so nothing here rejects a value outside 0 to 3.
		/// </summary>
		private RecordedEventSearchStates()
		{
		}

		/// <summary>
		/// Búsqueda por eventos cerrada
		/// </summary>
		public const int Disabled = 0;
		/// <summary>
		/// Búsqueda por eventos abierta: la rejilla de eventos muestra los eventos del día
		/// </summary>
		public const int Enabled = 1;
		/// <summary>
		/// Búsqueda VMD cerrada: la búsqueda está activa mientras se ven los datos VMD
		/// </summary>
		public const int TemporaryEnabled = 2;
		/// <summary>
		/// Búsqueda VMD abierta: la rejilla muestra los eventos VMD, sincronizados al ir a cada uno
		/// </summary>
		public const int SynchronizedEnabledForEvents = 3;
	}
}
