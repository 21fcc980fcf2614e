/*
 * Sends one of a unit's configurations, or creates a template from it. SpvSendConfSelection offers
 * three sources: the recent file, the old file, or a template picked in a modal SpvManageTemplates
 * form. Each send command follows the same steps. It deserializes the XML file to get its version
 * and asks a localized Yes/No question. On Yes it registers the unit with the root through
 * AddConfUnit, then asks the client to send, and shows any exception in an error box.
 * SpvTemplateCreator copies the unit's recent configuration file onto a new or existing template
 * with the typed name, and it enables its accept command only while that name is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Xml;
using CymeNix.Framework.Objects;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
    [FxClass(UIClass = true, Translate = false)]
    class SpvSendConfSelection: FxObject
    {
        /// <summary>
        /// Both Enabled properties report false when this is null.
        /// </summary>
        private SpvSingleUnit unit;
        public SpvSendConfSelection(SpvSingleUnit unit)
        {
            this.unit = unit;
        }
        /// <summary>
        /// The file is deserialized only so its version can appear in the question. Errors from
        /// opening or parsing it are thrown here, before the try block, so CloseWindow is not
        /// reached.
        /// </summary>
        [FxCommand]
        public void SendLastConf()
        {
            XmlSerializer ser = new XmlSerializer(typeof(SpvConfigurationXml));
            SpvConfigurationXml conf = null;
            using (StreamReader sr = new StreamReader(unit.RecentConfigurationFile.FileName))
            {
                conf = (SpvConfigurationXml)ser.Deserialize(sr);
            }
            // The localized text receives, in order, the configuration date, the unit model and
            // the file's version as format arguments.
            string msg = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSendRecentConfQuestion", 
                unit.RecentConfiguration, unit.Model, conf.version.GetVersion());
            DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox(msg,
                            "!strMessageBoxTextSendConfTitle", MessageBoxIcon.Warning, MessageBoxButtons.YesNo,
                            DialogResult.None);
            if (dr == DialogResult.Yes)
            {
                // AddConfUnit runs before SendConfiguration. If either call throws, the catch
                // removes the unit from the root again before it shows the error.
                try
                {
                    ((SpvRoot)FxFramework.Client.RootObject).AddConfUnit(unit);
                    ((SpvClient)FxFramework.Framework).SendConfiguration(unit, SpvSendConfOptions.SendRecentConfigurationFile, null, false);
                }
                catch (Exception ex)
                {
                    ((SpvRoot)FxFramework.Client.RootObject).RemoveConfUnit(unit);
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorSendingConfiguration",
                        ex, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                        DialogResult.None);
                }
            }
            // Reached after either answer, and also after a send that failed and was reported.
            CloseWindow();
        }
        /// <summary>
        /// A date whose year is after 2000, or one equal to NoConfDate, enables the command. For
        /// example, a recent date in 1995 that is not NoConfDate gives false.
        /// </summary>
        [FxProperty(NoUI=true, NoDB=true)]
        public bool SendLastConfEnabled
        {
            get
            {
                if (unit != null)
                    return (unit.RecentConfiguration.Year > 2000 || unit.RecentConfiguration == SpvSingleUnit.NoConfDate);
                else
                    return false;
            }
        }
        /// <summary>
        /// Uses the same steps as SendLastConf, with the old file, OldConfiguration and
        /// SendOldConfigurationFile. This catch reports the error but does not call RemoveConfUnit.
        /// </summary>
        [FxCommand]
        public void SendBeforeLastConf()
        {
            XmlSerializer ser = new XmlSerializer(typeof(SpvConfigurationXml));
            SpvConfigurationXml conf = null;
            using (StreamReader sr = new StreamReader(unit.OldConfigurationFile.FileName))
            {
                conf = (SpvConfigurationXml)ser.Deserialize(sr);
            }
            string msg = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSendOldConfQuestion", 
                unit.OldConfiguration, unit.Model, conf.version.GetVersion());
            DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox(msg,
                            "!strMessageBoxTextSendConfTitle", MessageBoxIcon.Warning, MessageBoxButtons.YesNo,
                            DialogResult.None);
            if (dr == DialogResult.Yes)
            {
                try
                {
                    ((SpvRoot)FxFramework.Client.RootObject).AddConfUnit(unit);
                    ((SpvClient)FxFramework.Framework).SendConfiguration(unit, SpvSendConfOptions.SendOldConfigurationFile, null, false);
                }
                catch (Exception ex)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorSendingConfiguration",
                        ex, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                        DialogResult.None);
                }
            }
            CloseWindow();
        }
        /// <summary>
        /// Applies the same year rule as SendLastConfEnabled, to OldConfiguration.
        /// </summary>
        [FxProperty(NoUI = true, NoDB = true)]
        public bool SendBeforeLastConfEnabled
        {
            get
            {
                if (unit != null)
                    return (unit.OldConfiguration.Year > 2000 || unit.OldConfiguration == SpvSingleUnit.NoConfDate);
                else
                    return false;
            }
        }
        /// <summary>
        /// The template manager opens modally in Form style, which shows Select and Cancel. If it
        /// closes with no selection (Cancel clears it), nothing is read or sent, and the window
        /// just closes.
        /// </summary>
        [FxCommand]
        public void SendTemplate()
        {
            SpvManageTemplates vm = new SpvManageTemplates(unit, FxViewerStyle.Form);
            using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Form, new List<object>() { vm }, null, false))
            {
                form.ShowDialog();
            }
            if (vm.TemplateManage.SelectedTemplate != null)
            {
                XmlSerializer ser = new XmlSerializer(typeof(SpvConfigurationXml));
                SpvConfigurationXml conf = null;
                using (StreamReader sr = new StreamReader(vm.TemplateManage.SelectedTemplate.TemplateFile.FileName))
                {
                    conf = (SpvConfigurationXml)ser.Deserialize(sr);
                }
                // The date in the question comes from the template's own config_changed_date_old
                // string, not from a property of the unit.
                DateTime dt = CymeNix.Framework.Objects.FxStringOperation.ConvertStringTimeStampToDateTime(conf.config_changed_dates.config_changed_date_old);
                string msg = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSendTemplateConfQuestion",
                    dt, conf.unit.model, conf.version.GetVersion());
                // The model is compared ignoring case, and the version through the version
                // objects. On a mismatch, a paragraph naming the unit's own model and version is
                // appended after a blank line. Answering Yes still sends.
                if ((conf.unit.model.ToLower() != unit.Model.ToLower())
                    || (conf.version.GetVersionObj() != unit.UnitVersion))
                {
                    msg += Environment.NewLine+Environment.NewLine;
                    msg += FxFramework.Framework.Translator.GetLocalizedString("!strMessageAlertBadTemplate",
                        unit.Model, unit.UnitVersion.ToString());
                }
                DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox(msg,
                                "!strMessageBoxTextSendConfTitle", MessageBoxIcon.Warning, MessageBoxButtons.YesNo,
                                DialogResult.None);
                if (dr == DialogResult.Yes)
                {
                    try
                    {
                        ((SpvRoot)FxFramework.Client.RootObject).AddConfUnit(unit);
                        ((SpvClient)FxFramework.Framework).SendConfiguration(unit, SpvSendConfOptions.SendTemplateFile, vm.TemplateManage.SelectedTemplate, false);
                    }
                    catch (Exception ex)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorSendingConfiguration",
                            ex, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                            DialogResult.None);
                    }
                }
            }
            CloseWindow();
        }
        [FxCommand(Caption="!strMethodFxFormToolBarControlsCloseCaption")]
        public void CloseWindow()
        {
            CloseViewers();
        }
    }
    [FxClass(UIClass = true, Translate = false, FormWidth=350)]
    class SpvTemplateCreator : FxObject
    {
        private SpvSingleUnit unit;
        private bool createTemplateEnabled;
        /// <summary>
        /// Starts empty, so CreateTemplateEnabled starts false until a name is typed.
        /// </summary>
        private string name = "";

        public SpvTemplateCreator(SpvSingleUnit unit)
        {
            this.unit = unit;
        }
        [FxProperty(Label="!strPropertyFxDBObjectNameLabel", Length=50, EditInViewers=true)]
        public string Name
        {
            get { return name; }
            // Only an actual change updates the flag. For example, typing "abc" and then clearing
            // it sets CreateTemplateEnabled to true and then false, raising its event once each
            // time.
            set 
            { 
                if (name != value) 
                {
                    name = value;
                    CreateTemplateEnabled = (!String.IsNullOrEmpty(name));
                }
            }
        }
        /// <summary>
        /// Looks for templates whose Name equals the typed name. If any exist, the user is asked
        /// whether to overwrite, and Yes targets the first match. Otherwise a new template is saved
        /// and its cached instance becomes the target.
        /// </summary>
        [FxCommand(Caption="!strMethodFxLoginFormAcceptCaption")]
        public void CreateTemplate()
        {
            FxCollection coll = new FxCollection(typeof(SpvTemplate));
            coll.AddCondition("Name", FxOperator.Equals, name);
            coll.GetObjects();
            SpvTemplate st = null;
            if (coll.HaveObjects())
            {
                DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strOverwriteTemplate",
                    "!strObjectsAlreadyExists",
                    MessageBoxIcon.Warning,
                    MessageBoxButtons.YesNo,
                    DialogResult.None);
                // On No, st stays null, so nothing is copied and the form remains open.
                if (dr == DialogResult.Yes) st = coll.Objects[0] as SpvTemplate;

            }
            else
            {
                SpvTemplate temp = new SpvTemplate();
                temp.Name = name;
                temp.Save();
                st = temp.GetCachedVersion() as SpvTemplate;
            }
            // The copy happens only when a target exists and has a TemplateFile. File.Copy with
            // overwrite true replaces the template's file with the unit's recent configuration,
            // and then the viewers close.
            if ((st != null)&&(st.TemplateFile != null))
            {
                File.Copy(unit.RecentConfigurationFile.FileName, st.TemplateFile.FileName, true);
                CloseViewers();
            }
        }
        /// <summary>
        /// Raises CreateTemplateEnabledChanged only when the value really changes, so the accept
        /// command's state follows the name.
        /// </summary>
        [FxProperty(NoUI=true, NoDB=true)]
        public bool CreateTemplateEnabled 
        {
            get { return createTemplateEnabled; }
            set 
            { 
                if (createTemplateEnabled != value) 
                {
                    createTemplateEnabled = value;
                    if (CreateTemplateEnabledChanged != null) CreateTemplateEnabledChanged(this, EventArgs.Empty); 
                }
            }
        }
        public event EventHandler CreateTemplateEnabledChanged;
        [FxCommand(Caption="!strMethodFxLoginFormCancelCaption")]
        public void Cancel()
        {
            CloseViewers();
        }
    }
}
