/*
 * Wraps an SpvConfiguration in a framework object shown in a 1000 by 750 form, with a Close
 * command docked at the bottom and the configuration shown as a panel that is not stored in the
 * database. Assigning a different instance to Configuration raises ConfigurationChanged; assigning
 * the same instance raises nothing.
 */
using System;
using CymeNix.Framework;
using System.Windows.Forms;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Objects
{
    [FxClass(Viewers = FxClassViewers.MaxAvail, CommandDock = DockStyle.Bottom, FormWidth = 1000, FormHeight = 750)]
    public class SpvConfigurationWrapper : FxObject
    {
        public SpvConfigurationWrapper()
        {
            
        }

        [FxCommand(Caption = "!strMethodSpvMonitorsManagementCloseCaption", LayoutAtEnd = true)]
        public void Close()
        {
            // Sets OK as the result of the form hosting each viewer, which closes any of those
            // forms shown as a modal dialog.
            foreach (Control ctrl in Viewers)
                ctrl.FindForm().DialogResult = DialogResult.OK;
        }
        private SpvConfiguration configuration;
        public event EventHandler ConfigurationChanged;
        [FxProperty(NoDB = true, Label = "!strClassSpvConfigurationObjectName", Wrapper = FxPropertyWrapperStyle.Panel)]
        public SpvConfiguration Configuration
        {
            get
            {
                return configuration;
            }

            set
            {
                if (configuration != value)
                {
                    configuration = value;
                    if (ConfigurationChanged != null)
                        ConfigurationChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
