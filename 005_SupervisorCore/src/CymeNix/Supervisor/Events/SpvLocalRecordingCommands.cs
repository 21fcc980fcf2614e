/*
 * Holds the toolbar command that exports a local recording. ExportFile asks for a target path,
 * copies the recording's video file there, and saves an export record tied to the recording.
 * ParentReference has to be set to the recording before the command runs, because both the source
 * file and the record's link come from it.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;


namespace CymeNix.Supervisor.Events
{
    [FxClass(CommandImageSpacingWidth = 30, CommandImageSpacingHeight = 30, CommandImageWidth = 28, CommandImageHeight = 28, CommandImage = "SpvLocalPhotoButtonsCommands.png", UIClass = true, Viewers = FxClassViewers.Default | FxClassViewers.Grid | FxClassViewers.UIForm)]
    public class SpvLocalRecordingCommands : FxObject
    {
        private FxToolBar videoToolBar;
        private SpvLocalRecordingEvent parentReference;

        public SpvLocalRecordingCommands()
        {
            // The toolbar is built on this object, which is where its commands such as ExportFile
            // come from.
            videoToolBar = new FxToolBar(this);
        }

        [FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Box, Vertical = false)]
        public FxToolBar VideoToolBar
        {
            set { videoToolBar = value; }
            get { return videoToolBar; }
        }

		/// <summary>
		/// The command is limited by these access levels and the recorded-export permission.
		/// </summary>
		[FxAccessPermissions(FxAccessLevel.Normal |
			FxAccessLevel.Restricted | FxAccessLevel.VeryRestricted | FxAccessLevel.CriticallyRestricted,
			new Type[] { typeof(SpvRecordedExportPermission) })]
        [FxCommand(Sites = FxCommandSites.ObjectPanel, ImageRow = 2)]
        public void ExportFile()
        {
            using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
            {
                sfd.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleSpvExportVideoFile");
                // Files picked without an extension get .mpg, and the localized filter's first
                // entry is preselected.
                sfd.DefaultExt = "mpg";
                sfd.Filter = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralCommonDialogMpegFileFilter");
                sfd.FilterIndex = 1;
                sfd.RestoreDirectory = true;

                System.Windows.Forms.DialogResult selResult = sfd.ShowDialog();

                if (selResult == System.Windows.Forms.DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(sfd.FileName))
                    {
                        // Copies the recording's file, overwriting any file already at the chosen
                        // path; if the copy throws, no export record is saved.
                        System.IO.File.Copy(this.ParentReference.VideoFile.FileName, sfd.FileName, true);

                        SpvExportVideoEvent exportVideoEvent = new SpvExportVideoEvent();
                        exportVideoEvent.ExportedFile = sfd.FileName;
                        // Links the export record to the recording's database id, so
                        // ParentReference must also be an FxDBObject.
                        exportVideoEvent.LocalRecordingEvent = ((FxDBObject) this.ParentReference).Id;
                        exportVideoEvent.Save();
                    }
                }
            }
        }

        [FxProperty(NoUI=true)]
        public SpvLocalRecordingEvent ParentReference
        {
            set { parentReference = value; }
            get { return parentReference; }
        }

    }
}
