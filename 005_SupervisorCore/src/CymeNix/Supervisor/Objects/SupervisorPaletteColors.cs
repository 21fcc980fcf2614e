namespace CymeNix.Supervisor.Objects
{
	/// <summary>
	/// Indices de los colores de la paleta de comandos de SpvRoot (la barra de estado): cada comando de la
	/// barra (FxCommand.PaletteColor) es el area de la imagen SpvRootCommandPalette.png pintada con su color.
	/// El indice 0 es el fondo.
	/// </summary>
	public enum SupervisorPaletteColors
	{
		/// <summary>
		/// Starts at 1 because index 0 is the background. The rest count up from there, so News is
		/// 11.
		/// </summary>
		SquareTask = 1,
		RectangleInformation1,
		RectangleInformation2,
		RectangleInformation3,
		RectangleAlert,
		ArrowUp,
		NoVAVSoundIcon,
		Upgrades,
		Calendar,
		CaptureMonitor,
		News
	}
}
