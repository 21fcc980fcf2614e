using System;

namespace CymeNix.Framework
{
	/// <summary>
	/// Una opcion de una propiedad con lista de valores: el valor, su texto (localizable) y su icono.
	/// </summary>
	[Serializable]
	public class FxPropertyOption : IComparable
	{
		/// <summary>
		/// Equality and hash use only this value, while CompareTo orders by translated label, so a
		/// CompareTo of 0 does not mean Equals and equal options may sort apart.
		/// </summary>
		private object value;
		private string localizableLabel;
		/// <summary>
		/// -1 means no icon; only the three-argument constructor sets another index.
		/// </summary>
		private int imageIndex = -1;

		public FxPropertyOption(object value, string label)
		{
			this.value = value;
			this.localizableLabel = label;
		}

		public FxPropertyOption(object value, string label, int imageIndex) : this(value, label)
		{
			this.imageIndex = imageIndex;
		}

		public object Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Texto de la opcion sin traducir (una clave "!str..." o un texto literal).
		/// </summary>
		public string LocalizableLabel
		{
			get { return this.localizableLabel; }
		}

		/// <summary>
		/// Texto de la opcion en el idioma actual.
		/// </summary>
		public string Label
		{
			get
			{
				// Falls back to the untranslated text while no framework or translator exists, so
				// Label works before start-up.
				if (this.localizableLabel != null && FxFramework.Framework != null && FxFramework.Framework.Translator != null)
					return FxFramework.Framework.Translator.GetLocalizedString(this.localizableLabel);
				return this.localizableLabel;
			}
		}

		/// <summary>
		/// Comentario que se muestra al elegir la opcion (null si no hay).
		/// </summary>
		public string LocalizableComment { get; set; }

		public int ImageIndex
		{
			get { return this.imageIndex; }
		}

		/// <summary>
		/// Dos opciones son la misma si tienen el mismo valor (los combos rehacen su lista al desplegarse).
		/// </summary>
		public override bool Equals(object obj)
		{
			FxPropertyOption other = obj as FxPropertyOption;
			return other != null && Object.Equals(this.value, other.value);
		}

		public override int GetHashCode()
		{
			// Matches Equals: a null value hashes to 0, and Object.Equals treats two null values
			// as equal.
			return this.value == null ? 0 : this.value.GetHashCode();
		}

		public override string ToString()
		{
			return this.Label;
		}

		/// <summary>
		/// Las opciones se ordenan por su texto (las listas ordenadas de los combos).
		/// </summary>
		public int CompareTo(object obj)
		{
			FxPropertyOption other = obj as FxPropertyOption;
			// A null or non-option argument sorts before this option; the comparison is
			// culture-sensitive, so the order can change with the current culture.
			return other == null ? 1 : string.Compare(this.Label, other.Label, StringComparison.CurrentCulture);
		}
	}
}
