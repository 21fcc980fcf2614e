namespace CymeNix.Supervisor
{
	#region Clase SpvVAVWork
	///<summary>
	///Especifica la acción por defecto del VAV completo h264
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvVAVWork
	{
		///<summary>
		///No hacer nada
		///</summary>
		Default, 
		///<summary>
		///Lanzar evento
		///</summary>
		ShowEvent,
		///<summary>
		///Conectar
		///</summary>
		Connect
	}
	#endregion

	#region Clase SpvAllowedTask
	///<summary>
	///Tareas permitidas según nivel de usuario
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvAllowedTask
	{
		///<summary>
		///Video en vivo
		///</summary>
		livevideo,
		///<summary>
		///Video grabado
		///</summary>
		recordedvideo,
		///<summary>
		///Exportador de vídeo grabado
		///</summary>
		recordedvideoexport,
		///<summary>
		///Configuración
		///</summary>
		configuration,
		///<summary>
		///Estado
		///</summary>
		state,
		///<summary>
		///Analítica
		///</summary>
		changereferenceimg,
		///<summary>
		///Tomar foto
		///</summary>
		take_snapshot,
		///<summary>
		///Grabación local
		///</summary>
		local_recording,
		/// <summary>
		/// Acceso a la sección de servicios web
		/// </summary>
		webservices,
		/// <summary>
		/// These members get implicit values by position, so inserting a member before the end
		/// renumbers every member after it.
		/// </summary>
		pecologs,
		deletepecologs,
	}
	#endregion

	#region Clase SpvSendConfOptions
	///<summary>
	///Opciones de envío de la configuración local
	///</summary>
	[System.Serializable]
	public enum SpvSendConfOptions
	{
		///<summary>
		///Enviar última configuración guardada
		///</summary>
		SendLastConfiguration,
		///<summary>
		///Enviar configuración anterior guardada
		///</summary>
		SendBeforeLastConfiguration,
		///<summary>
		///Enviar plantilla local
		///</summary>
		SendTemplate,
		///<summary>
		///No enviar configuración
		///</summary>
		None,
		/// <summary>
		/// These aliases share numbers with the members above. Parsing either name gives the same
		/// value, but ToString on that value may return either name.
		/// </summary>
		SendRecentConfigurationFile = SendLastConfiguration,
		SendOldConfigurationFile = SendBeforeLastConfiguration,
		SendTemplateFile = SendTemplate
	}
	#endregion

	#region Clase SpvConnectionStates
	///<summary>
	///Estados de conexión
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvConnectionStates
	{
		Initializing,
		Connecting,
		Connected,
		Disconnecting,
		Disconnected
	}
	#endregion

	#region Clase SpvUserLevel
	///<summary>
	///Niveles de usuario
	///</summary>
	public enum SpvUserLevel
	{
		/// <summary>
		/// The aliases below map Administrator, Supervisor and Operator to 0, 1 and 2. tpecolevel
		/// (3) has no alias.
		/// </summary>
		tadministratorlevel,
		tsupervisorlevel,
		toperatorLevel,
		tpecolevel,
		Administrator = tadministratorlevel,
		Supervisor = tsupervisorlevel,
		Operator = toperatorLevel
	}
	#endregion

	#region Definición del delegado SpvConnectionErrorEventHandler
	///<summary>
	///Responde evento de error de acceso a unidad en cliente Supervisor
	///</summary>
	///<param name="sender">Source</param>
	///<param name="args">Argumentos del evento</param>
	[System.Serializable]
	public delegate void SpvConnectionErrorEventHandler(object sender, SpvConnectionErrorEventArgs args); 
	#endregion

	#region Definición del delegado SpvUnitNameChangedEventHandler
	///<summary>
	///Responde evento de cambio de nombre a unidad
	///</summary>
	///<param name="sender">Source</param>
	///<param name="args">Argumentos del evento</param>
	[System.Serializable]
	public delegate void SpvUnitNameChangedEventHandler(object sender, SpvUnitNameChangedEventArgs args); 
	#endregion

    #region Definición del delegado SpvConnectionStateChangedEventHandler
    ///<summary>
	///Responde evento de cambio de estado de conexión
	///</summary>
	///<param name="sender">Source</param>
	///<param name="args">Argumentos del evento</param>
	[System.Serializable]
    public delegate void SpvConnectionStateChangedEventHandler(object sender, SpvConnectionStateChangedEventArgs args);
    #endregion


    #region Definición del delegado SpvCancelEventHandler
    ///<summary>
    ///Responde evento cancelable
    ///</summary>
    ///<param name="sender">Source</param>
    ///<param name="cancel">Indica si se cancela la operación</param>
    [System.Serializable]
    public delegate void SpvCancelEventHandler(object sender, ref bool cancel); 
    #endregion

    #region SpvRecordedVideoType
    ///<summary>
    /// Indica de que tipo ha sido grabado el video de una cámara para un día determinado. 
    ///</summary>
    [CymeNix.Framework.FxEnum(Localized = true), System.Flags]
    public enum SpvRecordedVideoType
    {
        ///<summary>
        /// El día no contiene grabación
        ///</summary>
        None = 0,
        ///<summary>
        /// El día contiene video grabado de tipo alarma
        ///</summary>
        Alarm = 1,
        ///<summary>
        /// El día contiene video grabado de tipo evento
        ///</summary>
        Event = 2,
        ///<summary>
        /// El día contiene video grabado en TimeLapse(horario)
        ///</summary>
        TimeLapse = 4,
        ///<summary>
        ///El día contiene video grabado de tipo VMD
        ///</summary>
        Vmd = 8,
        ///<summary>
        /// Indica que nos estan pidiendo todo tipo de video grabado (Alarm,Event,TimeLapse)
        ///</summary>
        All = 7,
        /// <summary>
        /// All (7) above is Alarm|Event|TimeLapse and leaves out Vmd (8). These aliases add no
        /// bits, and Unknown is 0 like None.
        /// </summary>
        Unknown = None,
        Continuous = TimeLapse,
        TimeLaps = TimeLapse,
        TimeLapsed = TimeLapse,
        MotionDetection = Event,
        VMD = Vmd,
    } 
    #endregion
}

