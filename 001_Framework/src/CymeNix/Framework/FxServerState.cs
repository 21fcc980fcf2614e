namespace CymeNix.Framework {
	/// <summary>
	/// Estados del servidor guardados en FxServerIdentity.State: abierto mientras un servidor usa la base de datos.
	/// </summary>
	public static class FxServerState {
		public const int Closed = 0;
		public const int Opened = 1;
	}
}
