/*
 * Persists two kinds of per-security-group settings. SpvVirtualUnitSecurityGroup holds, for one
 * virtual unit and one security group, the camera or tour in each cell of the 1x1, 2x2, 3x3 and
 * 4x4 grids, the selected grid and a minimum-resolution flag. GetQuadValue and SetQuadValue pack
 * cameras and tours into one int per cell. SpvSecurityGroupsViewOrder holds column lists and sort
 * column and direction for a units view and an events view. Both classes serialize their fields by
 * name, expose them through name-based GetPropertyValue and SetPropertyValue, and call SetDirty
 * when a value changes.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Security;

using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Tour;


namespace CymeNix.Supervisor.Objects {
	#region SpvVirtualUnitSecurityGroup

	[FxClass(TableName="VirtualUnitsSecurityGroups", MatrixView= System.Windows.Forms.View.List,  CanFilter = true, LogEvents = false, Translate = false)]
	[Serializable()]
	public class SpvVirtualUnitSecurityGroup : FxObject
	{
		/// <summary>
		/// Splits cell values into three ranges. Zero or more is a camera key, -1 is an empty cell
		/// that decodes to null, and -2 or less is a tour stored as -(2 + tourKey). Example: tour 5
		/// is stored as -7 and decoded as Math.Abs(-7 - (-2)) = 5, and tour 0 is stored as -2.
		/// </summary>
		private const int TourKey = -2;
		private FxReference virtualUnit;
		private FxReference securityGroup;		
		/// <summary>
		/// Starts as the empty value -1, so a new record shows nothing in the single view.
		/// </summary>
		private int camerasIndex1x1 = -1;
		/// <summary>
		/// Holds one cell value per grid cell, all empty at first; the 3x3 and 4x4 arrays follow
		/// the same scheme with nine and sixteen entries, and cells are addressed by their array
		/// index.
		/// </summary>
		private int[] camerasIndex2x2 = new int[]{-1, -1, -1, -1};
		private int[] camerasIndex3x3 = new int[]{-1, -1, -1, -1, -1, -1, -1, -1, -1};
		private int[] camerasIndex4x4 = new int[]{-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1};
		/// <summary>
		/// Grid1x1 is both the initial grid and the value the property attribute gives for a
		/// database null.
		/// </summary>
		private SpvQuadsValue selectedQuad = SpvQuadsValue.Grid1x1;
		private bool minResolution;

		/// <summary>
		/// Each key written here must be read back under the same name and type in the
		/// deserialization constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context){
			base.GetObjectData(info, context);
			info.AddValue("VirtualUnit", this.VirtualUnit, typeof(FxReference));			
			info.AddValue("SecurityGroup", this.SecurityGroup, typeof(FxReference));
			info.AddValue("CamerasIndex1x1", this.CamerasIndex1x1, typeof(int));			
			info.AddValue("CamerasIndex2x2", this.CamerasIndex2x2, typeof(int[]));			
			info.AddValue("CamerasIndex3x3", this.CamerasIndex3x3, typeof(int[]));
			info.AddValue("CamerasIndex4x4", this.CamerasIndex4x4, typeof(int[]));
			info.AddValue("SelectedQuad", this.SelectedQuad, typeof(SpvQuadsValue));
			info.AddValue("MinResolution", this.MinResolution, typeof(bool));
		}

		/// <summary>
		/// Restores through the property setters, so their SetDirty calls run here as well.
		/// SelectedQuad is restored while minResolution is still false, so its clearing rule cannot
		/// undo the saved MinResolution read afterwards.
		/// </summary>
		public SpvVirtualUnitSecurityGroup(SerializationInfo info, StreamingContext context) : base(info, context){
			if(info != null){
				this.VirtualUnit = info.GetValue("VirtualUnit", typeof(FxReference)) as FxReference;				
				this.SecurityGroup = info.GetValue("SecurityGroup", typeof(FxReference)) as FxReference;
				this.CamerasIndex1x1 = (int)info.GetValue("CamerasIndex1x1", typeof(int));
				this.CamerasIndex2x2 = (int[])info.GetValue("CamerasIndex2x2", typeof(int[]));			
				this.CamerasIndex3x3 = (int[])info.GetValue("CamerasIndex3x3", typeof(int[]));
				this.CamerasIndex4x4 = (int[])info.GetValue("CamerasIndex4x4", typeof(int[]));
				this.SelectedQuad = (SpvQuadsValue)info.GetValue("SelectedQuad", typeof(SpvQuadsValue));
				this.MinResolution = (bool)info.GetValue("MinResolution", typeof(bool));
			}		
			base.AfterSerializeConstructor(info, typeof(SpvVirtualUnitSecurityGroup));
		}

		
		#region Public Methods and Properties

		public SpvVirtualUnitSecurityGroup(): base(){}

		/// <summary>
		/// Unlike the cell and flag setters, this setter and SecurityGroup's call SetDirty on every
		/// assignment, even when the same reference is assigned again.
		/// </summary>
		[FxProperty(Key = true, ReferencedClass = typeof(SpvVirtualUnit))]
		public FxReference VirtualUnit{ 
			get{
				return this.virtualUnit;
			}
			set{
				this.virtualUnit = value;
				base.SetDirty();
			}
		}

		[FxProperty(Key = true, ReferencedClass = typeof(FxSecurityGroup))]
		public FxReference SecurityGroup{ 
			get{
				return this.securityGroup;
			}
			set{
				this.securityGroup = value;
				base.SetDirty();
			}
		}

		public int CamerasIndex1x1{
			get{  
				return this.camerasIndex1x1;
			}
			set{  
				if(this.camerasIndex1x1 != value)
				{
					this.camerasIndex1x1 = value;
					base.SetDirty();
				}				
			}
		}

		/// <summary>
		/// For arrays, Equals compares references. Assigning a new array with equal contents still
		/// marks the object dirty, while changing entries of the array returned by the getter never
		/// passes through this setter.
		/// </summary>
		public int[] CamerasIndex2x2{
			get{  
				return this.camerasIndex2x2;
			}
			set{  
				if(!this.camerasIndex2x2.Equals(value))
				{
					this.camerasIndex2x2 = value;
					base.SetDirty();
				}
			}
		}

		public int[] CamerasIndex3x3{
			get{  
				return this.camerasIndex3x3;
			}
			set{  
				if(!this.camerasIndex3x3.Equals(value))
				{
					this.camerasIndex3x3 = value;
					base.SetDirty();
				}
			}
		}

		public int[] CamerasIndex4x4{
			get{  
				return this.camerasIndex4x4;
			}
			set{  
				if(!this.camerasIndex4x4.Equals(value))
				{ 
					this.camerasIndex4x4 = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty(DBNullValue = SpvQuadsValue.Grid1x1)]
		public SpvQuadsValue SelectedQuad{
			get{
				return this.selectedQuad;
			}
			set{
				if(this.selectedQuad != value)
				{ 
					this.selectedQuad = value;

					// Switching to any grid other than 1x1 turns minimum resolution off through
					// its own setter. MinResolution's setter accepts true under any grid, so the
					// rule applies only when the grid changes.
					if(this.selectedQuad != SpvQuadsValue.Grid1x1 && this.MinResolution)
						this.MinResolution = false;

					base.SetDirty();
				}
			}
		}

		public bool MinResolution{ 
			get{  
				return this.minResolution;
			}
			set{
				if(this.minResolution != value)
				{
					this.minResolution = value;
					base.SetDirty();
				}
			}
		}

		/// <summary>
		/// Decodes one cell into a camera reference for values of zero or more, a tour reference
		/// with isTour set for values at or below TourKey, or null for -1 and unknown grids. index
		/// is ignored for Grid1x1 and not range-checked for the other grids, where an out-of-range
		/// value throws. Example: a 2x2 cell holding -4 gives tour 2.
		/// </summary>
		public FxReference GetQuadValue(SpvQuadsValue dimension, int index, ref bool isTour){
			FxReference idVue = null;
			// Resetting first means a camera or empty cell never leaves the caller's earlier
			// isTour value in place.
			isTour = false; 
												
			switch(dimension)
			{
				case SpvQuadsValue.Grid1x1:
					if(this.camerasIndex1x1 >= 0)
						idVue = new FxReference(typeof(SpvCamera), this.camerasIndex1x1);
					else if(this.camerasIndex1x1 <= TourKey)
					{
						idVue = new FxReference(typeof(SpvTour), Math.Abs(this.camerasIndex1x1-TourKey));
						isTour = true;
					}
					break;
				case SpvQuadsValue.Grid2x2:
					if(this.camerasIndex2x2[index] >= 0)
						idVue = new FxReference(typeof(SpvCamera), this.camerasIndex2x2[index]);
					else if(this.camerasIndex2x2[index] <= TourKey)
					{
						idVue = new FxReference(typeof(SpvTour), Math.Abs(this.camerasIndex2x2[index]-TourKey));
						isTour = true;
					}
					break;
				case SpvQuadsValue.Grid3x3:
					if(this.camerasIndex3x3[index] >= 0)
						idVue = new FxReference(typeof(SpvCamera), this.camerasIndex3x3[index]);
					else if(this.camerasIndex3x3[index] <= TourKey)
					{
						idVue = new FxReference(typeof(SpvTour), Math.Abs(this.camerasIndex3x3[index]-TourKey));
						isTour = true;
					}
					break;
				case SpvQuadsValue.Grid4x4:
					if(this.camerasIndex4x4[index] >= 0)
						idVue = new FxReference(typeof(SpvCamera), this.camerasIndex4x4[index]);
					else if(this.camerasIndex4x4[index] <= TourKey)
					{
						idVue = new FxReference(typeof(SpvTour), Math.Abs(this.camerasIndex4x4[index]-TourKey));
						isTour = true;
					}
					break;
				default: 
					break;
			}
				
			return idVue;
		}

		/// <summary>
		/// Encodes and stores one cell; a non-tour key is stored as given, so -1 empties the cell.
		/// Out-of-range indexes are silently ignored for the array grids, and SetDirty runs only
		/// when the stored value changes. Example: (Grid3x3, 4, true, 3) stores -5 in cell 4.
		/// </summary>
		public void SetQuadValue(SpvQuadsValue dimension, int index, bool isTour,  int key){

			if(isTour)
				key = -(Math.Abs(TourKey) + key);

			if(isTour)
			{
				switch(dimension)
				{
					case SpvQuadsValue.Grid1x1:

						if(this.camerasIndex1x1 != key)
						{
							this.camerasIndex1x1 = key; 
							this.SetDirty(); 
						}
						break;	
					case SpvQuadsValue.Grid2x2:
						if(index < this.camerasIndex2x2.Length && index >= 0 &&
							this.camerasIndex2x2[index] != key)
						{
							// Writes into the existing array, so an array obtained earlier from
							// the matching property getter sees the new value; the 3x3 and 4x4
							// cases behave the same way.
							this.camerasIndex2x2[index] = key; 
							this.SetDirty(); 
						}
						break;

					case SpvQuadsValue.Grid3x3:
						if(index < this.camerasIndex3x3.Length && index >= 0 &&
							this.camerasIndex3x3[index] != key)
						{
							this.camerasIndex3x3[index] = key; 
							this.SetDirty(); 
						}
						break;

					case SpvQuadsValue.Grid4x4:

						if(index < this.camerasIndex4x4.Length && index >= 0 &&
							this.camerasIndex4x4[index] != key)
						{
							this.camerasIndex4x4[index] = key; 
							this.SetDirty(); 
						}
						break;

					default:
					 break;
				}
			}
			else
			{

				switch(dimension)
				{
					case SpvQuadsValue.Grid1x1:

						if(this.camerasIndex1x1 != key)
						{
							this.camerasIndex1x1 = key; 
							this.SetDirty(); 
						}
						break;	
					case SpvQuadsValue.Grid2x2:
						if(index < this.camerasIndex2x2.Length && index >= 0 &&
							this.camerasIndex2x2[index] != key)
						{
							this.camerasIndex2x2[index] = key; 
							this.SetDirty(); 
								  
						}
						break;

					case SpvQuadsValue.Grid3x3:
						if(index < this.camerasIndex3x3.Length && index >= 0 &&
							this.camerasIndex3x3[index] != key)
						{
							this.camerasIndex3x3[index] = key; 
							this.SetDirty(); 
						}
						break;

					case SpvQuadsValue.Grid4x4:
						if(index < this.camerasIndex4x4.Length && index >= 0 &&
							this.camerasIndex4x4[index] != key)
						{
							this.camerasIndex4x4[index] = key; 
							this.SetDirty(); 
						}
						break;

					default:  
						break;
				}


			}

		}

		#endregion

		#region Getters and Setters

		/// <summary>
		/// find starts true and only the default case clears it; the base class then supplies both
		/// the value and the final find.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find){
			find = true;
			object value = null;
			switch(property){
				case "VirtualUnit": value = this.VirtualUnit; break;				
				case "SecurityGroup": value = this.SecurityGroup; break;
				case "CamerasIndex1x1": value = this.CamerasIndex1x1; break;
				case "CamerasIndex2x2": value = this.CamerasIndex2x2; break;
				case "CamerasIndex3x3": value = this.CamerasIndex3x3; break;
				case "CamerasIndex4x4": value = this.CamerasIndex4x4; break;
				case "SelectedQuad": value = this.SelectedQuad; break;
				case "MinResolution": value = this.MinResolution; break;
				default: find = false; break;
			}
			if(find == false)
				value = base.GetPropertyValue (property, ref find);

			return value;
		}

		/// <summary>
		/// Assigns through the property setters, so dirty marking and the SelectedQuad rule still
		/// apply. A wrongly typed value throws InvalidCastException, and null for an int, bool or
		/// enum property throws NullReferenceException. Unknown names return the base class's
		/// result.
		/// </summary>
		public override bool SetPropertyValue(string property, object value){
			bool catched = true;
			switch(property){
				case "VirtualUnit": this.VirtualUnit = (FxReference)value; break;				
				case "SecurityGroup": this.SecurityGroup = (FxReference)value; break;
				case "CamerasIndex1x1": this.CamerasIndex1x1 = (int)value; break;
				case "CamerasIndex2x2": this.CamerasIndex2x2 = (int[])value; break;
				case "CamerasIndex3x3": this.CamerasIndex3x3 = (int[])value; break;
				case "CamerasIndex4x4": this.CamerasIndex4x4 = (int[])value; break;
				case "SelectedQuad": this.SelectedQuad = (SpvQuadsValue)value; break;
				case "MinResolution": this.MinResolution = (bool)value; break;
				default: catched = false; break;
			}
			if(catched == false)
				catched = base.SetPropertyValue (property, value);
			return catched;		
		}
		#endregion
	}

	#endregion

	#region SpvSecurityGroupsViewOrder

	[FxClass(TableName="SecurityGroupsViewOrder", LogEvents = false, NoUI = true)]
	[Serializable()]
	public class SpvSecurityGroupsViewOrder : FxDBObject
	{
		private FxReference securityGroup;
		private string unitColumns;
		/// <summary>
		/// Starts at int.MaxValue, whereas eventColumnIndex starts at 0.
		/// </summary>
		private int unitColumnIndex = int.MaxValue;
		private bool orderIsAscending;
		private string eventColumns;
		private int eventColumnIndex;
		private bool eventOrderIsAscending;

		public override void GetObjectData(SerializationInfo info, StreamingContext context){
			base.GetObjectData(info, context);
			info.AddValue("SecurityGroup", this.SecurityGroup, typeof(FxReference));
			info.AddValue("UnitColumns", this.UnitColumns, typeof(string));
			info.AddValue("UnitColumnIndex", this.UnitColumnIndex, typeof(int));
			info.AddValue("OrderIsAscending", this.OrderIsAscending, typeof(bool));
			info.AddValue("EventColumns", this.EventColumns, typeof(string));
			info.AddValue("EventColumnIndex", this.EventColumnIndex, typeof(int));
			info.AddValue("EventOrderIsAscending", this.EventOrderIsAscending, typeof(bool));

		}

		public SpvSecurityGroupsViewOrder(SerializationInfo info, StreamingContext context) : base(info, context){
			if(info != null){
				this.SecurityGroup = info.GetValue("SecurityGroup", typeof(FxReference)) as FxReference;
				this.UnitColumns = info.GetValue("UnitColumns", typeof(string)) as string;
				this.UnitColumnIndex = (int)info.GetValue("UnitColumnIndex", typeof(int));
				this.OrderIsAscending = (bool)info.GetValue("OrderIsAscending", typeof(bool));
				this.EventColumns = info.GetValue("EventColumns", typeof(string)) as string;
				this.EventColumnIndex = (int)info.GetValue("EventColumnIndex", typeof(int));
				this.EventOrderIsAscending = (bool)info.GetValue("EventOrderIsAscending", typeof(bool));
			}		
			base.AfterSerializeConstructor(info, typeof(SpvSecurityGroupsViewOrder));
		}

		
		#region Public Methods and Properties

		public SpvSecurityGroupsViewOrder(): base(){}

		[FxProperty(ReferencedClass = typeof(FxSecurityGroup))]
		public FxReference SecurityGroup{ 
			get{
				return this.securityGroup;
			}
			// This setter never calls SetDirty, unlike every other setter in this class, so
			// changing only the security group leaves the object unmarked.
			set{
				this.securityGroup = value;
			}
		}

		[FxProperty()]
		public string UnitColumns{
			get{
				return this.unitColumns;
			}
			set{
				if(this.unitColumns != value)
				{
					this.unitColumns = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty()]
		public int UnitColumnIndex{
			get{
				return this.unitColumnIndex;
			}
			set{
				if(this.unitColumnIndex != value)
				{
					this.unitColumnIndex = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty()]
		public bool OrderIsAscending{
			get{
				return this.orderIsAscending;
			}
			set{
				if(this.orderIsAscending != value)
				{
					this.orderIsAscending = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty()]
		public string EventColumns{
			get{
				return this.eventColumns;
			}
			set{
				if(this.eventColumns != value)
				{
					this.eventColumns = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty()]
		public int EventColumnIndex{
			get{
				return this.eventColumnIndex;
			}
			set{
				if(this.eventColumnIndex != value)
				{
					this.eventColumnIndex = value;
					base.SetDirty();
				}
			}
		}

		[FxProperty()]
		public bool EventOrderIsAscending{
			get{
				return this.eventOrderIsAscending;
			}
			set{
				if(this.eventOrderIsAscending != value)
				{
					this.eventOrderIsAscending = value;
					base.SetDirty();
				}
			}
		}

		#endregion

		#region Getters and Setters

		/// <summary>
		/// Uses the same dispatch as SpvVirtualUnitSecurityGroup: names not listed fall through to
		/// the base implementation.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find){
			find = true;
			object value = null;
			switch(property){
				case "SecurityGroup": value = this.SecurityGroup; break;
				case "UnitColumns": value = this.UnitColumns; break;
				case "UnitColumnIndex": value = this.UnitColumnIndex; break;
				case "EventColumns": value = this.EventColumns; break;
				case "EventColumnIndex": value = this.EventColumnIndex; break;
				case "EventOrderIsAscending": value = this.EventOrderIsAscending; break;
				case "OrderIsAscending": value = this.OrderIsAscending; break;
				default: find = false; break;
			}
			if(find == false)
				value = base.GetPropertyValue (property, ref find);

			return value;
		}

		public override bool SetPropertyValue(string property, object value){
			bool catched = true;
			switch(property){
				case "SecurityGroup": this.SecurityGroup = (FxReference)value; break;
				case "UnitColumns": this.UnitColumns = (string)value; break;
				case "UnitColumnIndex": this.UnitColumnIndex = (int)value; break;
				case "EventColumns": this.EventColumns = (string)value; break;
				case "EventColumnIndex": this.EventColumnIndex = (int)value; break;
				case "EventOrderIsAscending": this.EventOrderIsAscending = (bool)value; break;
				case "OrderIsAscending": this.OrderIsAscending = (bool)value; break;
				default: catched = false; break;
			}
			if(catched == false)
				catched = base.SetPropertyValue (property, value);
			return catched;		
		}
		#endregion
	}

	#endregion

}
