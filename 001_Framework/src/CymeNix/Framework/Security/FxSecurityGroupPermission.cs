/*
 * Stores the link between a security group and a security permission as a keyed row. The row's
 * category is filled in from the permission's class attribute when it is not yet set.
 * AssertExistence asks the server's security manager for the permission and for any existing link.
 * It then inserts a new link, or re-saves the permission's category on the existing one.
 * Serialization and the by-name property access both use the group and permission references.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Management;
using System.Runtime.Serialization;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security {
	[Serializable]
	[FxClass(TableName = "SecurityGroupsPermissions", MatrixView = System.Windows.Forms.View.Details, Translate = false, MatrixCommands = FxMatrixCommands.None)]
	public class FxSecurityGroupPermission : FxObject {
		/// <summary>
		/// Needs FxFramework.Server, whose cast fails when the framework is a client. After an
		/// insert it returns the cached version; after an update it returns the looked-up object,
		/// not the edited clone.
		/// </summary>
		internal static FxSecurityGroupPermission AssertExistence(FxSecurityGroup group, Type permissionType) {
			FxSecurityPermission permission = FxFramework.Server.SecurityManager.GetSecurityPermission(permissionType);
			FxSecurityGroupPermission permissionGroup = FxFramework.Server.SecurityManager.GetSecurityGroupPermission(group, permission);
			if(permissionGroup == null) {
				FxSecurityGroupPermission result = new FxSecurityGroupPermission(group, permission);
				result.Insert();
				permissionGroup = (FxSecurityGroupPermission)result.GetCachedVersion();
			}
			else {
				// Edits a clone and copies the permission's category onto it, so an existing link
				// follows its permission's current category.
				FxSecurityGroupPermission update = (FxSecurityGroupPermission)permissionGroup.GetEditClone();
				update.Category = permission.Category;
				update.Update();
			}
			return permissionGroup;
		}

		public FxSecurityGroupPermission() {
		}

		internal FxSecurityGroupPermission(FxReference group, FxReference permission) {
			this.group = group;
			this.permission = permission;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Group", Group, typeof(FxReference));
			info.AddValue("Permission", Permission, typeof(FxReference));
			// Category is written through its getter, so a None category is resolved from the
			// permission before serializing.
			info.AddValue("Category", Category, typeof(PermissionCategory));
		}

		public FxSecurityGroupPermission(SerializationInfo info, StreamingContext context) : base(info, context) {
			if(info != null) {
				Group = info.GetValue("Group", typeof(FxReference)) as FxReference;
				Permission = info.GetValue("Permission", typeof(FxReference)) as FxReference;
				Category = (PermissionCategory)info.GetValue("Category", typeof(PermissionCategory));
			}
			AfterSerializeConstructor(info, typeof(FxSecurityGroupPermission));
		}

		private FxReference group;
		[FxProperty(ReferencedClass = typeof(FxSecurityGroup), Key = true)]
		internal FxReference Group {
			get {
				return group;
			}
			set {
				group = value;
			}
		}

		private FxReference permission;
		[FxProperty(ReferencedClass = typeof(FxSecurityPermission), Cascade = FxReferenceCascadeType.CascadeInJet, Key = true)]
		internal FxReference Permission {
			get {
				return permission;
			}
			set {
				permission = value;
			}
		}

		private PermissionCategory category;
		[FxProperty(DBNullValue = PermissionCategory.None, Sort = true)]
		public PermissionCategory Category {
			get {
				// Derives the category lazily: it loads the full permission and reads the Category
				// of its type's class attribute, then caches it in the field without calling
				// SetDirty.
				if(this.category == PermissionCategory.None && this.permission != null) {
					FxSecurityPermission securityPermission = this.permission.GetFullObject() as FxSecurityPermission;
					Reflection.FxClassInfo classInfo = CymeNix.Framework.FxFramework.Framework.Reflector.GetClassInfo(securityPermission.PermissionType);
					this.category = classInfo.FxClassAttribute.Category;
				}
				return this.category;
			}
			set {
				// Only a real change marks the object dirty, so assigning the same value leaves it
				// clean.
				if(this.category != value) {
					this.category = value;
					SetDirty();
				}
			}
		}

		public override bool ShowNode() {
			bool result = true;
			if(this.permission != null) {
				FxSecurityPermission securityPermission = this.permission.GetFullObject() as FxSecurityPermission;
				if(securityPermission != null) {
					Reflection.FxClassInfo classInfo = CymeNix.Framework.FxFramework.Framework.Reflector.GetClassInfo(securityPermission.PermissionType);
					// The node is hidden only when the permission resolves and its type's class
					// attribute has HideNode set.
					if(classInfo != null && classInfo.FxClassAttribute.HideNode) {
						result = false;
					}
				}
			}
			return result;
		}

		#region Property Access

		/// <summary>
		/// gets the value of the property.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find) {
			find = true;
			object result = null;
			switch(property) {
			case "Group":
				result = this.Group;
				break;
			case "Permission":
				result = this.Permission;
				break;
			// Any other name, Category included, is passed on to the base object along with find.
			default:
				find = false;
				break;
			}
			if(!find) {
				result = base.GetPropertyValue(property, ref find);
			}
			return result;
		}

		/// <summary>
		/// sets the value of the specified property.
		/// </summary>
		public override bool SetPropertyValue(string property, object value) {
			bool result = true;
			switch(property) {
			case "Group":
				this.Group = (FxReference)value;
				break;
			case "Permission":
				this.Permission = (FxReference)value;
				break;
			// Other names, Category included, are set through the base object; a wrong value type
			// for Group or Permission throws on the cast.
			default:
				result = false;
				break;
			}
			if(!result) {
				result = base.SetPropertyValue(property, value);
			}
			return result;
		}

		#endregion Property Access

	}
}
