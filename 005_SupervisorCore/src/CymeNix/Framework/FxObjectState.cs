using System;

namespace CymeNix.Framework
{
	/// <summary>
	/// Valores generales de FxDBObject.State para los objetos que no tienen estados propios.
	/// </summary>
	public sealed class FxObjectState
	{
		/// <summary>
		/// Holds only constants; the private constructor keeps it from being instantiated.
		/// </summary>
		private FxObjectState()
		{
		}

		/// <summary>
		/// Objeto guardado (valor por defecto; un evento VAV aún no procesado)
		/// </summary>
		public const int Saved = 0;
		/// <summary>
		/// Objeto procesado que se conserva (un evento VAV ya atendido)
		/// </summary>
		public const int PersistentState = 1;
		/// <summary>
		/// Objeto en edición (vistas y paneles de monitor)
		/// </summary>
		public const int Editing = 2;
		/// <summary>
		/// Objeto aún no cargado en los monitores (presentaciones globales)
		/// </summary>
		public const int NotLoaded = 3;
		/// <summary>
		/// Objeto no cargado (el mismo estado que NotLoaded: una cámara desactivada en su unidad)
		/// </summary>
		public const int Unload = NotLoaded;
		/// <summary>
		/// Objeto borrado
		/// </summary>
		public const int Deleted = -1;
	}
}
