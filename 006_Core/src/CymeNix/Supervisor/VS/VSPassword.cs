/*
 * Exposes a unit's remote password, its confirmation and its password type as framework
 * properties, keeping no values of its own and forwarding each read and write to the wrapped
 * VSUnit. GetPropertyValue and SetPropertyValue map property names onto these accessors and hand
 * any other name to the FxObject base. ViewPassword shows the current password to users who hold
 * the view permission. Save is overridden to do nothing, so values set here live only in the unit.
 */
using CymeNix.Supervisor.Objects;
using CymeNix.Framework;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.VS
{
    [FxClass(Viewers = FxClassViewers.Property | FxClassViewers.Table)]
    public class VSPassword : FxObject
    {
        // Fields
        private VSUnit              unit                    ;

        // Constructor 
        public VSPassword(VSUnit unit) : base()
		{
            this.unit = unit;
		}

		// Properties
        [FxProperty(Encrypted = true, Length = 50)]
        public string RemotePassword
        {
            get
            {
                // The password is read through an SpvVirtualUnit reference to the same unit, while
                // the setter writes VSUnit.RemotePassword directly.
                SpvVirtualUnit virtualUnit = unit;
                return virtualUnit.GetRemotePassword();
            }
            set
            {
                unit.RemotePassword = value;
            }
        }

        [FxProperty(Encrypted = true, Length = 50, NoDB = true)]
        public string ConfirmRemotePassword
        {
            get
            {
                return unit.ConfirmRemotePassword;
            }
            set
            {
                unit.ConfirmRemotePassword = value;
            }
        }

        /// <summary>
        /// Gated by SpvViewUnitPasswordPermission at level Ver, and offered only from the table
        /// container.
        /// </summary>
        [FxAccessPermissions(FxAccessLevel.Ver, typeof(SpvViewUnitPasswordPermission))]
        [FxCommand(Sites = FxCommandSites.TableContainer)]
        public void ViewPassword()
        {
            // Displays whatever the RemotePassword getter returns in an OK-only message box.
            FxFramework.Client.ApplicationMessages.ShowMessageBox(
                RemotePassword,
                "!strMethodVSPasswordViewPasswordCaption",
                System.Windows.Forms.MessageBoxIcon.Asterisk,
                System.Windows.Forms.MessageBoxButtons.OK
                );
        }

        [FxProperty ( ComboMustBeSorted = false )]
        public VSPasswordType PasswordType
        {
            get { return unit.PasswordType; }
            set { unit.PasswordType = value; }
        }

		#region Virtual Methods

		/// <summary>
		/// Left empty and without a call to base.Save, so saving this object writes nothing itself.
		/// </summary>
		public override void Save(bool checkVersion)
		{}

        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object result = null;
            switch ( property )
            {
                case "RemotePassword":
                    result = RemotePassword;
                    break;
                case "ConfirmRemotePassword":
                    result = ConfirmRemotePassword;
                    break;
                // For this name, find stays true and result stays null, so the base lookup is
                // skipped and null is returned.
                case "Customization":
                    PasswordType = PasswordType;
                    break;
                default:
                    find = false;
                    break;
            }
            // Any name not matched above is looked up by the base, which sets find again.
            if ( ! find )
                result = base.GetPropertyValue ( property, ref find );
            return result;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch ( property )
            {
                case "RemotePassword":
                    RemotePassword = (string)value;
                    break;
                case "ConfirmRemotePassword":
                    ConfirmRemotePassword = (string)value;
                    break;
                // PasswordType is handled here but not in GetPropertyValue, so reads of it go to
                // the base lookup.
                case "PasswordType":
                    // Unboxing a null or a non-VSPasswordType value throws rather than returning
                    // false.
                    PasswordType = (VSPasswordType)value;
                    break;
                default:
                    result = false;
                    break;
            }

            // Unmatched names are passed to the base, whose result is returned as is.
            if ( ! result )
                result = base.SetPropertyValue(property, value);

            return result;
        }

		#endregion
	}
}
