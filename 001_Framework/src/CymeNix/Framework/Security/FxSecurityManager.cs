/*
 * Holds five collections of security entities: groups, users, secured objects, permissions and
 * group permissions. Each collection is kept up to date from construction until disposal. Internal
 * lookups search these collections by internal name, by type, by a version flag or by a group and
 * permission pair. Disposal follows the standard pattern. Dispose() suppresses finalization and
 * calls Dispose(true), which stops the updates and raises Disposed. The finalizer calls
 * Dispose(false), which only marks the instance as disposed.
 */
using System;

namespace CymeNix.Framework.Security {
	/// <summary>
	/// Gestiona la estructura de la seguridad.
	/// </summary>
	public class FxSecurityManager : IDisposable {
		#region Variables
		/// <summary>
		/// Guards every disposal path so that the cleanup runs at most once.
		/// </summary>
		private bool isDisposed;		
		private FxCollection securityObjects;
		private FxCollection securityPermissions;
		private FxCollection securityUsers;
		private FxCollection securityGroups;
		private FxCollection securityGroupPermissions;
		#endregion

		#region Propiedades
		public bool IsDisposed {
			get { return isDisposed; }
		}
		#endregion

		#region Eventos
		public event EventHandler Disposed;
		#endregion

		#region Construccción y Destrucción
		/// <summary>
		/// Each collection is switched to KeepUpToDate right after it is created, and Dispose(true)
		/// undoes this for each one.
		/// </summary>
		internal FxSecurityManager() {
			securityGroups = new FxCollection(typeof(FxSecurityGroup));
			securityGroups.KeepUpToDate();
			securityUsers = new FxCollection(typeof(FxSecurityUser));
			securityUsers.KeepUpToDate();
			securityObjects = new FxCollection(typeof(FxSecurityObject));
			securityObjects.KeepUpToDate();
			securityPermissions = new FxCollection(typeof(FxSecurityPermission));
			securityPermissions.KeepUpToDate();
			securityGroupPermissions = new FxCollection(typeof(FxSecurityGroupPermission));
			securityGroupPermissions.KeepUpToDate();
		}

		public void Dispose() {
			if (!isDisposed) {
				GC.SuppressFinalize(this);
				Dispose(true);
			}
		}

		protected virtual void Dispose(bool disposing) {
			if (!isDisposed) {
				// The flag is set before any cleanup, so a later call from either path does
				// nothing.
				isDisposed = true;
				// When called from the finalizer, disposing is false: the collections are left
				// alone and Disposed is not raised.
				if (disposing) {
					securityGroups.DontKeepUpToDate();
					securityUsers.DontKeepUpToDate();
					securityObjects.DontKeepUpToDate();
					securityPermissions.DontKeepUpToDate();
					securityGroupPermissions.DontKeepUpToDate();
					if (Disposed != null) {
						Disposed(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Reached only if Dispose() was never called, because Dispose() suppresses finalization.
		/// </summary>
		~FxSecurityManager() {
			if (!isDisposed) {
				Dispose(false);
			}
		}
		#endregion

		#region Internos
		internal FxSecurityUser GetSecurityUser(DefaultUsers internalName) {
			// The enum value is compared by its name as text against InternalName.
			FxSecurityUser securityUser = (FxSecurityUser)securityUsers.SearchObject("InternalName", FxOperator.IsEqualTo, internalName.ToString());
			return securityUser;
		}

		internal FxSecurityGroup GetSecurityGroup(DefaultGroup internalName) {
			FxSecurityGroup securityGroup = (FxSecurityGroup)securityGroups.SearchObject("InternalName", FxOperator.IsEqualTo, internalName.ToString());
			return securityGroup;
		}

		internal FxSecurityObject GetSecurityObject(Type type) {
			FxSecurityObject securityObject = (FxSecurityObject)securityObjects.SearchObject("ObjectType", FxOperator.IsEqualTo, type);
			return securityObject;
		}

		internal FxSecurityPermission GetSecurityPermission(Type type) {
			FxSecurityPermission securityPermission = (FxSecurityPermission)securityPermissions.SearchObject("PermissionType", FxOperator.IsEqualTo, type);
			return securityPermission;
		}

		internal FxSecurityGroupPermission GetSecurityGroupPermission(FxSecurityGroup group, FxSecurityPermission permission) {
			// The group's filter is cloned so that the added Permission condition does not change
			// the filter of group.Permissions.
			FxFilter filter = (FxFilter)group.Permissions.Filter.Clone();
			filter.AddCondition("Permission", FxOperator.IsEqualTo, permission);
			// The search runs against the shared group-permission collection, not against the
			// group's own collection.
			FxSecurityGroupPermission groupPermission = (FxSecurityGroupPermission)securityGroupPermissions.SearchObject(filter);
			return groupPermission;
		}

		public bool ExistVersion3Group() {
	// Reports whether any group has the NewGroupVersion3 flag set; ExistVersion3User checks users
	// the same way.
	FxSecurityGroup securityGroup = (FxSecurityGroup)securityGroups.SearchObject("NewGroupVersion3", FxOperator.IsEqualTo, true);
	return securityGroup != null;
}



public bool ExistVersion3User() {	
	FxSecurityUser securityUser = (FxSecurityUser)securityUsers.SearchObject("NewUserVersion3", FxOperator.IsEqualTo, true);	
	return securityUser != null;
}


		/// <summary>
		/// These accessors return the live collections, not copies, so callers see the
		/// kept-up-to-date contents.
		/// </summary>
		internal FxCollection SecurityObjects {
			get { return securityObjects; }
		}

		internal FxCollection SecurityPermissions {
			get { return securityPermissions; }
		}

		internal FxCollection SecurityUsers {
			get { return securityUsers; }
		}

		internal FxCollection SecurityGroups {
			get { return securityGroups; }
		}

		internal FxCollection SecurityGroupPermissions {
			get { return securityGroupPermissions; }
		}
		#endregion
	}
}
