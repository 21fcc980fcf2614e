/*
 * Provides the dialogs for a unit's templates. SpvTemplatesSelection opens either the template
 * creator or the template manager as a modal form. SpvManageTemplates embeds a SpvTemplateManage
 * and re-raises its SelectedTemplateChanged as SelectTemplateEnabledChanged. Its viewer style
 * decides which commands are shown: Form style shows Select and Cancel, and other styles show only
 * Close. Each of its closing commands removes that handler before closing the viewers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Xml;

namespace CymeNix.Supervisor.UI
{
    [FxClass(UIClass = true, Translate = false)]
    class SpvTemplatesSelection: FxObject
    {
        private SpvSingleUnit unit;
        public SpvTemplatesSelection(SpvSingleUnit unit)
        {
            this.unit = unit;
        }
        [FxCommand]
        public void CreateTemplate()
        {
            SpvTemplateCreator stc = new SpvTemplateCreator(unit);
            using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Form, new List<object>() { stc }, null, false))
            {
                form.ShowDialog();
            }
        }
        [FxCommand]
        public void ManageTemplates()
        {
            // ExplorerList style makes CloseWindowVisible true, so this manager offers only Close
            // and not Select or Cancel.
            SpvManageTemplates vm = new SpvManageTemplates(unit, FxViewerStyle.ExplorerList);
            using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Form, new List<object>() { vm }, null, false))
            {
                form.ShowDialog();
            }
        }
        [FxCommand(Caption="!strMethodFxFormToolBarControlsCloseCaption")]
        public void CloseWindow()
        {
            CloseViewers();
        }
    }

    [FxClass(UIClass = true, Translate = false, CommandDock=DockStyle.Bottom)]
    class SpvManageTemplates : FxObject
    {
        private SpvSingleUnit unit;
        private SpvTemplateManage templateManage;

        public SpvManageTemplates(SpvSingleUnit unit, FxViewerStyle style)
        {
            this.unit = unit;
            // The property setter only stores the field, which is then configured with the style
            // and unit. The subscription lets SelectTemplateEnabled be re-read whenever the
            // selection changes.
            TemplateManage = new SpvTemplateManage();
            templateManage.ViewerStyle = style;
            templateManage.Unit = unit;
            templateManage.SelectedTemplateChanged += new EventHandler(templateManage_SelectedTemplateChanged);
        }
        [FxProperty(Sites = FxPropertySites.data | FxPropertySites.view | FxPropertySites.form | FxPropertySites.viewlist, Wrapper = FxPropertyWrapperStyle.Embedded)]
        public SpvTemplateManage TemplateManage
        {
            get { return templateManage; }
            set { templateManage = value; }
        }
        [FxCommand(Caption="!strMethodFxFormToolBarControlsCloseCaption", LayoutAtEnd=true)]
        public void CloseWindow()
        {
            // Removing the handler with a new delegate instance works, because delegates are equal
            // when their target and method match.
            templateManage.SelectedTemplateChanged -= new EventHandler(templateManage_SelectedTemplateChanged);
            CloseViewers();
        }
        [FxProperty(NoUI=true, NoDB=true)]
        public bool CloseWindowVisible
        {
            // Returns true for every style except Form.
            get { return !(templateManage.ViewerStyle == FxViewerStyle.Form); }
        }
        [FxCommand(LayoutAtEnd=true)]
        public void SelectTemplate()
        {
            // Keeps SelectedTemplate, so a caller can read it after ShowDialog returns.
            templateManage.SelectedTemplateChanged -= new EventHandler(templateManage_SelectedTemplateChanged);
            CloseViewers();
        }
        [FxProperty(NoUI = true, NoDB = true)]
        public bool SelectTemplateVisible
        {
            get { return !CloseWindowVisible; }
        }
        [FxProperty(NoUI=true, NoDB=true)]
        public bool SelectTemplateEnabled
        {
            get
            {
                // Enabled only while a template is selected.
                return !(templateManage.SelectedTemplate==null);
            }
        }
        public event EventHandler SelectTemplateEnabledChanged;
        [FxCommand(Caption="!strMethodFxLoginFormCancelCaption", LayoutAtEnd=true)]
        public void CancelSelectTemplate()
        {
            // Clearing the selection first means a caller that reads SelectedTemplate after the
            // form closes gets null and does nothing.
            templateManage.SelectedTemplate = null;
            templateManage.SelectedTemplateChanged -= new EventHandler(templateManage_SelectedTemplateChanged);
            CloseViewers();
        }
        [FxProperty(NoUI = true, NoDB = true)]
        public bool CancelSelectTemplateVisible
        {
            get { return !CloseWindowVisible; }
        }
        void templateManage_SelectedTemplateChanged(object sender, EventArgs e)
        {
            // Tells listeners to re-evaluate SelectTemplateEnabled after the embedded manager's
            // selection changes.
            if (SelectTemplateEnabledChanged != null) SelectTemplateEnabledChanged(this, EventArgs.Empty);
        }
    }
}
