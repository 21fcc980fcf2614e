namespace CymeNix.Framework {
	/// <summary>
	/// Representa un permiso.
	/// </summary>
	public class FxPermission : FxObject {
		#region Constructor
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxPermission.
		/// </summary>
		public FxPermission() : base() {
		}
		#endregion
	}

	#region Permisos de Administración del Sistema
	/// <summary>
	/// Representa un permiso de administración de la seguridad.
	/// </summary>
	[FxClass(HideNode=true, Category=PermissionCategory.Administration)]
	public class FxSecurityAdministrationPermission : FxPermission {
		#region Constructor
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxSecurityAdministrationPermission.
		/// </summary>
		public FxSecurityAdministrationPermission() : base() {
		}
		#endregion
	}

	/// <summary>
	/// Representa el permiso que permite al programador ver los eventos de su plataforma.
	/// </summary>
	[FxClass(HideNode=true, Category=PermissionCategory.Administration)]
	public class FxProgrammerPermission : FxPermission {
		#region Constructor
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxProgrammerPermission.
		/// </summary>
		public FxProgrammerPermission() : base() {
		}
		#endregion
	}
	#endregion

	#region Otros Permisos
	/// <summary>
	/// Representa el permiso que permite configurar la aplicación.
	/// </summary>
	[FxClass(Category=PermissionCategory.Administration)]
	public class FxApplicationConfigurationPermission : FxPermission {
		#region Constructor
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxApplicationConfigurationPermission.
		/// </summary>
		public FxApplicationConfigurationPermission() : base() {
		}
		#endregion
	}
	#endregion
}