namespace CymeNix.Supervisor.Events
{
	#region Clase EventToolbar
	///<summary>
	///Botones de la barra de eventos
	///</summary>
	public enum EventToolbar
	{
		None,
		LocalPhoto,
		LocalRecording,
		Report,
		VAV,
		ExportData,
		PatrolReport
	}
	#endregion

	#region Clase SpvErrorEvent
	///<summary>
	///Tipos de eventos de error
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvErrorEvent
	{
		RecCameraSignalLost,
		Disk,
		/// <summary>
		/// RecordingCameraSignalLost and CameraWarning are both 0, and HardDisk and DiskWriteError
		/// are both 1.
		/// </summary>
		RecordingCameraSignalLost = RecCameraSignalLost,
		CameraWarning = RecCameraSignalLost,
		HardDisk = Disk,
		DiskWriteError = Disk
	}
	#endregion

	#region Clase SpvPatrolEventStates
	///<summary>
	///Estados de un evento de ronda
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvPatrolEventStates
	{
		InExecution,
		FinishWithoutErrors,
		FinishWithErrors,
		/// <summary>
		/// InProgress, OK and Warning take the values 0, 1 and 2 of the members above.
		/// </summary>
		InProgress = InExecution,
		OK = FinishWithoutErrors,
		Warning = FinishWithErrors
	}
	#endregion

	#region Clase SpvUnitManagementState
	///<summary>
	///Operaciones de gestión de unidades
	///</summary>
	public enum SpvUnitManagementState
	{
		Create,
		Modify,
		Delete
	}
	#endregion

