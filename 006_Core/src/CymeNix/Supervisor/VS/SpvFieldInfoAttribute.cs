using System;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Información de un campo de una unidad: su descripción (clave de traducción) y si su valor debe ser validado.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class SpvFieldInfoAttribute : Attribute
	{
		#region Variables
		private bool validationRequired = true;
		private string descriptionName;
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece si el valor del campo debe ser validado.
		/// </summary>
		public bool ValidationRequired
		{
			get { return this.validationRequired; }
			set { this.validationRequired = value; }
		}

		/// <summary>
		/// Recupera o establece la clave de traducción de la descripción del campo.
		/// </summary>
		public string DescriptionName
		{
			get { return this.descriptionName; }
			set { this.descriptionName = value; }
		}
		#endregion
	}
}
