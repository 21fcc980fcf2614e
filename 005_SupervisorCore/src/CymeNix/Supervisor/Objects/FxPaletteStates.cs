using System;

namespace CymeNix.Supervisor.Objects
{
	/// <summary>
	/// Estados de la paleta de comandos de SpvRoot (FxClass.PaletteStates): ademas del estado normal, la imagen
	/// de la paleta tiene las filas de los comandos mientras se conecta a la base de datos y una vez conectado.
	/// </summary>
	[Flags]
	public enum FxPaletteStates
	{
		/// <summary>
		/// These are flags, so values combine bitwise; None is zero and never tests as set.
		/// </summary>
		None = 0,
		ConnectToDb = 1,
		Connected = 2
	}
}
