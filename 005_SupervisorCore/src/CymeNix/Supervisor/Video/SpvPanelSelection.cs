using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Valores de FxGrid.BorderSelection para las rejillas de vídeo.
	/// </summary>
	public sealed class SpvPanelSelection
	{
		/// <summary>
		/// The constructor is private because the class only holds constants and is never
		/// instantiated.
		/// </summary>
		private SpvPanelSelection()
		{
		}

		/// <summary>
		/// Sin borde de selección: la celda seleccionada se ve sobre el fondo (rejilla 1x1)
		/// </summary>
		public const int Background = 0;
	}
}
