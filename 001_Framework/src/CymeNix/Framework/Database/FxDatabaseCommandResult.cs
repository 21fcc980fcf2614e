using System;

namespace CymeNix.Framework.Database
{
	/// <summary>
	/// Lo que el servidor asigna al ejecutar un FxDatabaseCommand (ids de los objetos insertados y versiones
	/// de los actualizados), para aplicarlo a la copia del comando del cliente.
	/// </summary>
	[Serializable]
	public class FxDatabaseCommandResult
	{
		/// <summary>
		/// Entry i belongs to InsertList[i] or UpdateList[i] of the command this was built from.
		/// The entry is -1 where the class has no such property.
		/// </summary>
		private int[] insertListIds;
		private int[] updateListVersions;

		public FxDatabaseCommandResult(FxDatabaseCommand command)
		{
			this.insertListIds = GetValues(command.InsertList, true);
			this.updateListVersions = GetValues(command.UpdateList, false);
		}

		public int[] InsertListIds
		{
			get { return this.insertListIds; }
		}

		public int[] UpdateListVersions
		{
			get { return this.updateListVersions; }
		}

		private static int[] GetValues(System.Collections.IList list, bool ids)
		{
			// An empty or missing list gives null, and ApplyTo then skips that part.
			if (list == null || list.Count == 0)
				return null;
			int[] values = new int[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				FxObject _object = (FxObject) list[i];
				Reflection.FxClassPropertyInfo property = ids ? _object.ClassInfo.TopTableInfo.IdProperty : _object.ClassInfo.TopTableInfo.VersionProperty;
				// The id or version must be an int, or the cast throws InvalidCastException.
				values[i] = property == null ? -1 : (int) property.GetValue(_object);
			}
			return values;
		}

		/// <summary>
		/// Aplica los ids y versiones asignados por el servidor a los objetos del comando original.
		/// </summary>
		public void ApplyTo(FxDatabaseCommand command)
		{
			// The target command must list the same objects in the same order, at least as many as
			// each array. Inserted objects get version 0, matching Begin.
			for (int i = 0; this.insertListIds != null && i < this.insertListIds.Length; i++)
			{
				FxObject _object = (FxObject) command.InsertList[i];
				if (_object.ClassInfo.TopTableInfo.IdProperty != null)
					_object.ClassInfo.TopTableInfo.IdProperty.SetValue(_object, this.insertListIds[i]);
				if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
					_object.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, 0);
			}
			for (int i = 0; this.updateListVersions != null && i < this.updateListVersions.Length; i++)
			{
				FxObject _object = (FxObject) command.UpdateList[i];
				if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
					_object.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, this.updateListVersions[i]);
			}
		}
	}
}
