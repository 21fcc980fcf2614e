using System;
using CymeNix.Framework;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Objects
{
	/// <summary>
	/// Summary description for Input.
	/// </summary>
	[System.Serializable]
	[FxClass(TableName="Inputs",	
	MatrixView=View.List, MatrixCommands=FxMatrixCommands.None)]
	[FxAccessPermissions(FxAccessLevel.Browse)]
	[FxAccessPermissions(FxAccessLevel.Write, typeof(FxApplicationConfigurationPermission))]
	public class SpvBinaryInput: FxDBObject
	{
		#region Inedited Members
		private FxReference					unit;
		private int							idInUnit;
		private bool						enabled;
		#endregion

		/// <summary>
		/// The keys must match those read in the deserializing constructor; renaming one breaks
		/// data already serialized.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Unit", this.Unit, typeof(FxReference));
			info.AddValue("IdInUnit", this.IdInUnit, typeof(int));
			info.AddValue("Enabled", this.Enabled, typeof(bool));
		}
		
		/// <summary>
		/// Values go through the property setters, so SetDirty can run during deserialization.
		/// AfterSerializeConstructor is called even when info is null.
		/// </summary>
		public SpvBinaryInput(SerializationInfo info, StreamingContext context): base(info, context)
		{
			if (info != null)
			{
				this.Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
				// Unboxing throws if the stored value is not exactly an int.
				this.IdInUnit = (int)info.GetValue("IdInUnit", typeof(int));
				this.Enabled = (bool)info.GetValue("Enabled", typeof(bool));
			}

			this.AfterSerializeConstructor(info, typeof(SpvBinaryInput));
		}

		public SpvBinaryInput(): base()
		{
			// Construye un objeto en blanco, no recupera el objeto de la base de datos
		}

		[FxProperty(ReferencedClass=typeof(SpvSingleUnit), NoUI=true, Sort=true)]
		public FxReference Unit
		{
			get{ return this.unit; }

			set
			{
				// Assigning an equal value leaves the object clean.
				if (this.unit != value)
				{
					this.unit = value;
					this.SetDirty();
				}
			}
		}
		
		[FxProperty(NoUI=true, Sort=true)]
		public int IdInUnit
		{
			get{ return this.idInUnit; }

			set
			{
				if (this.idInUnit != value)
				{
					this.idInUnit = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty]
		public bool Enabled
		{
			get{ return this.enabled; }

			set
			{
				if (this.enabled != value)
				{
					this.enabled = value;
					this.SetDirty();
				}
			}
		}

		#region FxObject members

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true and is cleared only by default, so unknown names fall through to
			// the base class, which sets find itself.
			find = true;
			
			object result = null;
			switch(property)
			{
				case "Enabled":
					result = this.Enabled;
					break;
				
				case "IdInUnit":
					result = this.IdInUnit;
					break;
				
				case "Unit":
					result = this.Unit;
					break;
				
				default:
					find = false;
					break;
			}

			if (! find)
			{
				result = base.GetPropertyValue(property, ref find);
			}
			return result;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool result = true;
			
			switch(property)
			{
				case "Enabled":
					// A null or wrongly typed value throws InvalidCastException here rather than
					// falling through to the base.
					this.Enabled = (bool)value;
					break;
				
				case "IdInUnit":
					this.IdInUnit = (int)value;
					break;
				
				case "Unit":
					this.Unit = (FxReference)value;
					break;
				
				default:
					result = false;
					break;
			}

			if (! result)
			{
				result = base.SetPropertyValue(property, value);
			}
			return result;
		}

		#endregion
	}
}
