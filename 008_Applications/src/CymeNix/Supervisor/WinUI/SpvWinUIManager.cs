/*
 * Builds the supervisor's Windows Forms UI manager by filling the inherited tables that link each
 * supervisor content type to the control class that displays or edits it. The constructor may
 * first load a separate assembly from the program folder and hand it this manager. It then
 * registers a fixed list of pairs. Each pair is registered twice with the same control class, once
 * as viewer and once as editor, so one control serves both modes. The two registration methods
 * only forward to the base implementation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using CymeNix.Framework.UIRenderer;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;
using System.Reflection;

namespace CymeNix.Supervisor.WinUI
{
    public class SpvWinUIManager : FxWinUIManager
    {
        /// <summary>
        /// The optional assembly step runs before any registration below. Anything the created
        /// object does with this manager during its own construction therefore happens before this
        /// constructor adds its own pairs.
        /// </summary>
        public SpvWinUIManager()
        {
            string path2 = AppDomain.CurrentDomain.BaseDirectory;	// Carpeta de los ficheros del programa (bajo Mono, MainModule es el ejecutable mono)
            Assembly asmb = null;
            if(SpvTranslator.UseVS.Enabled)
            {
                // When the flag is on, the assembly file must be in the program folder. LoadFile
                // needs an absolute path, which Path.Combine gives here because the base directory
                // is absolute. If the file is missing, the load throws and no manager is built.
                asmb = Assembly.LoadFile( Path.Combine(path2,"Supervisor.VS.WinUI.dll") );
                Type mydType;
			    // GetType given only a name returns null when the assembly has no type with that
			    // full name. CreateInstance then throws, so the namespace-qualified name must
			    // match exactly.
			    mydType = asmb.GetType("CymeNix.Supervisor.VS.WinUI.VSWinUIManager");
                // The created object is not kept here. Its only link is this manager, passed as
                // the single constructor argument. The loaded type therefore needs a public
                // constructor taking one parameter that accepts this class.
                Activator.CreateInstance(mydType, new Object[] {this});
            }
            
            // In each call the first argument is the content type (the key) and the second is the
            // control class (the value). Keys include an interface, ISpvVideoStream, as well as
            // concrete classes.
            AddContentViewers(typeof(SpvVideoFrame), typeof(SpvVideoFrameContentViewer));
            AddContentEditors(typeof(SpvVideoFrame), typeof(SpvVideoFrameContentViewer));
            AddContentViewers(typeof(SpvRecordProgressBar), typeof(SpvRecordedProgressBarContentViewer));
            AddContentEditors(typeof(SpvRecordProgressBar), typeof(SpvRecordedProgressBarContentViewer));
            AddContentViewers(typeof(SpvVideoFrameHolder), typeof(SpvVideoFrameHolderContentViewer));
            AddContentEditors(typeof(SpvVideoFrameHolder), typeof(SpvVideoFrameHolderContentViewer));
            AddContentViewers(typeof(ISpvVideoStream), typeof(SpvVideoStreamContentViewer));
            AddContentEditors(typeof(ISpvVideoStream), typeof(SpvVideoStreamContentViewer));
            AddContentViewers(typeof(SpvRecordedVideoDateSelector), typeof(SpvRecordedVideoDateSelectorContentViewer));
            AddContentEditors(typeof(SpvRecordedVideoDateSelector), typeof(SpvRecordedVideoDateSelectorContentViewer));
            AddContentViewers(typeof(SpvRecordedVideoTimeSelector), typeof(SpvRecordedVideoTimeSelectorContentViewer));
            AddContentEditors(typeof(SpvRecordedVideoTimeSelector), typeof(SpvRecordedVideoTimeSelectorContentViewer));
            // The control class name need not follow the key's name. For example,
            // SpvViewPanelWrapper maps to SpvViewPanelContentViewer, and the class given here is
            // what gets registered.
            AddContentViewers(typeof(SpvViewPanelWrapper), typeof(SpvViewPanelContentViewer));
            AddContentEditors(typeof(SpvViewPanelWrapper), typeof(SpvViewPanelContentViewer));
            AddContentViewers(typeof(SpvViewWrapper), typeof(SpvViewContentViewer));
            AddContentEditors(typeof(SpvViewWrapper), typeof(SpvViewContentViewer));
            AddContentViewers(typeof(SpvQuadsLayoutPanel), typeof(SpvQuadsLayoutPanelContentViewer));
            AddContentEditors(typeof(SpvQuadsLayoutPanel), typeof(SpvQuadsLayoutPanelContentViewer));
            AddContentViewers(typeof(SpvQuadLayoutWrapper), typeof(SpvQuadLayoutContentViewer));
            AddContentEditors(typeof(SpvQuadLayoutWrapper), typeof(SpvQuadLayoutContentViewer));
            AddContentViewers(typeof(SpvMultipleType), typeof(SpvMultipleTypeContentViewer));
            AddContentEditors(typeof(SpvMultipleType), typeof(SpvMultipleTypeContentViewer));
            AddContentViewers(typeof(SpvVMDConfiguration), typeof(SpvVMDConfigurationContentViewer));
            AddContentEditors(typeof(SpvVMDConfiguration), typeof(SpvVMDConfigurationContentViewer));
            AddContentViewers(typeof(SpvVAVImagesHolder), typeof(SpvVAVImagesHolderContentViewer));
            AddContentEditors(typeof(SpvVAVImagesHolder), typeof(SpvVAVImagesHolderContentViewer));
            AddContentViewers(typeof(SpvTextWithImage), typeof(SpvTextWithImageContentViewer));
            AddContentEditors(typeof(SpvTextWithImage), typeof(SpvTextWithImageContentViewer));
            AddContentViewers(typeof(SpvUnitConfigurationList), typeof(SpvUnitConfigurationListContentViewer));
            AddContentEditors(typeof(SpvUnitConfigurationList), typeof(SpvUnitConfigurationListContentViewer));
            AddContentViewers(typeof(SpvViewArrays), typeof(SpvViewArraysContentViewer));
            AddContentEditors(typeof(SpvViewArrays), typeof(SpvViewArraysContentViewer));
            AddContentViewers(typeof(SpvUpgrades), typeof(SpvUpgradesContentViewer));
            AddContentEditors(typeof(SpvUpgrades), typeof(SpvUpgradesContentViewer));
			
			AddContentViewers(typeof(SpvDownloadVideoSection), typeof(SpvDownloadVideoSectionContentViewer));
            AddContentEditors(typeof(SpvDownloadVideoSection), typeof(SpvDownloadVideoSectionContentViewer));
            AddContentViewers(typeof(SpvFilterAndSelection), typeof(SpvFilterAndSelectionContentViewer));
            AddContentEditors(typeof(SpvFilterAndSelection), typeof(SpvFilterAndSelectionContentViewer));
            AddContentViewers(typeof(SpvPatrolTasks), typeof(SpvPatrolTasksContentViewer));
            AddContentEditors(typeof(SpvPatrolTasks), typeof(SpvPatrolTasksContentViewer));
            AddContentViewers(typeof(SpvLogTraceSection), typeof(SpvLogTraceSectionContentViewer));
            AddContentEditors(typeof(SpvLogTraceSection), typeof(SpvLogTraceSectionContentViewer));
            AddContentViewers(typeof(SpvWebPage), typeof(SpvWebPageContentViewer));
            AddContentEditors(typeof(SpvWebPage), typeof(SpvWebPageContentViewer));
            AddContentViewers(typeof(SpvTemplateManage), typeof(SpvTemplateManageContentViewer));
            AddContentEditors(typeof(SpvTemplateManage), typeof(SpvTemplateManageContentViewer));
            
            // The key is SpvNewsViewer, a content type even though its name ends in Viewer. The
            // control registered for it is SpvNewsContentViewer.
            AddContentViewers(typeof(SpvNewsViewer), typeof(SpvNewsContentViewer));
            AddContentEditors(typeof(SpvNewsViewer), typeof(SpvNewsContentViewer));
        }

        /// <summary>
        /// This method hides the inherited one with new rather than overriding it. Only calls made
        /// through a SpvWinUIManager reference reach it, but because it forwards the same
        /// arguments, both paths end in the same base registration.
        /// </summary>
        public new void AddContentViewers(Type key, Type _value)
        {
            base.AddContentViewers(key, _value);
        }
        /// <summary>
        /// Same forwarding as the viewer method, for the editor table.
        /// </summary>
        public new void AddContentEditors(Type key, Type _value)
        {
            base.AddContentEditors(key, _value);
        }

    }

}
