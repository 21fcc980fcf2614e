namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Valores del ultimo argumento de ShowMessageBox (tiempo de espera en segundos):
	/// DontCare deja el mensaje abierto hasta que el usuario responde, sin tocar la pila de ventanas.
	/// </summary>
	public static class FxStackChange
	{
		/// <summary>
		/// Zero is the timeout value meaning no automatic close.
		/// </summary>
		public const int DontCare = 0;
	}
}
