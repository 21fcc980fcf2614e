/*
 * Defines an abstract persisted supervised unit: its location and contact text, its
 * last-connection timestamps, and the view-only indicators derived from them. Setters mark the
 * object dirty and raise a matching change event, and the framework reads and writes values by
 * property name through GetPropertyValue and SetPropertyValue. The LastConnectionDate setter
 * resets LastConnectionDateTry, which refreshes the LastConnectionTry indicator, while a State
 * change refreshes the LastDateConnection indicator. PrepareForView builds both indicators and the
 * client-side connection panel. The nested panel types show the name, description and anomalies
 * and send connect requests to the SpvRoot object.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Drawing.Design;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Objects
{
	[Serializable()]
	[FxClass(TableName = "VirtualUnits", CanFilter = true, MatrixView = View.Details, EscToCancel = true, Abstract = true)]
	[FxAccessPermissions(FxAccessLevel.Manage, typeof(Security.SpvManageUnitPermission))]
	[FxAccessPermissions(FxAccessLevel.Read)]
	public class SpvVirtualUnit : FxDBObject
	{
		/// <summary>
		/// Writes the subclass fields after the base data. The keys here must match those read by
		/// the deserialization constructor, one for one.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Client", Client, typeof(string));
			info.AddValue("Address", Address, typeof(string));
			info.AddValue("City", City, typeof(string));
			info.AddValue("Region", Region, typeof(string));
			info.AddValue("Country", Country, typeof(string));
			info.AddValue("ZipCode", ZipCode, typeof(string));
			info.AddValue("LastConnectionDate", LastConnectionDate, typeof(DateTime));
			info.AddValue("LastConnectionDateTry", LastConnectionDateTry, typeof(DateTime));
			info.AddValue("Comment", Comment, typeof(string));
			info.AddValue("Instructions", Instructions, typeof(string));
			info.AddValue("UnitDetailState", UnitDetailState, typeof(string));
		}

		/// <summary>
		/// Reads values back through the property setters, so each assignment also calls SetDirty
		/// and raises its change event. Order matters: LastConnectionDate is read before
		/// LastConnectionDateTry. At that point the try date is still MinValue, so the date setter
		/// only refreshes the try indicator. If the try date were read first, setting
		/// LastConnectionDate afterwards would reset it to MinValue.
		/// </summary>
		public SpvVirtualUnit(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				Client = info.GetValue("Client", typeof(string)) as string;
				Address = info.GetValue("Address", typeof(string)) as string;
				City = info.GetValue("City", typeof(string)) as string;
				Region = info.GetValue("Region", typeof(string)) as string;
				Country = info.GetValue("Country", typeof(string)) as string;
				ZipCode = info.GetValue("ZipCode", typeof(string)) as string;
				LastConnectionDate = (DateTime)info.GetValue("LastConnectionDate", typeof(DateTime));
				LastConnectionDateTry = (DateTime)info.GetValue("LastConnectionDateTry", typeof(DateTime));
				Comment = info.GetValue("Comment", typeof(string)) as string;
				Instructions = info.GetValue("Instructions", typeof(string)) as string;
				UnitDetailState = info.GetValue("UnitDetailState", typeof(string)) as string;
			}

			// Runs even when info is null, so the base post-deserialization step always follows
			// this constructor.
			AfterSerializeConstructor(info, typeof(SpvVirtualUnit));
		}

		public SpvVirtualUnit() { }

#region Properties

		/// <summary>
		/// Every persisted text property below follows one setter pattern. An assignment equal to
		/// the current value does nothing. Otherwise the field is stored, SetDirty marks the object
		/// for saving, and the change event fires, if anyone is subscribed.
		/// </summary>
		private string client = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public string Client
		{
			get { return client; }
			set
			{
				if (client != value)
				{
					client = value;
					SetDirty();
					if (ClientChanged != null) ClientChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ClientChanged;

		private string address = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public virtual string Address
		{
			get { return address; }
			set
			{
				if (address != value)
				{
					address = value;
					SetDirty();
					if (AddressChanged != null) AddressChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler AddressChanged;

		private string city = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public virtual string City
		{
			get { return city; }
			set
			{
				if (city != value)
				{
					city = value;
					SetDirty();
					if (CityChanged != null) CityChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CityChanged;

		private string region = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public virtual string Region
		{
			get { return region; }
			set
			{
				if (region != value)
				{
					region = value;
					SetDirty();
					if (RegionChanged != null) RegionChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler RegionChanged;

		private string country = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public virtual string Country
		{
			get { return country; }
			set
			{
				if (country != value)
				{
					country = value;
					SetDirty();
					if (CountryChanged != null) CountryChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CountryChanged;

		private string zipCode = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, MaxPerRow = 3)]
		public virtual string ZipCode
		{
			get { return zipCode; }
			set
			{
				if (zipCode != value)
				{
					zipCode = value;
					SetDirty();
					if (ZipCodeChanged != null) ZipCodeChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ZipCodeChanged;

		/// <summary>
		/// MinValue means no successful connection has been recorded. Values up to 1970-01-01 are
		/// treated the same way by the indicator calculations.
		/// </summary>
		private DateTime lastConnectionDate = DateTime.MinValue;
		[FxProperty(Sites = FxPropertySites.Client | FxPropertySites.Server)]
		[FxAccessPermissions(FxAccessLevel.Read)]
		public DateTime LastConnectionDate
		{
			get { return lastConnectionDate; }
			set
			{
				// Any new connection date clears the failed-try date. If the try date is already
				// MinValue, the LastConnectionTry indicator is recalculated directly. Otherwise,
				// assigning MinValue runs the LastConnectionDateTry setter, which recalculates it.
				// Either way the indicator ends up as Ok once a date after 1970 is stored.
				if (lastConnectionDate != value)
				{
					lastConnectionDate = value;
					if (LastConnectionDateTry == DateTime.MinValue)
						RecalculateLastTry();
					else
						LastConnectionDateTry = DateTime.MinValue;

					SetDirty();
					if (LastConnectionDateChanged != null) LastConnectionDateChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LastConnectionDateChanged;

		/// <summary>
		/// Display-only holder for the last-connection text and icon. It is not stored in the
		/// database, it is created in PrepareForView, and its setter does not call SetDirty.
		/// </summary>
		private SpvTextWithImage lastDateConnection = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Label = "!strPropertySpvVirtualUnitLastConnectionDateLabel", MaxPerRow = 3, NoDB = true, Sites = FxPropertySites.ClientUI)]
		[FxAccessPermissions(FxAccessLevel.Read)]
		public SpvTextWithImage LastDateConnection
		{
			get { return lastDateConnection; }
			set
			{
				if (lastDateConnection != value)
				{
					lastDateConnection = value;
					if (LastDateConnectionChanged != null) LastDateConnectionChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LastDateConnectionChanged;

		/// <summary>
		/// Does nothing until PrepareForView has created the holder. Dates up to 1970-01-01 give
		/// state None and empty text. Later dates show the date as text, and state LeftUnit when
		/// the unit State is zero or negative. For example, State -1 with a date in 2020 gives
		/// LeftUnit plus that date, while State 2 with the same date gives None plus the date.
		/// </summary>
		private void RecalculateLastConnection()
		{
			if (lastDateConnection != null)
			{
				SpvLastConnection stateLC = SpvLastConnection.None;
				string textLC = String.Empty;
				if (LastConnectionDate > new DateTime(1970, 1, 1))
				{
					if (State == 0 ||
						State < 0)
						stateLC = SpvLastConnection.LeftUnit;

					textLC = LastConnectionDate.ToString();
				}

				lastDateConnection.State = (int)stateLC;
				lastDateConnection.Text = textLC;
			}
		}

		/// <summary>
		/// Date of the last failed connection attempt. MinValue means no failure is pending. It
		/// uses a different permission from LastConnectionDate, with ForceAccessLevel set.
		/// </summary>
		private DateTime lastConnectionDateTry = DateTime.MinValue;
		[FxProperty(Sites = FxPropertySites.Client | FxPropertySites.Server, ForceAccessLevel = true)]
		[FxAccessPermissions(FxAccessLevel.Child, typeof(Security.SpvUnitCommentPermission))]
		public DateTime LastConnectionDateTry
		{
			get { return lastConnectionDateTry; }
			set
			{
				if (lastConnectionDateTry != value)
				{
					lastConnectionDateTry = value;

					RecalculateLastTry();

					SetDirty();
					if (LastConnectionDateTryChanged != null) LastConnectionDateTryChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LastConnectionDateTryChanged;

		private SpvTextWithImage lastConnectionTry = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Label = "!strPropertySpvVirtualUnitLastConnectionDateTryLabel", MaxPerRow = 3, NoDB = true, Sites = FxPropertySites.ClientUI)]
		[FxAccessPermissions(FxAccessLevel.Read)]
		public SpvTextWithImage LastConnectionTry
		{
			get { return lastConnectionTry; }
			set
			{
				if (lastConnectionTry != value)
				{
					lastConnectionTry = value;
					if (LastConnectionTryChanged != null) LastConnectionTryChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LastConnectionTryChanged;

		/// <summary>
		/// Chooses the try indicator from both dates, using 1970-01-01 as the no-value limit. Both
		/// dates unset gives Unknown with empty text. A connection date with no try date gives Ok
		/// with empty text. A try date after 1970 gives Bad and shows that date, whatever the
		/// connection date is.
		/// </summary>
		private void RecalculateLastTry()
		{
			if (lastConnectionTry != null)
			{
				SpvConnectionTry stateCT = SpvConnectionTry.Unknown;
				string textCT = String.Empty;
				if (LastConnectionDate > new DateTime(1970, 1, 1) ||
					LastConnectionDateTry > new DateTime(1970, 1, 1))
				{
					if (LastConnectionDateTry <= new DateTime(1970, 1, 1))
						stateCT = SpvConnectionTry.Ok;
					else
					{
						stateCT = SpvConnectionTry.Bad;
						textCT = LastConnectionDateTry.ToString();
					}
				}

				lastConnectionTry.State = (int)stateCT;
				lastConnectionTry.Text = textCT;
			}
		}

		private string comment = null;
		[FxAccessPermissions(FxAccessLevel.Child, typeof(Security.SpvUnitCommentPermission))]
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 1000, Multiline = true, MaxPerRow = 1, EditInViewers = true, ForceAccessLevel = true)]
		public string Comment
		{
			get { return comment; }
			set
			{
				if (comment != value)
				{
					comment = value;
					SetDirty();
					if (CommentChanged != null) CommentChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CommentChanged;

		private string instructions = null;
		[FxProperty(Section = "!strSectionSpvUnitLocation", Length = 1000, Multiline = true, MaxPerRow = 1)]
		public string Instructions
		{
			get { return instructions; }
			set
			{
				if (instructions != value)
				{
					instructions = value;
					SetDirty();
					if (InstructionsChanged != null) InstructionsChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler InstructionsChanged;

		/// <summary>
		/// Computed only on the client. It returns an empty string on the server, when the full
		/// object is not an SpvSingleUnit, or when it has no primary address that resolves to an
		/// object.
		/// </summary>
		[FxProperty(NoDB = true, Sites = FxPropertySites.Client, Label = "!strPropertySpvSingleUnitPrimaryAddressLabel")]
		public string PrimaryAddressText
		{
			get
			{
				string strPrimaryAddress = "";

				if (FxFramework.IsClient)
				{
					SpvSingleUnit unit = GetFullObject() as SpvSingleUnit;
					if (unit != null &&
						unit.PrimaryAddress != null)
					{
						SpvConnectionAddress address = (SpvConnectionAddress)unit.PrimaryAddress.GetObject();
						if (address != null)
							strPrimaryAddress = address.UnitAddress;
					}
				}

				return strPrimaryAddress;
			}
		}

		/// <summary>
		/// Same lookup as PrimaryAddressText, but through the unit's Patrol reference. It yields an
		/// empty string unless a patrol object resolves.
		/// </summary>
		[FxProperty(NoDB = true, Sites = FxPropertySites.Client, Label = "!strPropertySpvSingleUnitPatrolLabel")]
		public string PatrolName
		{
			get
			{
				string patrolName = "";

				if (FxFramework.IsClient)
				{
					SpvSingleUnit unit = GetFullObject() as SpvSingleUnit;
					if (unit != null &&
						unit.Patrol != null)
					{
						Patrol.SpvPatrol patrol = (Patrol.SpvPatrol)unit.Patrol.GetObject();
						if (patrol != null)
							patrolName = patrol.Name;
					}
				}

				return patrolName;
			}
		}

		/// <summary>
		/// Base units expose no device collections and return null, so callers must handle null
		/// unless a subclass overrides these.
		/// </summary>
		public virtual FxCollection GetCameras()
		{
			return null;
		}

		public virtual FxCollection GetBinaryInputs()
		{
			return null;
		}

		public virtual FxCollection GetBinaryOutputs()
		{
			return null;
		}


		/// <summary>
		/// UI-only wrapper that lays out the connection panel. PrepareForView fills it when it is
		/// still null.
		/// </summary>
		private FxDetail connectionPanelDetail;
		[FxProperty(Style = FxControlStyles.FillVerticalAll, MinHeight = true, Wrapper = FxPropertyWrapperStyle.Border, NoDB = true, Sites = FxPropertySites.ClientUI, Section = "")]
		public FxDetail ConnectionPanelDetail
		{
			get { return connectionPanelDetail; }
			set 
			{
				connectionPanelDetail = value; 
				if (ConnectionPanelDetailChanged != null) 
					ConnectionPanelDetailChanged(this, EventArgs.Empty); 
			}
		}
		public event EventHandler ConnectionPanelDetailChanged;

		private Supervisor.Objects.SpvVirtualUnit.SpvVirtualUnitConnectionPanel connectionPanel;
		/// <summary>
		/// Created lazily, and only when running as a client. On the server the getter returns
		/// whatever was last assigned, which starts as null.
		/// </summary>
		internal SpvVirtualUnit.SpvVirtualUnitConnectionPanel ConnectionPanel
		{
			get
			{
				if (connectionPanel == null && FxFramework.IsClient)
					CreateConnectionPanel();

				return connectionPanel;
			}
			set { connectionPanel = value; }
		}

		/// <summary>
		/// Overridable so that subclasses can supply a different panel object; the ConnectionPanel
		/// getter calls it on first use.
		/// </summary>
		protected virtual void CreateConnectionPanel()
		{
			ConnectionPanel = new SpvVirtualUnitConnectionPanel(this);
		}

		[FxProperty(Length = 100, Sites = FxPropertySites.Client | FxPropertySites.Server | FxPropertySites.Surrogate, Label = "!strPropertyFxDBObjectNameLabel", Sort = true)]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			// Raises NameChanged on every assignment, even when the value is unchanged, after the
			// base class has stored it.
			set
			{
				base.Name = value;
				if (NameChanged != null) NameChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler NameChanged;

		[FxProperty(MinHeight = true, Multiline = true, Sites = FxPropertySites.Client | FxPropertySites.Server | FxPropertySites.Surrogate, Label = "!strPropertyFxDBObjectDescriptionLabel")]
		public override string Description
		{
			get
			{
				return base.Description;
			}
			set
			{
				base.Description = value;
			}
		}

		/// <summary>
		/// The LastDateConnection indicator depends on State being at or below zero, so every state
		/// assignment recomputes it.
		/// </summary>
		public override int State
		{
			get { return base.State; }
			set
			{
				base.State = value;

				RecalculateLastConnection();
			}
		}

		/// <summary>
		/// The base class ignores state requests. Only overrides act on them.
		/// </summary>
		public virtual void SetState(SpvUnitStates newState, bool forceSet)
		{
		}

		//Devolvemos el estado prior si no tenemos que cambiar la prioridad, en caso de tenerla, devolvemos el nuevo provisionalmente
		static public SpvUnitStates GetPriorityState(SpvUnitStates stateToPut, SpvUnitStates stateSaved)
		{
			// Rules for which state replaces the saved one: ConnectionFail always replaces it.
			// Fail replaces anything except ConnectionFail. Anomaly replaces anything except Fail
			// or ConnectionFail. A value of 0 replaces Ok, and Ok replaces any saved value at or
			// below 0. For example, with Fail saved, Anomaly leaves Fail, while ConnectionFail
			// takes over.
			if (stateToPut == SpvUnitStates.ConnectionFail ||
					(stateToPut == SpvUnitStates.Fail && stateSaved != SpvUnitStates.ConnectionFail) ||
					(stateToPut == SpvUnitStates.Anomaly && stateSaved != SpvUnitStates.Fail && stateSaved != SpvUnitStates.ConnectionFail) ||
					((int)stateToPut == 0 && stateSaved == SpvUnitStates.Ok) ||
					(stateToPut == SpvUnitStates.Ok && (int)stateSaved <= 0))
			{
				stateSaved = stateToPut;
			}

			return stateSaved;
		}

		//Devolvemos el estado prior si no tenemos que cambiar la prioridad, en caso de tenerla, devolvemos el nuevo provisionalmente
		static public SpvUnitStates GetPriorityState(int intStateToPut, SpvUnitStates stateSaved)
		{
			// Negative integers are clamped to 0 before being parsed as a state. For example, -3
			// is compared as state 0.
			SpvUnitStates stateToPut = (SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, intStateToPut).ToString(), true);
			return GetPriorityState(stateToPut, stateSaved);
		}

		//Devolvemos el estado prior si no tenemos que cambiar la prioridad, en caso de tenerla, devolvemos el nuevo provisionalmente
		static public SpvUnitStates GetPriorityState(SpvUnitStates stateToPut, int intStateSaved)
		{
			// The saved integer is clamped the same way, so a negative saved value counts as state
			// 0 in the rules above.
			SpvUnitStates stateSaved = (SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, intStateSaved).ToString(), true);
			return GetPriorityState(stateToPut, stateSaved);
		}

		//Indica en detalle el estado en el que el operador ha dejado su propio ajuste del UnitDetail si fuese necesario
		private string unitDetailState;
		[FxProperty(Sites = FxPropertySites.Client)]
		public string UnitDetailState
		{
			get
			{
				return unitDetailState;
			}
			set
			{
				if (unitDetailState != value)
				{
					unitDetailState = value;
					SetDirty();
					if (UnitDetailStateChanged != null) UnitDetailStateChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler UnitDetailStateChanged;
	
		/// <summary>
		/// Defaults for the remote connection identity. The base class reports an administrator
		/// user and level, no connection role flags, and an empty password. Overrides may supply
		/// real values.
		/// </summary>
		public virtual string GetConnectionUser()
		{
			return "administrator";
		}

		public virtual SpvUserLevel GetConnectionLevel()
		{
			return SpvUserLevel.tadministratorlevel;
		}

		public virtual bool IsOperatorConnection()
		{
			return false;
		}

		public virtual bool IsSupervisorConnection()
		{
			return false;
		}

		public virtual bool IsAdministratorConnection()
		{
			return false;
		}

		public virtual string GetRemotePassword()
		{
			return "";
		}

#endregion

#region Public methods

		/// <summary>
		/// Returns true only on the client when this object is an SpvUnitGroup, leaving the caller
		/// to handle the group. In every other case it returns false, including after a deletion,
		/// after the user refuses, or when running on the server.
		/// </summary>
		public bool DeleteRows(FxFilter selectedFilter)
		{
			bool bIsUnitGroup = false;

			if (FxFramework.IsClient)
			{
				//Si el objeto en cuestión es un grupo lo devolvemos para que el método desde el que se llama actue en consecuencia, si es un unit lo borramos aquí directamente
				if (!(this is SpvUnitGroup))
				{
					//Antes de dejar borrar la unidad virtual miramos si tiene eventos protegidos asociados. Si son así no lo dejamos e informamos al cliente del motivo
					FxFilter filterProtEvents = new FxFilter(typeof(Events.SpvUnitEvent));
					filterProtEvents.AddCondition("Unit", FxOperator.Equal, this);
					filterProtEvents.AddCondition("Protected", FxOperator.Equal, true);
					// Any count above zero blocks deletion. The user sees an error box, and
					// nothing is deleted.
					int numProtectedEvents = FxFramework.Client.GetObjectsNumber(filterProtEvents);
					if (numProtectedEvents > 0)
					{
						FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextNoDeleteUnitByProtectedEvents",
							"!strMessageBoxTitleError",
							MessageBoxIcon.Exclamation,
							MessageBoxButtons.OK,
							DialogResult.None);
					}
					else
					{
						//Antes de borrar preguntamos de que queremos estar seguros
						DialogResult askTrue = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeleteUnitQuestion",
																									"!strMessageBoxTitleDeleteObject",
																									MessageBoxIcon.Question,
																									MessageBoxButtons.YesNo,
																									DialogResult.None);
						if (askTrue == DialogResult.Yes)
							Delete();
					}
				}
				else
				{
					bIsUnitGroup = true;
				}
			}

			return bIsUnitGroup;
		}

		/// <summary>
		/// Removes dependent data before the unit itself: first events whose Unit is this object,
		/// then the security-group links that point to it. Any exception during this cleanup is
		/// swallowed, so base.Delete runs regardless.
		/// </summary>
		public override void Delete()
		{
			try
			{
				FxFilter eventFilter = new FxFilter(typeof(Events.SpvUnitEvent));
				eventFilter.AddCondition("Unit", FxOperator.Equal, this);
				FxFramework.Client.DeleteEventObjectsByFilter(eventFilter, false);

				FxCollection collection = new FxCollection(typeof(SpvVirtualUnitSecurityGroup));
				collection.AddCondition("VirtualUnit", FxOperator.Equal, this);
				collection.GetObjects();
				if (collection.HaveObjects())
				{
					// The links are copied into an array first and the loop walks that copy, so
					// collection.Objects itself is not enumerated while its objects are deleted.
					SpvVirtualUnitSecurityGroup[] array = new SpvVirtualUnitSecurityGroup[collection.Objects.Count];
					collection.Objects.CopyTo(array, 0);
					foreach (SpvVirtualUnitSecurityGroup se in array)
						se.Delete();
				}
			}
			catch { }

			base.Delete();
		}

		/// <summary>
		/// Creates the view-only indicators once. It gives them their enum types so the state
		/// number maps to an image, and computes their first values from the current dates and
		/// State.
		/// </summary>
		protected override void PrepareForView()
		{
			if (lastConnectionTry == null)
			{
				lastConnectionTry = new SpvTextWithImage();
				lastConnectionTry.EnumType = typeof(SpvConnectionTry);
				RecalculateLastTry();
			}

			if (lastDateConnection == null)
			{
				lastDateConnection = new SpvTextWithImage();
				lastDateConnection.EnumType = typeof(SpvLastConnection);
				RecalculateLastConnection();
			}

			if (connectionPanelDetail == null)
			{
				// Reading ConnectionPanel here triggers its lazy creation on the client.
				connectionPanelDetail = new FxDetail(new FxObject[] {ConnectionPanel});
			}

			base.PrepareForView();
		}

		/// <summary>
		/// Default action for the object: a connection request through the panel, when one exists.
		/// </summary>
		public virtual void DefaultObjectAction()
		{
			if (ConnectionPanel != null)
				ConnectionPanel.Connect();
		}

#endregion

#region IFxPropertyHolder Members

		/// <summary>
		/// Maps a property name to its value. Names not listed set find to false and are looked up
		/// in the base class, so a new property needs a case here to be readable by name.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object value = null;
			switch (property)
			{
				case "Client":
					value = Client;
					break;
				case "Address":
					value = Address;
					break;
				case "City":
					value = City;
					break;
				case "Region":
					value = Region;
					break;
				case "Country":
					value = Country;
					break;
				case "Comment":
					value = Comment;
					break;
				case "ZipCode":
					value = ZipCode;
					break;
				case "LastConnectionDate":
					value = LastConnectionDate;
					break;
				case "LastConnectionDateTry":
					value = LastConnectionDateTry;
					break;
				case "LastDateConnection":
					value = LastDateConnection;
					break;
				case "LastConnectionTry":
					value = LastConnectionTry;
					break;
				case "Instructions":
					value = Instructions;
					break;
				case "UnitDetailState":
					value = UnitDetailState;
					break;
				case "PrimaryAddressText":
					value = PrimaryAddressText;
					break;
				case "PatrolName":
					value = PatrolName;
					break;
				case "ConnectionPanelDetail":
					value = ConnectionPanelDetail;
					break;
				default:
					find = false;
					break;
			}

			if (!find)
				value = base.GetPropertyValue(property, ref find);

			return value;
		}

		/// <summary>
		/// Writes a value by property name through the normal setters, so dirty marking and events
		/// still happen. Computed and display-only properties have no case here and go to the base
		/// class. The casts throw if the value has the wrong type, and a null value for a DateTime
		/// property throws as well.
		/// </summary>
		public override bool SetPropertyValue(string property, object value)
		{
			bool set = true;
			switch (property)
			{
				case "Client":
					Client = (string)value;
					break;
				case "Address":
					Address = (string)value;
					break;
				case "City":
					City = (string)value;
					break;
				case "Region":
					Region = (string)value;
					break;
				case "Country":
					Country = (string)value;
					break;
				case "Comment":
					Comment = (string)value;
					break;
				case "ZipCode":
					ZipCode = (string)value;
					break;
				case "LastConnectionDate":
					LastConnectionDate = (DateTime)value;
					break;
				case "Instructions":
					Instructions = (string)value;
					break;
				case "LastConnectionDateTry":
					LastConnectionDateTry = (DateTime)value;
					break;
				case "UnitDetailState":
					UnitDetailState = (string)value;
					break;
				case "ConnectionPanelDetail":
					ConnectionPanelDetail = (FxDetail)value;
					break;
				default:
					set = false;
					break;
			}

			if (!set)
				set = base.SetPropertyValue(property, value);

			return set;
		}

#endregion

		/// <summary>
		/// Read-only view of a parent object's name and description. Its event accessors subscribe
		/// handlers directly to the parent's own events, so nothing is copied or cached here.
		/// </summary>
		[FxClass(UIClass = true)]
		public class FxDBObjectNameAndDescription : FxObject
		{
			private SpvSingleUnit parentUnit;
			private FxDBObject parent;

			public FxDBObjectNameAndDescription(FxDBObject parent)
			{
				this.parent = parent;
				parentUnit = parent as SpvSingleUnit;
			}

			[FxProperty(Length = 100)]
			public string Name
			{
				get { return parent.Name; }
			}
			/// <summary>
			/// Subscribes to the parent's NameIsChanged event, not to SpvVirtualUnit.NameChanged.
			/// </summary>
			public event EventHandler NameChanged
			{
				add { parent.NameIsChanged += value; }
				remove { parent.NameIsChanged -= value; }
			}

			[FxProperty(MinHeight = true, Multiline = true)]
			public string Description
			{
				get { return parent.Description; }
			}
			public event EventHandler DescriptionChanged
			{
				add { parent.DescriptionChanged += value; }
				remove { parent.DescriptionChanged -= value; }
			}

			/// <summary>
			/// Present only when the parent is an SpvSingleUnit; for any other parent it returns
			/// null, and AnomalyListVisible reports false.
			/// </summary>
			[FxProperty(NoDB = true, ReadOnly = true)]
			public UI.SpvAnomalyList AnomalyList
			{
				get 
				{
					if (parentUnit == null) 
						return null;

					return parentUnit.AnomalyList; 
				}
			}
			public event EventHandler AnomalyListChanged
			{
				add { if (parentUnit != null) parentUnit.AnomalyListChanged += value; }
				remove { if (parentUnit != null) parentUnit.AnomalyListChanged -= value; }
			}

			[FxProperty(NoDB = true, NoUI = true)]
			public bool AnomalyListVisible
			{
				get { return (parentUnit != null); }
			}
		}

		/// <summary>
		/// Client-side panel for a unit. It holds the name and description view and exposes the
		/// connect command, its caption and its enabled flag for binding.
		/// </summary>
		[FxClass(UIClass = true)]
		public class SpvVirtualUnitConnectionPanel : FxObject
		{
			#region Members

			private SpvVirtualUnit parent;
			private bool connectEnabled = true;
			private FxDBObjectNameAndDescription nameAndDescription;

			#endregion Members

			#region Constructor

			internal SpvVirtualUnitConnectionPanel(SpvVirtualUnit parent)
			{
				this.parent = parent;
				nameAndDescription = new FxDBObjectNameAndDescription(parent);
			}

			#endregion Constructor

			#region Properties

			protected SpvVirtualUnit Parent 
			{
				get { return parent; }
			}
			
			[FxProperty(MaxPerRow = 2, NoDB = true, Alignment = ContentAlignment.TopLeft, Wrapper = FxPropertyWrapperStyle.Distributed)]
			public FxDBObjectNameAndDescription NameAndDescription
			{
				get { return nameAndDescription; }
			}

			[FxCommand(LayoutAtEnd = true, Sites = FxCommandSites.Client)]
			[FxAccessPermissions(FxAccessLevel.Manage, typeof(Security.SpvLiveVideoPermission))]
			[FxAccessPermissions(FxAccessLevel.Manage, typeof(Security.SpvRecordedVideoPermission))]
			public void Connect()
			{
				SpvRoot root = CymeNix.Framework.FxFramework.Framework.RootObject as SpvRoot;
				if (root != null)
					root.Connect();
			}

			public event EventHandler ConnectCaptionChanged;
			[FxProperty(NoDB = true, NoUI = true)]
			public string ConnectCaption
			{
				get
				{
					string text = "!strMethodSpvRootConnectCaption";
					if (FxFramework.IsClient && FxFramework.Client.RootObject != null)
					{
						SpvRoot root = CymeNix.Framework.FxFramework.Framework.RootObject as SpvRoot;
						text = root.GetConnectButtonCaption();
					}
					return text;
				}
				// The assigned value is discarded. Any assignment only raises
				// ConnectCaptionChanged, so that bound controls re-read the getter.
				set
				{
					if (ConnectCaptionChanged != null)
						ConnectCaptionChanged(this, EventArgs.Empty);
				}
			}

			public event EventHandler ConnectEnabledChanged;
			[FxProperty(NoDB = true, NoUI = true)]
			public bool ConnectEnabled
			{
				get { return connectEnabled; }
				set
				{
					if (connectEnabled != value)
					{
						connectEnabled = value;
						if (ConnectEnabledChanged != null)
							ConnectEnabledChanged(this, EventArgs.Empty);
					}
				}
			}

			/// <summary>
			/// Solo se engancha el ConnectCaptionChanged después de que el cliente se haya conectado y haya aparecido el botón!
			/// </summary>
			[FxProperty(NoDB = true, NoUI = true)]
			public bool ConnectCaptionEventIsEngaged
			{
				// True as soon as at least one handler is subscribed to ConnectCaptionChanged.
				get { return ConnectCaptionChanged != null ? true : false; }
			}

			#endregion Properties

			/// <summary>
			/// Raises both change events so that bound controls refresh their caption and enabled
			/// state. When an event has no subscriber, a trace line is written instead.
			/// </summary>
			public virtual void FirePropertiesEvent()
			{
				if (ConnectCaptionChanged != null)
					ConnectCaptionChanged(this, EventArgs.Empty);
				else
					Trace.WriteLine("ERROR ConnectCaptionChanged");
				if (ConnectEnabledChanged != null)
					ConnectEnabledChanged(this, EventArgs.Empty);
				else
					Trace.WriteLine("ERROR ConnectEnabledChanged");
			}
		}
	}
}
