/*
 * Persists a security group in the SecurityGroups table, identified by a unique internal name and
 * carrying collections of member users, permissions and objects. AssertExistence looks up a
 * predefined group by its DefaultGroup value and creates it when it is missing. Validate blocks
 * changes to groups whose internal name is a DefaultGroup name, and it blocks names that clash
 * with another group. Save fills the internal name from the display name and sets
 * NewGroupVersion3. On the client, Delete first removes the group's users. GetPropertyValue and
 * SetPropertyValue handle this class's properties by name and pass any other name to the base
 * class.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using System.ComponentModel;
using System.Windows.Forms;

namespace CymeNix.Framework.Security
{
	/// <summary>
	/// Fx security group object.
	/// </summary>
	[Serializable]
	[FxClassAttribute(TableName = "SecurityGroups",MatrixView=View.Details, RightBorder = 10, 
		 LeftBorder = 10, TopBorder = 10, BottomBorder = 10, FormWidth = 700, FormHeight = 600)]
	public class FxSecurityGroup : FxSecurityItem
	{
		private string internalName;
		private FxCollection groupUsers;
		private FxCollection permissions;
		private FxCollection objects;
		private bool newGroupVersion3;

		/// <summary>
		/// Sets justCreated to false, then asks the security manager for the group. A missing group
		/// is created with a localized name and description, except Pecos, which is never created
		/// here. An existing Pecos group without NewGroupVersion3 is deleted and null is returned;
		/// if that delete throws, the existing group is returned unchanged.
		/// </summary>
		internal static FxSecurityGroup AssertExistence(DefaultGroup internalName, 
			string name, string description, ref bool justCreated)
		{
			justCreated = false;
			FxSecurityGroup group = FxFramework.Server.SecurityManager.GetSecurityGroup(internalName);

			if(group == null && internalName != DefaultGroup.Pecos)
			{
				FxSecurityGroup newGroup = new FxSecurityGroup(internalName.ToString(), 
					FxFramework.Framework.Translator.GetLocalizedString(name), 
					FxFramework.Framework.Translator.GetLocalizedString(description));
				// Save sets NewGroupVersion3, so a group created here never meets the Pecos
				// deletion branch later.
				newGroup.Save(true);
				// The caller gets the instance from GetCachedVersion, not the newly built one.
				group =(FxSecurityGroup) newGroup.GetCachedVersion();
				justCreated = true;
			}
			else if(group != null && internalName == DefaultGroup.Pecos && !group.NewGroupVersion3)
			{
				try
				{
					group.Delete();
					group = null;
				}
				catch
				{}
			}
			return group;
		}

		public FxSecurityGroup()
		{}

		/// <summary>
		/// AssertExistence passes the enum value's name as internalName, which is what
		/// ParseGroupName later matches against.
		/// </summary>
		internal FxSecurityGroup(string internalName, string name, string description)
		{
			Name = name;
			Description = description;
			InternalName = internalName;
		}

		// Deserialize object code
		public override void GetObjectData(SerializationInfo info,StreamingContext context)
		{
			base.GetObjectData(info, context);
			// These key names must match the ones read by the deserializing constructor below.
			info.AddValue("InternalName",InternalName, typeof(string));
			info.AddValue("NewGroupVersion3", NewGroupVersion3, typeof(bool));
		}

		public FxSecurityGroup(SerializationInfo info,StreamingContext context):
			base(info,context)
		{
			if (info!=null)
			{
				this.InternalName=info.GetValue("InternalName",typeof(string)) as string;
				// The three collections are not written by GetObjectData, so they are rebuilt here
				// rather than read from info.
				InitCollectionFromObject(typeof(FxSecurityGroup),"Objects");
				InitCollectionFromObject(typeof(FxSecurityGroup),"Permissions");
				InitCollectionFromObject(typeof(FxSecurityGroup),"GroupUsers");
				// SerializationInfo.GetValue throws when the name is absent, so the stream must
				// carry NewGroupVersion3.
				NewGroupVersion3 = (bool) info.GetValue("NewGroupVersion3", typeof(bool));
			}
			AfterSerializeConstructor(info, typeof(FxSecurityGroup));
		}

		/// <summary>
		/// Internal nombre of group item.
		/// </summary>
		[FxPropertyAttribute(Unique = true, NoUI = true)]
		public string InternalName
		{
			get
			{
				return internalName;
			}
			set
			{
				if (internalName!=value)
				{
					SetDirty();
					internalName=value;
				}
			}
		}

		/// <summary>
		/// User collection of group.
		/// </summary>
		[FxPropertyAttribute(NoDB=true, Sites = FxPropertySites.Edit, MatrixCommands = FxMatrixCommands.None, MinHeight = true)]
		public FxCollection GroupUsers
		{
			get{return groupUsers;}
			set{groupUsers=value;}
		}

		/// <summary>
		/// Permissions collection of group.
		/// </summary>
		[FxPropertyAttribute(ReferencedClass = typeof(FxSecurityGroupPermission), 
			 ReferencedProperty = "Group", SelectionProperty = "Permission", 
			 Sites = FxPropertySites.List | FxPropertySites.View | FxPropertySites.Edit | FxPropertySites.Filter, MatrixCommands = FxMatrixCommands.None)]
		internal FxCollection Permissions
		{
			get{return permissions;}
			set
			{
				// Each non-null assignment resets the view to column order 0, 2, 1 and sorts
				// ascending on column 2.
				permissions = value;
				if (permissions != null)
				{
					if (permissions != null)
					{
						((IFxMatrix)permissions).ColumnOrder.Clear();
						((IFxMatrix)permissions).ColumnOrder.Add(0);
						((IFxMatrix)permissions).ColumnOrder.Add(2);
						((IFxMatrix)permissions).ColumnOrder.Add(1);
						
						permissions.SortColumnIndex = 2;
						permissions.SortIsAscending = true;
					}
				}
			}
		}

		/// <summary>
		/// Objects collection of group.
		/// </summary>
		[FxPropertyAttribute(NoUI = true, ReferencedClass = typeof(FxSecurityGroupObject), 
			 ReferencedProperty = "Group", SelectionProperty = "Object", 
			 Sites = FxPropertySites.None)]
		internal FxCollection Objects
		{
			get{return objects;}
			set{objects = value;}
		}

		/// <summary>
		/// Prepara del objeto para la vista.
		/// </summary>
		protected override void PrepareForView()
		{
			// Rebuilds the member list on every call, loading the users whose Group equals this
			// group before the base prepares the view.
			groupUsers = new FxCollection(typeof(FxSecurityUser),true);
			groupUsers.AddCondition("Group",FxOperator.IsEqualTo,this);
			groupUsers.GetObjects();
			base.PrepareForView ();
		}

		/// <summary>
		/// Validate if the object is correct to be saved and
		/// add addition validations, like no save predefined groups
		/// or verify duplicate names.
		/// </summary>
		public override FxException Validate(bool throwException)
		{
			// The duplicate-name check runs only when the base and predefined-group checks passed,
			// so at most one error is reported.
			FxException ex = base.Validate(throwException);
			if(ex==null)
			{
				bool isPredefinedGroup = true;
				// ParseGroupName overwrites isPredefinedGroup. It is true only for an exact,
				// case-sensitive match with a DefaultGroup name.
				ParseGroupName(InternalName,ref isPredefinedGroup);
				if(isPredefinedGroup)
					ex=new FxException("!strExceptionPredefinedGroupNoChange");
			}
			if(ex==null)
			{
				bool nameExist = false;
				FxCollection coll = new FxCollection(typeof(FxSecurityGroup));
				coll.GetObjects();
				if(coll.HaveObjects())
				{
					foreach(FxSecurityGroup group in coll.Objects)
					{
						// The comparison ignores case and checks against other groups' internal
						// names too. For example, a new group named "operators" clashes with an
						// existing group whose InternalName is "Operators". Equals keeps the group
						// from matching itself.
						if(group.Name.ToLower() == Name.ToLower() || group.InternalName.ToLower() == Name.ToLower())
						{
							if(!Equals(group))
							{
								nameExist = true;
								break;
							}
						}
					}
				}
				if(nameExist)
					ex=new FxException("!strExceptionGroupNameAlreadyExist");
			}
			if(throwException && ex != null)
			{
				// Pending edits are discarded before the exception leaves.
				DiscardChanges();
				throw ex;
			}
			return ex;
		}

		/// <summary>
		/// Save the object
		/// </summary>
		public override void Save(bool checkVersion)
		{
			// Both values are set before base.Save so that they are stored with the record.
			if(string.IsNullOrEmpty(InternalName))
				InternalName = Name;

			NewGroupVersion3 = true;
			base.Save (checkVersion);
		}

		/// <summary>
		/// Before delete a Group, delete all depending items.
		/// </summary>
		public override void Delete()
		{
			// Only the client removes member users before the group. It deletes from an array copy
			// rather than while enumerating users.Objects.
			if(FxFramework.IsClient)
			{
				// Si estoy en el cliente delete las users para este group.
				FxCollection users = new FxCollection(typeof(FxSecurityUser));
				if(users !=null)
				{
					users.AddCondition("Group",FxOperator.IsEqualTo,this);
					users.GetDBObjects();
					if(users.HaveObjects())
					{
						FxDBObject[] usersArray = new FxDBObject[users.Objects.Count];
						users.Objects.CopyTo(usersArray,0);
						foreach(FxDBObject user in usersArray)
						{
							user.Delete();
						}
					}
				}
			}
			
			// Call base to erase the group.
			base.Delete ();
		}

		/// <summary>
		/// Deny Deletion Message.
		/// </summary>
		public override string DenyDeletionMessage()
		{
			bool isPredefinedGroup = true;
			// A group whose internal name is a DefaultGroup name can never be deleted through this
			// check.
			ParseGroupName(InternalName, ref isPredefinedGroup);
			// If is a predefined group do not allow delete.
			if(isPredefinedGroup)
				return "!strExceptionPredefinedGroupNoChange";

			return base.DenyDeletionMessage ();
		}

		/// <summary>
		/// Returns the type of group and indicates if the name
		/// belong to a predefined group.
		/// </summary>
		public static DefaultGroup ParseGroupName(string keyName, ref bool isDefaultGroup)
		{
			// Operators is the fallback result, so callers must read isDefaultGroup. For example,
			// "Operators" gives Operators and true, while "operators" gives Operators and false,
			// because ArrayList.Contains is case-sensitive. Enum.Parse runs only after an exact
			// match, so it cannot fail here.
			DefaultGroup group = DefaultGroup.Operators;
			ArrayList names = new ArrayList(Enum.GetNames(typeof(DefaultGroup)));
			
			isDefaultGroup = true;

			if(names.Contains(keyName))
				group = (DefaultGroup)Enum.Parse(typeof(DefaultGroup), keyName); 
			else
				isDefaultGroup = false;

			return group;
		}

		[FxPropertyAttribute(NoUI = true)]
		public bool NewGroupVersion3
		{
			get{return newGroupVersion3;}
			set
			{
				if(newGroupVersion3 != value)
				{
					newGroupVersion3 = value;
					SetDirty();
				}
			}
		}

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true and is cleared only by the default case, which hands the lookup to
			// the base class.
			find = true;
			object valueReturned = null;

			switch(property)
			{
				case("InternalName"):
					valueReturned = InternalName;
					break;
				case("Objects"):
					valueReturned=Objects;
					break;
				case("Permissions"):
					valueReturned=Permissions;
					break;
				case("GroupUsers"):
					valueReturned=GroupUsers;
					break;
				case("NewGroupVersion3"):
					valueReturned = NewGroupVersion3;
					break;
				default:
					find = false;
					break;

			}
			if(!find)
				valueReturned = base.GetPropertyValue (property, ref find);
			return valueReturned;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			// Values are cast directly, so a wrong type throws instead of returning false. false
			// means only that no class in the chain knows the property.
			bool result = true;
			switch(property)
			{
				case("InternalName"):
					InternalName = (string) value;
					break;
				case("Objects"):
					Objects=(FxCollection)value;
					break;
				case("Permissions"):
					Permissions=(FxCollection)value;
					break;
				case("GroupUsers"):
					GroupUsers=(FxCollection)value;
					break;
				case("NewGroupVersion3"):
					NewGroupVersion3 = (bool) value;
					break;
				default:
					result = false;
					break;
			}
			if(!result)
				result = base.SetPropertyValue (property, value);
			return result;
		}
	}
}
