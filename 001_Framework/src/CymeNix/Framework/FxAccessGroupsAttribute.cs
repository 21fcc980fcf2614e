using System;
using System.Collections;
using CymeNix.Framework.Security;
namespace CymeNix.Framework {
	/// <summary>
	/// Representa los grupos que tienen acceso a una clase (si se utiliza en una clase), a un método (si se utiliza en un método) o a una Propiedad (si se utiliza en una propiedad).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, Inherited=false, AllowMultiple=true)]
	public class FxAccessGroupsAttribute : Attribute {
		#region Variables
		/// <summary>
		/// Stays null when the parameterless constructor is used and Groups is never assigned.
		/// GetAccessLevelFor then answers NoAccess.
		/// </summary>
		private ArrayList groups;
		private bool requireAll;
		private FxAccessLevel accessLevel = FxAccessLevel.FullAccess;
		#endregion

		#region Constructores
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxAccessGroupsAttribute.
		/// </summary>
		public FxAccessGroupsAttribute() : base() {
		}
		
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxAccessGroupsAttribute con los parámetros especificados.
		/// </summary>
		/// <param name="accessLevel">Un valor de la enumeración FxAccessLevel que define los permisos de acceso a los usuarios que pertenecen alguno de los grupos de este permiso.</param>
		/// <param name="groups">Una matriz de cadenas con los nombres internos de los grupos que se incluirán en esta instancia.</param>
		public FxAccessGroupsAttribute(FxAccessLevel accessLevel, string[] groups) : base() {
			this.accessLevel = accessLevel;
			Groups = groups;
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece los grupos que se incluyen en este permiso.
		/// </summary>
		/// <value>Una matriz de cadenas con los nombres internos de los grupos que se incluirán en este permiso.</value>
		public ICollection Groups {
			get { return groups; }
			// The setter copies the given items into a new list, so later changes to the caller's
			// array are not seen. Assigning null throws ArgumentNullException from AddRange.
			set {
				groups = new ArrayList();
				groups.AddRange(value);
			}
		}

		/// <summary>
		/// Recupera o establece la forma de controlar el acceso.
		/// </summary>
		/// <value>Un valor de la enumeración FxAccessLevel que define los permisos de acceso a los usuarios que pertenecen alguno de los grupos de este permiso.</value>
		public FxAccessLevel AccessLevel {
			get { return accessLevel; }
			set { accessLevel = value; }
		}

		/// <summary>
		/// Recupera o establece un valor que indica si los usuarios que pertenecen a alguno de los grupos tendrán acceso (si el valor es false) o si es necesario que pertenezcan a todos los grupos de este permiso.
		/// </summary>
		/// <value>true si se requiere que el usuario pertenezca a todos los grupos de este permiso; false si con pertenecer a cualquiera de los grupos basta.</value>
		public bool RequireAll {
			get { return requireAll; }
			set { requireAll = value; }
		}
		#endregion

		#region Internos
		/// <summary>
		/// Groups are compared with the identity's single CurrentGroupName using ordinal,
		/// case-sensitive string equality. With RequireAll, every entry must equal that one name:
		/// {"A"} or {"A","A"} grants AccessLevel to a user whose current group is A, while
		/// {"A","B"} grants nothing. An empty list grants AccessLevel when RequireAll is true and
		/// NoAccess otherwise.
		/// </summary>
		internal FxAccessLevel GetAccessLevelFor(FxIdentity identity) {
			FxAccessLevel resultAccessLevel;
			if (groups == null) {
				return FxAccessLevel.NoAccess;
			}
			if (requireAll) {
				resultAccessLevel = accessLevel;
				foreach (string group in groups) {
					if (identity.CurrentGroupName!=group) {
						resultAccessLevel = FxAccessLevel.NoAccess;
						break;
					}
				}
			} else {
				resultAccessLevel = FxAccessLevel.NoAccess;
				foreach (string group in groups) {
					if (identity.CurrentGroupName==group) {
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
