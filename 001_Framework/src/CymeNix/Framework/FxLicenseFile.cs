using System;

namespace CymeNix.Framework
{
	/// <summary>
	/// Datos de la licencia que se exportan a un fichero XML y se importan de el.
	/// </summary>
	[Serializable]
	public class FxLicenseFile
	{
		/// <summary>
		/// Public fields, so XML serialization writes and reads each one.
		/// </summary>
		public string License_Number;
		public string License_Owner;
		public string Hardware_Key;
		public string Activation_Code;
	}
}