	#region Clase SpvWarningEvent
	///<summary>
	///Tipos de eventos de aviso
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvWarningEvent
	{
		Disks,
		CustodyKey,
		Temperature1,
		Temperature2,
		TimeDifference,
		FullDisk,
		ManyTimeNoRec,
		NoEnoughRecDays,
		/// <summary>
		/// NoWarning, DiskWriteWarning and Disks all equal 0, so a test against any one of them
		/// also matches the other two.
		/// </summary>
		NoWarning = Disks,
		DiskWriteWarning = Disks,
		CustodyKeyOn = CustodyKey,
		CustodyKeyAlarm = CustodyKey,
		HighDiskTemp = Temperature1,
		TemperatureWarning = Temperature1,
		MaxDiskTemp = Temperature2,
		TemperatureError = Temperature2,
		DiskFull = FullDisk,
		VSNoVideoRecorded = ManyTimeNoRec,
		NoEnoughVideoDays = NoEnoughRecDays,
		MinDays = NoEnoughRecDays
	}
	#endregion
}

namespace CymeNix.Supervisor.Monitors
{
	#region Definición del delegado ViewPanelCameraChangedEventHandler
	///<summary>
	///Responde evento de cambio de cámara en un panel de visualización
	///</summary>
	///<param name="sender">Source</param>
	///<param name="e">Argumentos del evento</param>
	public delegate void ViewPanelCameraChangedEventHandler(object sender, ViewPanelCameraChangedEventArgs e);
	#endregion
}

namespace CymeNix.Supervisor.Objects
{
	#region Definición de interfaz IInfoProvider
	///<summary>
	///Interfaz para saber si el objeto puede ser atendido mostrándolo con el visor de información general de objetos
	///Cuando un objeto no existe y se intenta visualizar en ese momento, no funcionara, ya que la información general no está disponible
	///Sin embargo el formulario no revisa que la información esté disponible. Funcionará cuando la información exista. 
	///Esta interfaz se encarga de ello y devuelve un objeto que implemente la información general.
	/// Dicho objeto no tiene porqué ser el mismo objeto.
	///</summary>
    public interface IInfoProvider
    {
		///<summary>
		///Obtiene información general del objeto
		///</summary>
		///<returns>Información del objeto</returns>
        CymeNix.Framework.FxObject GetInfoObject();
    } 
	#endregion

	#region Clase SpvConnectionTry
	///<summary>
	///Resultado del intento de conexión
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvConnectionTry
	{
		Unknown,
		Ok,
		Bad
	}
	#endregion

	#region Clase SpvDownloadVideoState
	///<summary>
	///Indica el estado de la descarga del vídeo
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvDownloadVideoState
	{
		///<summary>
		///Sin descarga
		///</summary>
		NoDownload,
		///<summary>
		///Descarga necesaria y lo antes posible
		///</summary>
		DownloadNow,
		///<summary>
		///Descarga en ronda
		///</summary>
		DownloadInPatrol,
		/// <summary>
		/// Requested and AddToPatrol are both DownloadInPatrol (2).
		/// </summary>
		Nothing = NoDownload,
		GetNow = DownloadNow,
		AddToPatrol = DownloadInPatrol,
		Requested = DownloadInPatrol
	}
	#endregion

	#region Clase SpvFilterCustomizations
	///<summary>
	///Personalizaciones para filtros
	///</summary>
	public enum SpvFilterCustomizations
	{
		/// <summary>
		/// Values are explicit, so reordering the members keeps their numbers. RALDAREN equals ADI
		/// (2), and JM equals PELTEFEN (9).
		/// </summary>
		NoCustom = 0,
		Zalleren = 1,
		ADI = 2,
		Lorvivo = 3,
		Miretra = 4,
		Lanvenix = 5,
		ALVONO = 6,
		Albelio = 7,
		PELNENIA = 8,
		PELTEFEN = 9,
		Dalvelor = 10,
		RALDAREN = ADI,
		JM = PELTEFEN,
		all = 99
	}
	#endregion

	#region Clase SpvFilterLicenses
	///<summary>
	///Licencias para filtros
	///</summary>
	public enum SpvFilterLicenses
	{
		Limit = 0,
		Unlimit = 1,
		Freeware = 2,
		demo = 3,
		noActivated = 4,
		all = 99
	}
	#endregion

