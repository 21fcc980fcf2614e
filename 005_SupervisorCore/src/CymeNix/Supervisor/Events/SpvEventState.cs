using System;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Estado de un aviso o de un error de una unidad (valor de State): abierto mientras dura, cerrado cuando acaba.
	/// </summary>
	public enum SpvEventState
	{
		Open = 0,
		Closed = 1,
		/// <summary>
		/// Close is an alias of Closed; both have the value 1.
		/// </summary>
		Close = Closed
	}
}
