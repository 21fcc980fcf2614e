namespace CymeNix.Supervisor.UI {
	/// <summary>
	/// Indices de los colores de la paleta de comandos de los controles de eventos de video (SpvVideoEventControls):
	/// cada boton es el area de la imagen de la paleta pintada con su color. El indice 0 es el fondo.
	/// </summary>
	public static class PaletteColor {
		/// <summary>
		/// Colours start at 1 because index 0 is the palette background.
		/// </summary>
		public const int Yellow = 1;
		public const int Blue = 2;
		public const int Orange = 3;
		public const int Green = 4;
	}
}