	#region Clase SpvFiltersOperations
	///<summary>
	///Operaciones de comparación para filtros
	///</summary>
	public enum SpvFiltersOperations
	{
		/// <summary>
		/// all is 99 here as in the other filter enums, apart from the real values.
		/// </summary>
		equal = 0,
		notEqual = 1,
		greaterThan = 2,
		greaterOrEqualThan = 3,
		lessThan = 4,
		lessOrEqualThan = 5,
		all = 99
	}
	#endregion

	#region Clase SpvFiltersType
	///<summary>
	///Tipos de filtro
	///</summary>
	public enum SpvFiltersType
	{
		versionKey,
		customizationKey,
		userKey,
		licenseKey
	}
	#endregion

	#region Clase SpvFiltersUsers
	///<summary>
	///Usuarios para filtros
	///</summary>
	public enum SpvFiltersUsers
	{
		administrator = 0,
		all = 99
	}
	#endregion

	#region Clase SpvLastConnection
	///<summary>
	///Última conexión
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvLastConnection
	{
		None,
		LeftUnit
	}
	#endregion

	#region Clase SpvStateUnitVersion
	///<summary>
	///Estado de la versión de la unidad
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvStateUnitVersion
	{
		NoActualizable,
		Actualizable,
		MustActualize,
		Actualizing,
		/// <summary>
		/// Incompatible is the same value as MustActualize (2).
		/// </summary>
		Incompatible = MustActualize
	}
	#endregion

	#region Clase SpvTemperatureState
	///<summary>
	///Estado de temperatura
	///</summary>
	public enum SpvTemperatureState
	{
		normal,
		alarm,
		normal7days,
		alarm7days,
		/// <summary>
		/// Normal and High alias normal (0) and alarm (1). The 7-day states have no alias.
		/// </summary>
		Normal = normal,
		High = alarm
	}
	#endregion

	#region Clase SpvUnitStates
	///<summary>
	///Estados de la unidad
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvUnitStates
	{
		Unknown,
		Ok,
		Anomaly,
		ConnectionFail,
		Fail,
		/// <summary>
		/// Several aliases fold into each value. Deactivated and unknow are Unknown (0), Connected
		/// and live are Ok (1), and Off is ConnectionFail (3).
		/// </summary>
		unknow = Unknown,
		live = Ok,
		warning = Anomaly,
		ConnectionWarning = Anomaly,
		lastConnectionFail = ConnectionFail,
		ConnectionError = ConnectionFail,
		fail = Fail,
		Error = Fail,
		Connected = Ok,
		Off = ConnectionFail,
		Deactivated = Unknown
	}
	#endregion

	#region Clase SpvUpgradeState
	///<summary>
	///Estado de actualización de las units
	///</summary>
	public enum SpvUpgradeState
	{
		///<summary>
		///Desconocido
		///</summary>
		Unknown,
		///<summary>
		///Soporte para actualización descargado en el ClienteSupervisor
		///</summary>
		DownloadUpgrade,
		///<summary>
		///Se está descargando el soporte para actualización
		///</summary>
		DownloadingUpgrade,
		///<summary>
		///La unidad tiene soporte para actualización
		///</summary>
		HaveUpgrade,
		///<summary>
		///Se está actualizando la unidad
		///</summary>
		Upgrading,
		///<summary>
		///Esperando turno 
		///</summary>
		Waiting,
		/// <summary>
		/// Success is 0 like Unknown, and Canceled is 3 like HaveUpgrade, so these pairs cannot be
		/// told apart by value.
		/// </summary>
		Success = Unknown,
		Canceled = HaveUpgrade
	}
	#endregion

    #region Clase SpvQuadsValue
    ///<summary>
    ///Valores asignables a QuadsValue
    ///</summary>
    public enum SpvQuadsValue
    {
        ///<summary>
        ///Quad 0x0
        ///</summary>
        Grid0x0 = 0,

        ///<summary>
        ///Quad 1x1
        ///</summary>
        Grid1x1 = 1,

        ///<summary>
        ///Quad 2x2
        ///</summary>
        Grid2x2 = 2,

