using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;

namespace CymeNix.Framework
{
	/// <summary>
	/// Tipos que se leen con BinaryFormatter de la base de datos (propiedades serializables) y de los valores cifrados:
	/// tipos simples, textos, fechas, versiones, tablas (Hashtable), imágenes y los tipos del propio programa (CymeNix.*). Cualquier otro se rechaza.
	/// </summary>
	internal class FxSerializationBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type == null || !(type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(Version) || type == typeof(Hashtable)
				|| typeof(Image).IsAssignableFrom(type) || type.FullName.StartsWith("CymeNix.")))
			{
				throw new SerializationException("Type not allowed: " + typeName + ", " + assemblyName);
			}
			return type;
		}
	}
}
