using System;
using System.Collections;

namespace CymeNix.Framework.Reflection
{
	/// <summary>
	/// Una seccion de un visor de objeto: sus propiedades y sus comandos en orden de creacion.
	/// </summary>
	public class FxSectionInfo
	{
		private string name;
		private ArrayList properties = new ArrayList();
		private ArrayList commands = new ArrayList();

		public FxSectionInfo(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// The live list is returned, not a copy, so changes made through it change the section.
		/// </summary>
		public ArrayList Properties
		{
			get { return this.properties; }
		}

		public ArrayList Commands
		{
			get { return this.commands; }
		}
	}
}