        ///<summary>
        ///Quad 3x3
        ///</summary>
        Grid3x3 = 3,

        ///<summary>
        ///Quad 4x4
        ///</summary>
        Grid4x4 = 4,
        /// <summary>
        /// Each value is the N of its NxN name. NoneSelected is 0, the same as Grid0x0.
        /// </summary>
        NoneSelected = Grid0x0
    }
    #endregion
}

namespace CymeNix.Supervisor.Patrol
{
	#region Clase SpvPatrolState
	///<summary>
	///Estado de una ronda
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvPatrolState
	{
		Deactivated,
		Activated,
		InExecution,
		/// <summary>
		/// Pending, Initialized and Out are all Activated (1). Unscheduled is Deactivated (0), and
		/// Executing is InExecution (2).
		/// </summary>
		Pending = Activated,
		Initialized = Activated,
		Executing = InExecution,
		Unscheduled = Deactivated,
		// Al arrancar el servidor, una ronda que quedó en ejecución vuelve a estar pendiente
		Idle = InExecution,
		Out = Activated
	}
	#endregion

	#region Clase SpvPatrolType
	///<summary>
	///Tipo de ronda
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvPatrolType
	{
		WithUnits,
		WithoutUnits
	}
	#endregion

	#region Clase SpvTaskType
	///<summary>
	///Tareas de una ronda
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true), System.Flags]
	public enum SpvTaskType
	{
		None = 0,
		Monitoring = 1,
		VideoDownloading = 2,
		Diagnostic = 4,
		ConfigurationReport = 8,
		Log = 16,
		/// <summary>
		/// 31 is Monitoring through Log (1+2+4+8+16), so ConfigTransitionsScript (32) lies outside
		/// All.
		/// </summary>
		All = 31,
		/// <summary>
		/// Each alias shares the bit of its target, so GetCamerasInfo and VideoTest are both
		/// Diagnostic (4).
		/// </summary>
		ConnectionDown = Monitoring,
		GetVideo = VideoDownloading,
		GetCamerasInfo = Diagnostic,
		VideoTest = Diagnostic,
		ConfigurationCheck = ConfigurationReport,
		// La tarea del script de transiciones es otra (no se instala): no la del informe de configuración
		ConfigTransitionsScript = 32
	}
	#endregion
}

namespace CymeNix.Supervisor.RecordedVideo
{
	#region Clase SpvVmdQuality
	///<summary>
	///Calidad VMD
	///</summary>
	public enum SpvVmdQuality
	{
		High,
		Medium,
		Low
	}
	#endregion

	#region Clase ZoomType
	///<summary>
	///Tipo de zoom
	///</summary>
	public enum ZoomType
	{
		Hour,
		Day
	}
	#endregion
}

namespace CymeNix.Supervisor.Script
{
	#region Definición de interfaz ISpvScript
	///<summary>
	///Interfaz de un script
	///</summary>
	public interface ISpvScript
	{
		///<summary>
		///Ejecuta el script
		///</summary>
		///<param name="rootObject">Objeto raíz</param>
		void Run(object rootObject);
		///<summary>
		///Cierra el script
		///</summary>
		void Close();
	}
	#endregion
}

