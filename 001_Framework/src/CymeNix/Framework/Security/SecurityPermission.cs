/*
 * Represents a security permission record tied uniquely to a Type, with a category and a
 * collection of group links. AssertExistence looks the record up by type through the security
 * manager. It either creates and saves a new record or writes localized name, description and
 * category onto an edit clone. PermissionType and Category mark the object dirty only when the
 * value actually changes. GetObjectData and the serialization constructor must use the same keys.
 * GetPropertyValue and SetPropertyValue give the framework access by name and pass unknown names
 * on to FxSecurityItem.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Win32;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.Security
{
	/// <summary>
	/// Summary description for FxSecurityPermission.
	/// </summary>
	[Serializable]
	[FxClass(TableName="SecurityPermissions", MatrixView=System.Windows.Forms.View.Details, LogEvents = false)]
	[FxAccessPermissions(FxAccessLevel.ReadAccess, typeof(FxSecurityAdministrationPermission))]
	public class FxSecurityPermission: FxSecurityItem
	{
		#region Internal Fields
		Type type;
		PermissionCategory category;
		FxCollection groups;
		#endregion

		#region Public Methods
		/// <summary>
		/// Check permission existence, and if not exists then create and save new SecurityPermission object
		/// </summary>
		/// <param name="name">Permission name</param>
		/// <param name="description">Permission description</param>
		/// <param name="type">Required access permission type</param>
		/// <param name="category">Permission category</param>
		/// <returns>SecurityPermission object</returns>
		internal static FxSecurityPermission AssertExistence(string name, string description, Type type, PermissionCategory category)
		{
			// The lookup is by type, the property marked Unique, so name and description play no
			// part in finding an existing record.
			FxSecurityPermission permission = FxFramework.Server.SecurityManager.GetSecurityPermission(type);

			if (permission == null)
			{
				FxSecurityPermission newPermission = new FxSecurityPermission(FxFramework.Framework.Translator.GetLocalizedString(name), FxFramework.Framework.Translator.GetLocalizedString(description), type, category); 
				newPermission.Save(true);
				// After saving, the caller gets what GetCachedVersion returns, not newPermission
				// itself.
				permission = newPermission.GetCachedVersion() as FxSecurityPermission;
			}
			else 
			{
				// Change resource strings values for default permission object
				FxSecurityPermission updatedPermission = permission.GetEditClone() as FxSecurityPermission;
				// Edits go to a clone and are committed by Update; the method still returns the
				// instance found by the lookup, not this clone.
				updatedPermission.Category = category;
				updatedPermission.Name = FxFramework.Framework.Translator.GetLocalizedString(name);
				updatedPermission.Description = FxFramework.Framework.Translator.GetLocalizedString(description);
				updatedPermission.Update();
			}
			return permission;
		}
		#endregion
	
		#region Constructors
		public FxSecurityPermission() : base()
		{
		}
		
		public override void GetObjectData(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);
			// These two keys must match the ones the serialization constructor reads back.
			info.AddValue("PermissionType", PermissionType, typeof(Type));
			info.AddValue("Category", Category, typeof(PermissionCategory));			
		}
		
		/// <summary>
		/// Constructor from serialization history
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public FxSecurityPermission(SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context)
		{
			// Groups is not read from info; InitCollectionFromObject is called for it instead,
			// between reading the two values that GetObjectData wrote.
			if(info!=null)
			{
				PermissionType = (Type)info.GetValue("PermissionType", typeof(Type));
				InitCollectionFromObject(typeof(FxSecurityPermission), "Groups");
				Category = (PermissionCategory)info.GetValue("Category", typeof(PermissionCategory));
			}
			
			// Runs even when info is null.
			AfterSerializeConstructor(info, typeof(FxSecurityPermission));
		}
		internal FxSecurityPermission(string name, string description, Type type, PermissionCategory category)
		{
			Name = name;
			Description=description;
			PermissionType=type;
			Category = category;
		}
		#endregion

		#region Public Properties
		[FxProperty(Unique=true, NoUI=true)]
		public Type PermissionType
		{
		    get
		    {
		        return this.type;
		    }
		    set
		    {
		        if (this.type != value)
		        {
		            this.type = value;
		            SetDirty();
		        }
		    }
		}
		[FxProperty(DBNullValue=PermissionCategory.None, Sort=true)]
		public PermissionCategory Category
		{
		    get
		    {
				// When no category is stored, it is taken from the FxClass attribute of
				// PermissionType and cached directly in the field, without SetDirty, so this lazy
				// fill alone does not mark the object changed.
				if (category==PermissionCategory.None && PermissionType != null)
				{
					FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(PermissionType);
					category = classInfo.FxClassAttribute.Category;
				}

				return this.category;
		    }
		    set
		    {
		        if (this.category != value)
		        {
		            this.category = value;
		            SetDirty();
		        }
		    }
		}
		/// <summary>
		/// Links to FxSecurityGroupPermission rows whose Permission property points here and
		/// selects the Group of each; unlike the other properties, it has no dirty tracking.
		/// </summary>
		[FxProperty(ReferencedClass=typeof(FxSecurityGroupPermission), ReferencedProperty="Permission", SelectionProperty="Group", Sites = FxPropertySites.List | FxPropertySites.View | FxPropertySites.Edit | FxPropertySites.Filter)]
		internal FxCollection Groups
		{
		    get
		    {
		        return this.groups;
		    }
		    set
		    {
		        this.groups = value;
		    }
		}
		#endregion
		
		#region Public Methods
		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true for the three local names; any other name goes to the base class,
			// which sets find itself.
			find = true;
			object memberValue = null;
			
			switch(property)
			{
				case "PermissionType": memberValue = PermissionType;break;
				case "Groups": memberValue = Groups;break;
				case "Category": memberValue = Category;break;
				default:
					find=false;
					break;
			}
			
			if (!find)
				memberValue = base.GetPropertyValue(property, ref find);
			
			return memberValue;
		}
		public override bool SetPropertyValue(string property, object value)
		{
			bool find=true;
			switch(property)
			{
				// Values are cast directly: a wrong type throws InvalidCastException, and a null
				// Category throws NullReferenceException when unboxed.
				case "PermissionType": PermissionType = (Type)value;break;
				case "Groups": Groups = (FxCollection)value;break;
				case "Category": Category = (PermissionCategory)value;break;
				default:
					find=false;
					break;
			}
			
			if (!find)
				find = base.SetPropertyValue(property, value);
			
			return find;
		}
		#endregion
	}
}
