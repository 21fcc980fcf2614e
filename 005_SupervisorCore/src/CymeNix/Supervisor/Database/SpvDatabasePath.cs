/*
 * Administers the supervisor database from a form: it holds the connection string and a state
 * message that follows the framework client's database status. It also exposes commands to change,
 * compact, repair, copy, populate and clean the database, and to import units from another
 * database. The constructor subscribes to the client's DatabaseStatusChanged event and Dispose
 * removes that subscription, so an instance stays attached to the client until it is disposed.
 * Several commands confirm or prompt through a dialog, call into FxFramework.Client, and report a
 * failure in a message box built from the exception's InnerException. ImportUnitsFromDB reads a
 * second OLE DB database directly, and the nested dialog class closes with Yes, No, Ignore or
 * Cancel to steer its per-unit loop.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using System.Data.OleDb;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using Microsoft.Win32;
using System.IO;
using CymeNix.Framework.Reflection;
using System.Diagnostics;

namespace CymeNix.Supervisor.Database
{
	#region Path

	/// <summary>
	/// Internal class.
	/// This class manages the path and related informations of a database.
	/// </summary>
	[FxAccessPermissions(FxAccessLevel.AnonymousLogon | FxAccessLevel.RegisteredUser | FxAccessLevel.AdminGroup | FxAccessLevel.AdminUsers | FxAccessLevel.Administrator), FxClass(Viewers=FxClassViewers.Form)]
	public class SpvDatabasePath : FxObject, IDisposable
    {
		#region Variables

		/// <summary>
		/// Set only while DeleteEventlogDatabase runs, and reset to null once its form is disposed,
		/// so DeletingForm returns null outside that command.
		/// </summary>
		SpvCleanEventlog deletingForm;
		string connectionString;
		string databaseStateMessage;
		bool databaseStateMessageVisible;
		/// <summary>
		/// Backing flag for PopulateDatabaseVisible; only EnablePopulateDatabase sets it, and
		/// nothing here clears it.
		/// </summary>
		bool createUnitsVisible;

		#endregion


        #region Properties

        /// <summary>
		/// Gets a reference to the deleting form used for deleting the eventlog database.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public SpvCleanEventlog DeletingForm
		{
			get
			{
				return deletingForm;
			}
		}


		/// <summary>
		/// Gets or sets the supervisor database connection string
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return connectionString;
			}
			set
			{
				// Assigning the value already held does nothing: SetDirty is not called and no
				// event is raised.
				if (connectionString != value)
				{
					connectionString = value;
					SetDirty();
                    if (ConnectionStringChanged != null)
                    {
                        ConnectionStringChanged(this, EventArgs.Empty);
                    }
				}
			}
		}


        /// <summary>
        /// Raised after the ConnectionString has changed.
        /// </summary>
        public event EventHandler ConnectionStringChanged;



        /// <summary>
		/// Gets or sets the information message.
		/// </summary>
		[FxProperty(NoDB = true, Transparent=true, Wrapper=FxPropertyWrapperStyle.ExpandableText, Alignment=ContentAlignment.MiddleCenter)]
		public string DatabaseStateMessage
		{
			get
			{
				return databaseStateMessage;
			}
			set
			{
				// Unlike ConnectionString, this setter does not call SetDirty, which fits the NoDB
				// flag on the property.
				if (databaseStateMessage != value)
				{
					databaseStateMessage = value;
                    if (DatabaseStateMessageChanged != null)
                    {
                        DatabaseStateMessageChanged(this, EventArgs.Empty);
                    }
				}
			}
		}

        /// <summary>
        /// Raised after the DatabaseStateMessage has changed.
        /// </summary>
        public event EventHandler DatabaseStateMessageChanged;



        /// <summary>
		/// Gets or sets a value indicating whether the information message is shown or not.
		/// </summary>
		[FxProperty(NoUI = true, NoDB=true)]
		public bool DatabaseStateMessageVisible
		{
			get
			{
				return databaseStateMessageVisible;
			}
			set
			{
				if (databaseStateMessageVisible != value)
				{
					databaseStateMessageVisible = value;
                    if (DatabaseStateMessageVisibleChanged != null)
                    {
                        DatabaseStateMessageVisibleChanged(this, EventArgs.Empty);
                    }
				}
			}
		}


        /// <summary>
        /// Raised after DatabaseStateMessageVisible has changed.
        /// </summary>
        public event EventHandler DatabaseStateMessageVisibleChanged;
        #endregion


        #region Construction and destruction

        /// <summary>
		/// Creates a new instance.
		/// </summary>
		public SpvDatabasePath()
		{
			//Subscribes the database status changed event.
            FxFramework.Client.DatabaseStatusChanged +=new EventHandler(Client_DatabaseStatusChanged);
		}



		/// <summary>
		/// After a databse did changed.
		/// </summary>
		void Client_DatabaseStatusChanged(object sender, EventArgs e)
		{
			// The message is always assigned before the visibility flag, so a handler of
			// DatabaseStateMessageVisibleChanged already sees the new text. States not listed here
			// leave both properties unchanged.
			switch (FxFramework.Client.DatabaseState)
			{
				#region No database connected

				case FxDatabaseState.NoDatabase:
					// Only the visibility is reset; the last message text is kept and reappears if
					// the flag is set again without a new message.
					DatabaseStateMessageVisible = false;
					break;

				#endregion


				#region Compacting in progress

				case FxDatabaseState.Compacting:
				{
					// The text comes from the enum value's label, localized, so it matches how the
					// Compacting state is named elsewhere in the UI.
					DatabaseStateMessage = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(FxDatabaseState.Compacting));
					DatabaseStateMessageVisible = true;
					break;
				}

				#endregion


				#region  Repairing in progress

				case FxDatabaseState.Repairing:
				{
					DatabaseStateMessage = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(FxDatabaseState.Repairing));
					DatabaseStateMessageVisible = true;
					break;
				}

				#endregion
			}
		}

		#endregion


		#region FxCommands

		/// <summary>
		/// This method changes the supervisor database
		/// </summary>
		[FxCommand]
		public void ChangeDatabase()
		{
			try
			{
				string connectionString;

				// An existing non-empty string is opened for editing in the prompt; with a null or
				// empty one the user builds a new string from scratch.
				if(this.connectionString != null && this.connectionString.Length > 0)
				{
					connectionString = FxAdoWrapper.PromptEdit(this.connectionString);
				}
				else
				{
					connectionString = FxAdoWrapper.PromptNew();
				}

				// If the prompt returns the string already held, nothing is opened and nothing
				// changes.
				if(this.connectionString != connectionString)
				{
					try
					{
						// The new string is accepted only if a connection can actually be opened
						// with it. The property is set inside the using block after Open succeeds,
						// so a failing string never reaches ConnectionString or its change event.
						using (OleDbConnection dbConnection=new OleDbConnection(connectionString))
						{
							dbConnection.Open();

							ConnectionString = connectionString;
						}
					}
					catch(OleDbException ex)
					{
						// The OleDbException is wrapped so that the outer handler can show it as
						// the InnerException.
						throw new FxException("!strExceptionFailOpeningDatabase", ex);
					}
				}
			}
			catch(Exception ex)
			{
				// Shows the inner exception. For the wrapped open failure above this is the
				// OleDbException; an exception raised by the prompt itself is passed on only
				// through its own InnerException, which may be null.
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorChangeDatabase", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}


		/// <summary>
		/// This method compacts the supervisor database.
		/// </summary>
		[FxCommand]
		public void CompactDatabase()
		{
			// The same Yes/No warning text is used by CompactDatabase and RepairDatabase; anything
			// other than Yes leaves the database untouched.
			DialogResult messageBoxResult = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDatabaseOperation","!strMessageBoxTitleDatabaseOperation", MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
            if (messageBoxResult == DialogResult.Yes)
            {
                try
                {
                    FxFramework.Client.CompactDatabase();
                }
                catch (Exception ex)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorCompactDatabase", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
		}


		/// <summary>
		/// This method repairs the supervisor database.
		/// </summary>
		[FxCommand]
		public void RepairDatabase()
		{
			// Same confirmation as CompactDatabase, then the repair runs inside the client.
			DialogResult messageBoxResult = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDatabaseOperation","!strMessageBoxTitleDatabaseOperation", MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
            if (messageBoxResult == DialogResult.Yes)
            {
                try
                {
                    FxFramework.Client.RepairDatabase();
                }
                catch (Exception ex)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorRepairDatabase", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
		}




		/// <summary>
		/// This method allows to clean the eventlog of the supervisor database.
		/// </summary>
		[FxCommand]
		public void DeleteEventlogDatabase()
		{
			// Stored in the field so that DeletingForm exposes the form while its dialog is open.
			deletingForm = new SpvCleanEventlog();
			
			#region Database information

			FxDatabaseInformation dbInformation = FxFramework.Client.DatabaseInformation;
            // Converts bytes to megabytes; for example 1,610,612,736 bytes gives 1536.0 MB.
            double dbSize = dbInformation.DataFileSize / 1048576.0;

            // Above 1024 MB (1 GB) the user is offered a compaction before cleaning; 1536 MB
            // triggers the prompt, exactly 1024 MB does not. Declining or a failed compaction
            // still continues to the cleaning form.
            if (dbSize > 1 * 1024)
            {
                DialogResult messageBoxResult = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionWarningSizeDatabase", null, "!strMessageBoxTitleDBSizeCritical", MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                if (messageBoxResult == DialogResult.Yes)
                {
                    try
                    {
                        FxFramework.Client.CompactDatabase();
                    }
                    catch (Exception ex)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorCompactDatabase", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                }
            }

			//Update information of the database
			deletingForm.UpdateSizeInformation(dbInformation.DataFileSize, dbInformation.BackupFileSize, dbInformation.ExternalFilesSize, dbInformation.FreeDisk);
			
			#endregion


			//Shows the form
			ArrayList objectList = new ArrayList();
			objectList.Add(deletingForm);

            // The switch is read from the application's diagnostics configuration; when it is
            // enabled, the eventlog and backup file are deleted directly without showing any
            // dialog.
            BooleanSwitch bc = new BooleanSwitch("RunTestScript", null);
            if (bc.Enabled)
            {
                deletingForm.DeleteEventlog();
                deletingForm.DeleteBackupFile();

            }
            else
            {
                // The viewer form is shown modally and disposed by the using block; the user
                // drives the deletion from it.
                using (var f = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Form, objectList, null, false))
                {
                    f.ShowDialog();
                }
            }
			
			// The form is disposed and the field cleared here, so a later Dispose of this object
			// will not dispose it a second time.
			deletingForm.Dispose();
			deletingForm = null;

		}



		/// <summary>
		/// This method allows to relocate the database.
		/// </summary>
		[FxCommand]
		public void CopyDatabase()
		{
			// Only an OK result from the folder dialog starts the copy; the selected folder path
			// is passed unchanged to the client.
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			DialogResult folderPathResult = folderBrowserDialog.ShowDialog();

			if (folderPathResult == DialogResult.OK)
			{
				try
				{

					// Failures are reported through the exception's InnerException, as in the
					// other database commands.
					FxFramework.Client.CopyDatabase(folderBrowserDialog.SelectedPath);
				}
				catch(Exception ex)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorCopyDatabase",ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}


		/// <summary>
		/// Populates the connections domains and the locations with test data.
		/// </summary>
		[FxCommand]
		public void PopulateDatabase()
		{
			// The test data is produced by the framework session; this object only forwards the
			// command.
			FxFramework.Framework.FrameworkSession.PopulateDatabase();
		} 

		/// <summary>
		/// Calls to this method are omitted unless the calling code is built with DEBUG defined, so
		/// PopulateDatabaseVisible stays false in other builds.
		/// </summary>
		[Conditional("DEBUG")]
		public void EnablePopulateDatabase()
		{
			createUnitsVisible = true;
        }

        /// <summary>
        /// Reflects createUnitsVisible, so the populate command is offered only after
        /// EnablePopulateDatabase has run.
        /// </summary>
        public bool PopulateDatabaseVisible
        {
            get
            {
                return createUnitsVisible;
            }
        }

        /// <summary>
        /// Opens a database chosen by the user and asks, for each of its units, whether to add it
        /// (ignoring the unit ID) to the current database.
        /// </summary>
        [FxCommand]
        public void ImportUnitsFromDB()
        {

            // The prompt starts from the client's current connection string, so the user edits
            // that string to point at the source database.
            string connectionString = FxAdoWrapper.PromptEdit(FxFramework.Client.DatabaseConnectionString);

            // Nothing happens if the prompt returns an empty string or the string equal to this
            // object's own ConnectionString.
            if (!string.IsNullOrEmpty(connectionString) && this.connectionString != connectionString)
            {
                
                try
                {
                    // First pass: collects Id to Name for the units to offer. Ids are used as
                    // dictionary keys, and Add throws if an Id repeats.
                    Dictionary<int, string> extUnitsDictionary = new Dictionary<int, string>();
                    using (OleDbConnection dbConnectionRoot = new OleDbConnection(connectionString))
                    {
                        dbConnectionRoot.Open();

                        using (OleDbCommand sqlSelect = new OleDbCommand("SELECT * FROM VirtualUnits", dbConnectionRoot))
                        {
                            using (OleDbDataReader sqlReader = sqlSelect.ExecuteReader())
                            {
                                while (sqlReader.Read())
                                {
                                    // Only rows whose stored Type resolves to SpvSingleUnit or a
                                    // subclass are kept; IsAssignableFrom returns false for a null
                                    // type, so an unresolved type is skipped.
                                    Type type = FxFramework.Framework.Reflector.GetType((string)sqlReader["Type"]);
                                    if (typeof(SpvSingleUnit).IsAssignableFrom(type))
                                    {
                                        extUnitsDictionary.Add((int)sqlReader["Id"], (string)sqlReader["Name"]);
                                    }
                                }
                            }
                            
                            // index counts units from 1 for the dialog title, e.g. "3 of 7".
                            // dialogResult keeps the last answer, and ignoreCurrentAnswer becomes
                            // true once the user chooses to add all units.
                            int index = 1;
                            var dialogResult = DialogResult.OK;
                            bool ignoreCurrentAnswer = false;
                            foreach (var keyPairValue in extUnitsDictionary)
                            {
                                // After an "all units" answer, no more dialogs are shown and every
                                // remaining unit is imported.
                                if (!ignoreCurrentAnswer)
                                {
                                    string title = FxFramework.Framework.Translator.GetLocalizedString("!strQuestionAddUnitTitle", index, extUnitsDictionary.Count);
                                    string label = FxFramework.Framework.Translator.GetLocalizedString("!strQuestionAddUnitMessage", keyPairValue.Value);

                                    SpvAddExternalUnit spvAddUnit = null;
                                    spvAddUnit = new SpvAddExternalUnit();
                                    spvAddUnit.Title = title;
                                    spvAddUnit.Label = label;
                                    spvAddUnit.Icon = System.Windows.Forms.MessageBoxIcon.Question;
                                    // The nested SpvAddExternalUnit dialog is shown in a window
                                    // viewer, and its command buttons set the DialogResult that is
                                    // read below.
                                    IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Window, new[] { spvAddUnit }, null, false);
                                    if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0) 
                                    {

                                        dialogResult = form.ShowDialog(); 
                                    }
                                    else 
                                    { 
                                        dialogResult = form.ShowDialog();
                                    }
                                    // Ignore means "add this and all remaining units";
                                    // dialogResult is left as Ignore and the flag makes the check
                                    // below pass from now on.
                                    if (dialogResult == DialogResult.Ignore) 
                                    {
                                        ignoreCurrentAnswer = true;
                                    }
                                    // Cancel ends the loop at once; units already saved stay in
                                    // the current database.
                                    if (dialogResult == DialogResult.Cancel)
                                    {
                                        break;
                                    }
                                }
                                // No, or any result other than Yes or Ignore, skips this unit but
                                // still advances index.
                                if (dialogResult == DialogResult.Yes || ignoreCurrentAnswer)
                                {
                                    //proceed to add the current unit
                                    try
                                    {
                                        // Each imported unit is created as this fixed concrete
                                        // type and handled through its SpvSingleUnit base. The
                                        // source Id is used only to look up rows, so the copy is
                                        // saved as a new unit.
                                        Type type = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSUnit, Supervisor.VS.Core");
                                        SpvSingleUnit newUnitCopy = (SpvSingleUnit)Activator.CreateInstance(type);

                                        using (OleDbCommand unitSelect = new OleDbCommand("SELECT * FROM VirtualUnits Where Id = ?", dbConnectionRoot))
                                        {
                                            OleDbParameter name = new OleDbParameter("@CondId", OleDbType.Integer);
                                            name.Value = keyPairValue.Key;
                                            unitSelect.Parameters.Add(name);
                                            using (OleDbDataReader sqlReader = unitSelect.ExecuteReader())
                                            {
                                                if (sqlReader.Read())
                                                {
                                                    // Name is copied first and outside the inner try, so
                                                    // a unit keeps its name even if the optional columns
                                                    // below fail.
                                                    newUnitCopy.Name = sqlReader["Name"] as string;
                                                    // Any failure while reading or assigning these
                                                    // columns is swallowed. The columns after the
                                                    // failing one are then left unset, and the import
                                                    // goes on.
                                                    try
                                                    {
                                                        newUnitCopy.Description = sqlReader["Description"] as string;
                                                        newUnitCopy.Comment = sqlReader["Comment"] as string;
                                                        newUnitCopy.Client = sqlReader["Client"] as string;
                                                        newUnitCopy.Instructions = sqlReader["Instructions"] as string;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                        using (OleDbCommand vsUnitSelect = new OleDbCommand("SELECT * FROM VSUnits Where Id = ?", dbConnectionRoot))
                                        {
                                            OleDbParameter name = new OleDbParameter("@CondId", OleDbType.Integer);
                                            name.Value = keyPairValue.Key;
                                            vsUnitSelect.Parameters.Add(name);
                                            using (OleDbDataReader sqlReader = vsUnitSelect.ExecuteReader())
                                            {
                                                if (sqlReader.Read())
                                                {
                                                    // The stored password bytes are decrypted with the
                                                    // framework's Encrypter. These properties are set by
                                                    // name through reflection, so the runtime type must
                                                    // expose them; both password fields receive the same
                                                    // value.
                                                    string password = FxFramework.Framework.Encrypter.Decrypt((byte[])sqlReader["RemotePassword"]) as string;
                                                    newUnitCopy.GetType().GetProperty("RemotePassword").SetValue(newUnitCopy, password, null);
                                                    newUnitCopy.GetType().GetProperty("ConfirmRemotePassword").SetValue(newUnitCopy, password, null);
                                                    newUnitCopy.GetType().GetProperty("PasswordType").SetValue(newUnitCopy, sqlReader["PasswordType"], null);
                                                }
                                            }
                                        }
                                        // Every address row of the source unit is added as a child
                                        // of the copy. The first one read becomes PrimaryAddress,
                                        // and later rows leave it unchanged.
                                        using (OleDbCommand addressSelect = new OleDbCommand("SELECT * FROM ConnectionAddresses Where Unit = ?", dbConnectionRoot))
                                        {
                                            OleDbParameter name = new OleDbParameter("@CondUnit", OleDbType.Integer);
                                            name.Value = keyPairValue.Key;
                                            addressSelect.Parameters.Add(name);
                                            using (OleDbDataReader sqlReader = addressSelect.ExecuteReader())
                                            {
                                                while (sqlReader.Read())
                                                {
                                                    SpvConnectionAddress connectionAddress = new SpvConnectionAddress();
                                                    connectionAddress.Name = sqlReader["Name"] as string;
                                                    connectionAddress.UnitAddress = sqlReader["UnitAddress"] as string;
                                                    connectionAddress.Unit = newUnitCopy;
                                                    newUnitCopy.InsertChildObject(connectionAddress);
                                                    if (newUnitCopy.PrimaryAddress == null) 
                                                    { 
                                                        newUnitCopy.PrimaryAddress = connectionAddress; 
                                                    } 
                                                }
                                            }
                                        }
                                        // A null result means the unit is valid and it is saved.
                                        // Otherwise the validation message is shown, the unit is
                                        // not saved, and the loop moves on to the next one.
                                        FxException validationResult = newUnitCopy.Validate(false);
                                        if (validationResult == null)
                                        {
                                            newUnitCopy.Save();
                                        }
                                        else
                                        {
                                            FxFramework.Client.ApplicationMessages.ShowMessageBox(validationResult.Message, null, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);

                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        // Any other failure while building or saving one unit is
                                        // shown, and the loop continues with the next unit.
                                        FxFramework.Client.ApplicationMessages.ShowMessageBox(e.Message, null, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    // An OleDbException from opening the source or running a query ends the whole
                    // import. It is rethrown wrapped rather than shown here, so the caller must
                    // handle it.
                    throw new FxException("!strExceptionFailOpeningDatabase", ex);
                }
            }
        }

		#endregion



		#region Dispose

		/// <summary>
		/// Releases the resources used by instance of this class.
		/// </summary>
		public void Dispose()
		{
			// Always disposes with disposing set to true, which releases the form, detaches from
			// the client and suppresses finalization.
			Dispose(true);
		}

		/// <summary>
		/// Releases the resources used by instance of this class.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The form is non-null here only if Dispose runs while DeleteEventlogDatabase
				// still holds it.
				if (deletingForm != null)
				{
					deletingForm.Dispose();
				}

				//Unsubscribes the database information properties.
				if (FxFramework.Client != null)
				{
					// Removing a new delegate for the same method and target detaches the handler
					// added in the constructor. Without this, the client would keep this object
					// reachable and keep updating its state message.
					FxFramework.Client.DatabaseStatusChanged -= new EventHandler (Client_DatabaseStatusChanged);
				}


				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Releases the unmanaged resources when the instance is finalized.
		/// </summary>
		~SpvDatabasePath()
		{
			// The finalizer passes false, which skips every step of Dispose(bool).
			Dispose(false);
		}

		#endregion


        //Internal class for user messageboxes
        [FxClass(UIClass = true, Translate = false, FormWidth = 400, FormHeight = 170)]
        internal class SpvAddExternalUnit : FxDialogBox
        {
            /// <summary>
            /// This command accepts the add unit dialog
            /// </summary>
            [FxCommand(Caption = "!strMethodYesCaption")]
            public void YesAddUnit()
            {
                // Each command sets DialogResult on the form that hosts each of this object's
                // viewers, which closes the modal dialog shown in ImportUnitsFromDB with that
                // result.
                foreach (Control viewer in Viewers)
                {
                    viewer.FindForm().DialogResult = DialogResult.Yes;
                }
            }

            /// <summary>
            /// This command rejects the add unit dialog
            /// </summary>
            [FxCommand(Caption = "!strMethodNoCaption")]
            public void NoAddUnit()
            {
                // No closes the dialog, and the import loop skips only the current unit.
                foreach (Control viewer in Viewers)
                {
                    viewer.FindForm().DialogResult = DialogResult.No;
                }
            }

            /// <summary>
            /// This command accepts the current and all remaining units
            /// </summary>
            [FxCommand()]
            public void GetAllUnits()
            {
                // Ignore is the answer the import loop reads as "add this unit and all remaining
                // ones without asking".
                foreach (Control viewer in Viewers)
                {
                    viewer.FindForm().DialogResult = DialogResult.Ignore;
                    
                }
            }

            /// <summary>
            /// This command cancels the add unit dialog
            /// </summary>
            [FxCommand(Caption = "!strMethodFxLoginFormCancelCaption")]
            public void Cancel()
            {
                // Cancel makes the import loop stop before the current unit.
                foreach (Control viewer in Viewers)
                {
                    viewer.FindForm().DialogResult = DialogResult.Cancel;
                }
            }
        }
	}

	#endregion

}