namespace CymeNix.Supervisor.UI
{
	#region Clase DomeActions
	///<summary>
	///Acciones sobre domos
	///</summary>
	[System.Flags]
	public enum DomeActions
	{
		/// <summary>
		/// Each action is its own bit, up to StopRight (2^29). One more bit, 2^30, fits before the
		/// sign bit of the int backing type. The aliases below reuse these bits and add none.
		/// </summary>
		None = 0,
		ZoomIn = 1,
		ZoomOut = 2,
		IrisOpen = 4,
		IrisClose = 8,
		IrisAuto = 16,
		FocusNear = 32,
		FocusFar = 64,
		FocusAuto = 128,
		SelectPreset = 256,
		Tour = 512,
		Camera = 1024,
		Reset = 2048,
		Tour180 = 4096,
		Monitor = 8192,
		Function1 = 16384,
		Function2 = 32768,
		Function3 = 65536,
		Function4 = 131072,
		Function5 = 262144,
		Function6 = 524288,
		SavePreset = 1048576,
		SaveTour = 2097152,
		MoveUp = 4194304,
		MoveDown = 8388608,
		MoveLeft = 16777216,
		MoveRight = 33554432,
		StopUp = 67108864,
		StopDown = 134217728,
		StopLeft = 268435456,
		StopRight = 536870912,
		GoPreset = SelectPreset,
		SetTour = Tour,
		SetCamera = Camera,
		Round = Tour180,
		GoUp = MoveUp,
		GoDown = MoveDown,
		GoLeft = MoveLeft,
		GoRight = MoveRight,
		UpStop = StopUp,
		DownStop = StopDown,
		LeftStop = StopLeft,
		RightStop = StopRight,
		AuxiliaryFunction1 = Function1,
		AuxiliaryFunction2 = Function2,
		AuxiliaryFunction3 = Function3,
		AuxiliaryFunction4 = Function4,
		AuxiliaryFunction5 = Function5,
		AuxiliaryFunction6 = Function6
	}
	#endregion

    #region Clase SpvMonitorMessages
    ///<summary>
    ///Mensajes del monitor
    ///</summary>
    [CymeNix.Framework.FxEnum(Localized=true)]
    public enum SpvMonitorMessages
    {
        ///<summary>
        ///Mensaje con petición de salvar
        ///</summary>
        SaveMessage,
    }
    #endregion

	#region Clase SpvCustomWarningItem
	///<summary>
	///Avisos personalizados
	///</summary>
	[CymeNix.Framework.FxEnum(Localized=true)]
	public enum SpvCustomWarningItem
	{
		LastConnectionFail,
		UnknowState,
		UpgradeNeeded,
		/// <summary>
		/// Each alias takes the value of one member above, in order: 0, 1 and 2.
		/// </summary>
		LastConnection = LastConnectionFail,
		LastConnectionResult = UnknowState,
		StateUnitVersionIncompatible = UpgradeNeeded
	}
	#endregion

	#region Clase SpvVideoEventsAndPlaybackControlsCommands
	///<summary>
	///Comandos de los controles de eventos y reproducción de vídeo
	///</summary>
	[System.Flags]
	public enum SpvVideoEventsAndPlaybackControlsCommands
	{
		None = 0,
		PreviousEvent = 2,
		StartEvent = 4,
		AlarmEvent = 8,
		NextEvent = 16,
		GoBackwards = 32,
		Rewind = 64,
		PreviousFrame = 128,
		PrevFrame = PreviousFrame,
		PlayPause = 256,
		NextFrame = 512,
		FastPlay = 1024,
		GoForward = 2048,
		LocalRecording = 4096,
		VMDRecording = 8192,
		/// <summary>
		/// 8191 sets every bit from 1 to 4096, so All covers the commands up to LocalRecording but
		/// not VMDRecording (8192).
		/// </summary>
		All = 8191,
		/// <summary>
		/// 1344 is Rewind (64) + PlayPause (256) + FastPlay (1024).
		/// </summary>
		LocalRecordingEventCommands = 1344
	}
	#endregion

	#region Definición del delegado SpvChangeDownloadDataEventHandler
	///<summary>
	///Responde evento de cambio en los datos del video grabado para la descarga
	///</summary>
	///<param name="sender">Source</param>
	///<param name="args">Argumentos del evento</param>
	[System.Serializable]
	public delegate void SpvChangeDownloadDataEventHandler(object sender, SpvChangeDownloadDataEventArgs args); 
	#endregion

    #region Definición del delegado SpvCameraChangedEventHandler
    ///<summary>
    ///Responde evento de cambio de la cámara para la Unit ganadora
    ///</summary>
    ///<param name="sender">Source</param>
    ///<param name="e">Argumentos del evento</param>
    public delegate void SpvCameraChangedEventHandler(object sender, SpvCameraChangedEventArgs e);
    #endregion			

};
