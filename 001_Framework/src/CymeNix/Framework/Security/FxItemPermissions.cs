/*
 * Gathers the group and permission access attributes placed on a member and, for a property, also
 * those on the property's type. It then folds them into an access level for an identity, starting
 * from an inherited level.
 */
using System;
using System.Reflection;
using System.Collections;

namespace CymeNix.Framework.Security {
	/// <summary>
	/// Representa los permisos asociados a cualquier objeto que sea elemento de un árbol de FACsystem.
	/// </summary>
	public class FxItemPermissions {
		#region Variables
		private ArrayList accessGroupsAttributes = new ArrayList();
		private ArrayList accessPermissionsAttributes = new ArrayList();
		#endregion

		#region Construcción
		internal FxItemPermissions(MemberInfo item) {
			accessGroupsAttributes.AddRange(item.GetCustomAttributes(typeof(FxAccessGroupsAttribute), false));
			accessPermissionsAttributes.AddRange(item.GetCustomAttributes(typeof(FxAccessPermissionsAttribute), false));
			// For properties, attributes on the property's type count as well as those on the
			// property itself.
			if (item is PropertyInfo) {
				Type propertyType = (((PropertyInfo)item).PropertyType);
				accessGroupsAttributes.AddRange(propertyType.GetCustomAttributes(typeof(FxAccessGroupsAttribute), false));
				accessPermissionsAttributes.AddRange(propertyType.GetCustomAttributes(typeof(FxAccessPermissionsAttribute), false));
			}
		}
		#endregion

		#region Propiedades
		internal bool IsEmpty {
			get { return (accessGroupsAttributes.Count <= 0) && (accessPermissionsAttributes.Count <= 0); }
		}
		#endregion

		#region Access Levels
		/// <summary>
		/// System identities get the inherited level back unchanged. For each kind of attribute
		/// present, the levels of all attributes of that kind are ORed together, so any one
		/// attribute that grants access is enough. The result then widens the inherited level (OR)
		/// when forceAccessLevel is true and narrows it (AND) otherwise.
		/// </summary>
		internal FxAccessLevel GetAccessLevelFor(FxIdentity identity, FxAccessLevel inheritedAccessLevel, bool forceAccessLevel) {
			if (!identity.IsSystem) {
				// A kind with no attributes is skipped, so it neither widens nor narrows access.
				if (accessGroupsAttributes.Count > 0) {
					FxAccessLevel findedAccessLevel = FxAccessLevel.NoAccess;
					foreach (FxAccessGroupsAttribute accessGroup in accessGroupsAttributes) {
						findedAccessLevel |= accessGroup.GetAccessLevelFor(identity);
					}
					if (forceAccessLevel) {
						inheritedAccessLevel |= findedAccessLevel;
					} else {
						inheritedAccessLevel &= findedAccessLevel;
					}
				}
				if (accessPermissionsAttributes.Count > 0) {
					FxAccessLevel findedAccessLevel = FxAccessLevel.NoAccess;
					foreach (FxAccessPermissionsAttribute accessPermission in accessPermissionsAttributes) {
						findedAccessLevel |= accessPermission.GetAccessLevelFor(identity);
					}
					if (forceAccessLevel) {
						inheritedAccessLevel |= findedAccessLevel;
					} else {
						inheritedAccessLevel &= findedAccessLevel;
					}
				}
			}
			return inheritedAccessLevel;
		}
		#endregion
	}
}
