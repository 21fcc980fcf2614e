using System;
using System.Collections;
using CymeNix.Framework.Security;

namespace CymeNix.Framework {
	/// <summary>
	/// Representa los permisos que permitirán el acceso a una clase (si se utiliza en una clase), a un método (si se utiliza en un método) o a una Propiedad (si se utiliza en una propiedad).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, Inherited=false, AllowMultiple=true)]
	public class FxAccessPermissionsAttribute : Attribute {
		#region Variables
		private ArrayList permissions;
		private FxAccessLevel accessLevel = FxAccessLevel.FullAccess;
		/// <summary>
		/// Defaults to true, unlike FxAccessGroupsAttribute, where RequireAll starts false.
		/// </summary>
		private bool requireAll = true;
		#endregion
		
		#region Constructores
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxAccessPermissionsAttribute.
		/// </summary>
		/// <param name="accessLevel">Un valor de la enumeración FxAccessLevel que define los permisos de acceso a los usuarios que tiene alguno de los permisos de este atributo.</param>
		/// <param name="permissions">Una matriz que contiene los tipos de los permisos que se incluirán en este permiso.</param>
		public FxAccessPermissionsAttribute(FxAccessLevel accessLevel, params Type[] permissions) : base() {
			this.accessLevel = accessLevel;
			Permissions = permissions;
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece los permisos que se incluyen en este permiso.
		/// </summary>
		/// <value>Una matriz que contiene los tipos de los permisos que se incluirán en este permiso.</value>
		public ICollection Permissions {
			get { return permissions; }
			set {
				permissions = new ArrayList();
				permissions.AddRange(value);
			}
		}

		/// <summary>
		/// Recupera o establece la forma de controlar el acceso.
		/// </summary>
		/// <value>Un valor de la enumeración FxAccessLevel que define los permisos de acceso a los usuarios que tiene alguno de los permisos de este atributo.</value>
		public FxAccessLevel AccessLevel {
			get { return accessLevel; }
			set { accessLevel = value; }
		}

		/// <summary>
		/// Recupera o establece un valor que indica si los usuarios que tiene alguno de los permisos tendrán acceso (si el valor es false) o si es necesario que tengan todos los permisos de este atributo.
		/// </summary>
		/// <value>true si se requiere que el usuario tenga todos los permisos de este atributo; false si con tener cualquiera de los permisos basta.</value>
		public bool RequireAll {
			get { return requireAll; }
			set { requireAll = value; }
		}
		#endregion

		#region Internos
		/// <summary>
		/// permissions is never null here, because the only constructor and the setter always
		/// assign a new list. With RequireAll, the first permission missing from
		/// identity.Permissions gives NoAccess. Without it, the first permission present grants
		/// AccessLevel.
		/// </summary>
		internal FxAccessLevel GetAccessLevelFor(FxIdentity identity) {
			FxAccessLevel resultAccessLevel;
			if (requireAll) {
				resultAccessLevel = accessLevel;
				foreach (Type accessPermission in permissions) {
					if (!identity.Permissions.Contains(accessPermission)) {
						resultAccessLevel = FxAccessLevel.NoAccess;
						break;
					}
				}
			} else {
				resultAccessLevel = FxAccessLevel.NoAccess;
				foreach (Type accessPermission in permissions) {
					if (identity.Permissions.Contains(accessPermission)) {
						resultAccessLevel = accessLevel;
						break;
					}
				}
			}
			return resultAccessLevel;
		}
		#endregion
	}
}
