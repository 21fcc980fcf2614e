/*
 * Pushes upgrade and configuration files to remote units as HTTP multipart POSTs and lets those
 * uploads be cancelled. It also refreshes the upgrade list for clients, downloads and stores the
 * encrypted news feed, and keeps the table of running monitor tours. Uploads are coordinated
 * through two dictionaries keyed by unit, unitsWaitingToUpgrade and unitsWaitingToUploadConf. An
 * entry is added before connecting, checked and flagged during the upload, and removed when the
 * upload ends or fails. Progress and outcome are reported through CallSendUploadProgressUnit with
 * a percentage, where 100 means finished and -1 means failed. The news download is asynchronous,
 * and its completion handler parses the local file into SpvNew records.
 */
#region -- Imports --

using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Net;
using System.Xml.Serialization;
using System.Configuration;
using System.ComponentModel;
using System.Text;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Xml;

using System.Diagnostics;

#endregion

namespace CymeNix.Supervisor
{
	public partial class SpvServer : FxServer
	{
		#region -- Upload --

		/// <summary>
		/// Starts an upgrade upload for one unit. It finds the first entry in UpdateVersionList
		/// whose model and source version match the unit, prepares the zip under the upgrades
		/// folder and registers it in unitsWaitingToUpgrade. It then connects and hands off to
		/// SendUploadFile. If no entry matches, only the begin and end traces are written.
		/// </summary>
		public void UploadUpgradeFile( FxReference unit, string ipAddr )
		{
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Begin upgrade file" );
			SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
			// A unit that already has an entry in unitsWaitingToUpgrade is refused, so at most one
			// upgrade per unit is in progress.
			if ( ( singleUnit != null ) && ( !unitsWaitingToUpgrade.ContainsKey( unit ) ) )
			{
				string remoteServerAddr = string.Empty;
				string remoteAddr = string.Empty;
				// With no explicit address, the unit's primary address is used and its HTTP port
				// is appended only when the address has no colon and the port is non-zero. For
				// example, "host" with port 8080 becomes "host:8080", while "host:81" stays as it
				// is.
				if ( string.IsNullOrEmpty( ipAddr ) )
				{
					remoteAddr = ( (SpvConnectionAddress)( singleUnit.PrimaryAddress.GetObject() ) ).UnitAddress;
					short httpPort = singleUnit.GetHttpPort();
					int portPosition = remoteAddr.IndexOf( ':' );
					if ( ( portPosition == -1 ) && ( httpPort != 0 ) )
						remoteServerAddr = remoteAddr + ":" + httpPort.ToString();
					else
						remoteServerAddr = remoteAddr;
				}
				else
				{
					remoteAddr = ipAddr;
					remoteServerAddr = ipAddr;
				}

				foreach ( SpvUpdateVersion updateVersion in UpdateVersionList.UpdateVersionList )
				{
					// The model comparison ignores case, and a unit with an empty model never
					// matches.
					if ( ( !string.IsNullOrEmpty( singleUnit.Model ) ) && ( singleUnit.Model.ToLower() == updateVersion.Model.ToLower() ) &&
							 FxObject.EqualsVersions( singleUnit.UnitVersion, updateVersion.VersionFrom ) )
					{
						if ( updateVersion.IsFileDownload )
						{
							string urlString = "http://" + remoteServerAddr + "/cgi-bin/conf/StoreUpgrade.py";
							// Builds a per-target name, e.g. VersionTo 2, model "X" and
							// VersionFrom 1 give "spvupgrade_2_X_1.zip", inside the upgrades
							// folder.
							string fileName = "spvupgrade_" + updateVersion.VersionTo.ToString() + "_" + updateVersion.Model + "_" + updateVersion.VersionFrom.ToString() + ".zip";
							string pathApp = Path.Combine( ( (FxFramework)FxFramework.Server ).ApplicationDataPath, "upgrades" );
							fileName = Path.Combine( pathApp, fileName );
							// The copy is made only once, so a file with that name already in the
							// folder is reused as it stands.
							if ( !File.Exists( fileName ) )
								File.Copy( Path.Combine( pathApp, updateVersion.FileName ), fileName );

							Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Upgrade file URL: " + urlString + "?" + fileName );
							// The entry is registered before connecting because UploadFile looks
							// the file and URI up by unit in this dictionary.
							unitsWaitingToUpgrade.Add( unit, new SpvUpgradeInfo( fileName, new Uri( urlString ) ) );
							SpvConnection connection = ConnectToRemoteUnit( unit, remoteAddr, true, false );
							if ( connection != null )
							{
								// When the connection exists but is not yet connected, the entry
								// is left registered and no progress is reported here.
								if ( connection.State == SpvConnectionStates.Connected )
								{
									try
									{
										Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Start to upgrade file" );
										SendUploadFile( connection, connection.GetSessionID(), unit, true );
									}
									catch ( Exception exception )
									{
										Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: ERROR uploading upgrade file: " + exception.Message );
										// On failure the entry is removed so a later call is not
										// refused as already uploading, and the unit is reported
										// finished at 100 with the error.
										unitsWaitingToUpgrade.Remove( unit );
										try
										{
											Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Must dispose connection" );
											connection.Dispose();
										}
										catch { }
										this.CallSendUploadProgressUnit( unit, 100, new FxException( "!strExceptionConnectingToUnit", exception ), true, true, connection.SendConfOptions, connection.SendTemplate );
									}
								}
								else
									Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Wait for connected state" );
							}
							else
							{
								Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: ERROR connecting to unit" );
								unitsWaitingToUpgrade.Remove( unit );
								this.CallSendUploadProgressUnit( unit, 100, new FxException( "!strExceptionConnectingToUnit" ), true, true, SpvSendConfOptions.None, null );
							}
						}
						else
						{
							// IsFileDownload being false means the package is not on disk, so the
							// unit is told at once with a not-downloaded error.
							Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: Upgrade file does not exists in disk" );
							this.CallSendUploadProgressUnit( unit, 100, new FxException( "!strExceptionFileNotDownloaded" ), true, true, SpvSendConfOptions.None, null );
						}
						// Only the first matching version entry is processed.
						break;
					}
				}
			}
			else
				Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: ERROR uploading upgrade file, is already uploading" );
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadUpgradeFile: End upgrade file" );
		}

		/// <summary>
		/// Cancels in two steps: the first call only sets CancelUpload so the running UploadFile
		/// loop stops at its next chunk, and a second call removes the entry outright.
		/// </summary>
		public void CancelUploadFile( FxReference unit, bool isUpgrade )
		{
			if ( isUpgrade )
			{
				Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "CancelUpgradeFile: try to cancel upgrade" );
				if ( unitsWaitingToUpgrade.ContainsKey( unit ) )
				{
					if ( unitsWaitingToUpgrade[unit].CancelUpload )
						unitsWaitingToUpgrade.Remove( unit );
					else
						unitsWaitingToUpgrade[unit].CancelUpload = true;
				}
				else
					Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "CancelUpgradeFile: unit is not marked to upload a file" );

				// For upgrades the unit's state is reset to HaveUpgrade and its version state
				// recomputed and saved, whether or not an entry was registered.
				SpvSingleUnit singleUnit = unit.GetEditClone() as SpvSingleUnit;
				singleUnit.UpgradeState = SpvUpgradeState.HaveUpgrade;
				singleUnit.StateUnitVersion = GetUnitVersionState( singleUnit.Model, singleUnit.UnitVersion, singleUnit.UpgradeState );
				singleUnit.Save();
			}
			else
			{
				Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "CancelUploadConfigurationFile: try to cancel upload" );
				if ( unitsWaitingToUploadConf.ContainsKey( unit ) )
				{
					if ( unitsWaitingToUploadConf[unit].CancelUpload )
						unitsWaitingToUploadConf.Remove( unit );
					else
						unitsWaitingToUploadConf[unit].CancelUpload = true;
				}
				else
					Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "CancelUploadConfigurationFile: unit is not marked to upload a file" );
			}
		}

		/// <summary>
		/// Opens a connection with Connect and a 30000 timeout. A connection that is already
		/// disposed or asked to dispose is discarded and null is returned.
		/// </summary>
		private SpvConnection ConnectToRemoteUnit( FxReference unit, string internalAddress, bool isUpgrade, bool useDefaultPwd)
		{
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "ConnectToRemoteUnit: Begin connection" );
			SpvConnection connection = Connect( unit, internalAddress, 30000, false, false, useDefaultPwd );
			if ( connection != null )
			{
				if ( ( connection.DisposeRequested ) || ( connection.IsDisposed ) )
				{
					try
					{
						Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "ConnectToRemoteUnit: Must dispose connection" );
						connection.Dispose();
					}
					catch ( Exception exception )
					{
						// Only when disposing throws is the pending entry for this unit dropped
						// here; on a null result UploadUpgradeFile removes it itself.
						if ( isUpgrade )
							unitsWaitingToUpgrade.Remove( unit );
						else
							unitsWaitingToUploadConf.Remove( unit );
						Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "ConnectToRemoteUnit: ERROR disposing connection: " + exception.Message );
					}
					connection = null;
				}
			}
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "ConnectToRemoteUnit: End connection: " + ( connection != null ) );
			return connection;
		}

		/// <summary>
		/// Sends the registered file as one multipart/form-data POST, optionally carrying the
		/// session cookie, and returns the response body. It returns null if nothing was read. The
		/// unit's entry is always removed afterwards.
		/// </summary>
		public string UploadFile( SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade )
		{
			string result = null;
			SpvUpgradeInfo fileInfo = isUpgrade ? ( unitsWaitingToUpgrade.ContainsKey( unit ) ? unitsWaitingToUpgrade[unit] : null ) :
				( unitsWaitingToUploadConf.ContainsKey( unit ) ? unitsWaitingToUploadConf[unit] : null );
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: Begin upload file" );

			// Runs only when the unit has an entry in the dictionary chosen by isUpgrade and that
			// entry is not already marked Uploading.
			if ( ( isUpgrade && unitsWaitingToUpgrade.ContainsKey( unit ) && !fileInfo.Uploading ) ||
					 ( !isUpgrade && unitsWaitingToUploadConf.ContainsKey( unit ) && !fileInfo.Uploading ) )
			{
				FxException exception = null;
				try
				{
					// Setting Uploading first keeps a second call for the same entry from starting
					// a parallel send.
					fileInfo.Uploading = true;
					
					// The boundary is the current tick count in hex behind ten dashes, so it
					// differs from call to call.
					string boundary = "----------" + DateTime.Now.Ticks.ToString( "x" );

					HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create( fileInfo.Uri );
					httpWebRequest.Method = "POST";

					httpWebRequest.Proxy = HttpWebRequest.DefaultWebProxy;
					httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
					httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
					httpWebRequest.KeepAlive = true;
					if ( !string.IsNullOrEmpty( sessionId ) )
						httpWebRequest.Headers.Add( "Cookie: session=" + sessionId );

					httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
					// HttpWebRequest.Timeout is in milliseconds, so upgrades get one hour and
					// configuration files ten minutes.
					if ( isUpgrade )
						httpWebRequest.Timeout = 3600000;
					else
						httpWebRequest.Timeout = 600000;

					// The part header names the form field upgradefile or fileconf and the content
					// type zip or XML, followed by a blank line before the file bytes.
					StringBuilder sb = new StringBuilder();
					sb.Append( "--" );
					sb.Append( boundary );
					sb.Append( "\r\n" );
					sb.Append( "Content-Disposition: form-data; name=\"" );

					if ( isUpgrade )
						sb.Append( "upgradefile" );
					else
						sb.Append( "fileconf" );

					sb.Append( "\"; filename=\"" );
					sb.Append( Path.GetFileName( fileInfo.FileName ) );
					sb.Append( "\"" );
					sb.Append( "\r\n" );

					if ( isUpgrade )
						sb.Append( "Content-Type: application/x-zip-compressed" );
					else
						sb.Append( "Content-Type: text/xml" );

					sb.Append( "\r\n" );
					sb.Append( "\r\n" );

					string postHeader = sb.ToString();
					byte[] postHeaderBytes = Encoding.UTF8.GetBytes( postHeader );

					// Build the trailing boundaryBytes string as a byte array
					// ensuring the boundary appears on a line by itself
					byte[] boundaryBytes = Encoding.ASCII.GetBytes( "\r\n--" + boundary + "--" );

					using ( FileStream fileStream = new FileStream( fileInfo.FileName, FileMode.Open, FileAccess.Read ) )
					{
						// The total length must be set before GetRequestStream. For example, a
						// 200-byte header, a 10000-byte file and a 50-byte trailer give a
						// ContentLength of 10250.
						long length = postHeaderBytes.Length + fileStream.Length + boundaryBytes.Length;
						httpWebRequest.ContentLength = length;

						Stream requestStream = httpWebRequest.GetRequestStream();
						requestStream.Write( postHeaderBytes, 0, postHeaderBytes.Length );

						// Write out the file contents
						byte[] buffer = new Byte[checked( (uint)Math.Min( 4096, (int)fileStream.Length ) )];
						int bytesRead = 0;
						bool cancel = false;
						long readLength = postHeaderBytes.Length;
						DateTime time = DateTime.Now;
						// Reports 1 percent right away so clients see the upload has started.
						this.UploadProgressChanged(unit, 1, isUpgrade, connection.SendConfOptions, connection.SendTemplate );
						while ( ( bytesRead = fileStream.Read( buffer, 0, buffer.Length ) ) != 0 )
						{
							// Before each chunk it stops if the entry was removed or flagged by
							// CancelUploadFile.
							if ( ( isUpgrade && !unitsWaitingToUpgrade.ContainsKey( unit ) ) || ( !isUpgrade && !unitsWaitingToUploadConf.ContainsKey( unit ) ) || 
								fileInfo.CancelUpload )
							{
								Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: Cancel upload" );
								cancel = true;
								break;
							}
							readLength += bytesRead;
							requestStream.Write( buffer, 0, bytesRead );
							TimeSpan span = DateTime.Now - time;
							// Progress goes out at most once per 5 seconds and is scaled to 99.
							// With the numbers above, after 5000 file bytes readLength is 5200 and
							// 5200*99/10250 gives 50.
							if ( span.TotalSeconds > 5 )
							{
								UploadProgressChanged(unit, (int)(readLength * 99 / length), isUpgrade, connection.SendConfOptions, connection.SendTemplate );
								time = DateTime.Now;
							}
						}

						// A cancelled upload writes no trailer and reads no response.
						if ( !cancel )
						{
							// Write the trailing boundaryBytes
							requestStream.Write( boundaryBytes, 0, boundaryBytes.Length );

							try
							{
								// Read answer
								using ( WebResponse webResponse = httpWebRequest.GetResponse() )
								{
									using ( Stream responseStream = webResponse.GetResponseStream() )
									{
										using ( StreamReader reader = new StreamReader( responseStream ) )
										{
											//  Get answer
											result = reader.ReadToEnd();
										}
									}
									// Only configuration uploads inspect the answer, and only when
									// it contains "rcode". "-1" is tested before "-2", so an
									// answer containing both is reported as DoNotChangeAll.
									if ( ( !isUpgrade ) && ( !string.IsNullOrEmpty( result ) ) && ( result.Contains( "rcode" ) ) )
									{
										if ( result.Contains( "-1" ) )
										{
											// DoNotChangeAll configuration
											exception = new FxException( "!strExceptionDoNotChangeAllConfiguration" );
										}
										else if ( result.Contains( "-2" ) )
										{
											// Rejected configuration
											exception = new FxException( "!strExceptionConfigurationRejected" );
										}
									}
									// When TraceUploadAnswer is on, each answer is saved to its
									// own file named with the tick count.
									if ( FxFramework.Traces.TraceUploadAnswer )
									{
										string fileAnswer = Path.Combine( FxFramework.Framework.ApplicationDataPath, "answer" + DateTime.Now.Ticks + ".txt" );
										using ( StreamWriter writer = new StreamWriter( fileAnswer ) )
										{
											// Get the response
											writer.Write( result );
										}
									}
								}
							}
							catch ( Exception exceptionAnswer )
							{
								// Failures while reading the answer are only traced, so the final
								// report below carries no error for them.
								Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: Error reading response " + exceptionAnswer.Message );
							}
						}
					}
					// The final report is 100, and its cancel flag is true when the entry was
					// removed or flagged during the upload.
					this.CallSendUploadProgressUnit(unit, 100, exception, ( ( isUpgrade && !unitsWaitingToUpgrade.ContainsKey( unit ) ) || 
						( !isUpgrade && !unitsWaitingToUploadConf.ContainsKey( unit ) ) || fileInfo.CancelUpload ), isUpgrade, connection.SendConfOptions, connection.SendTemplate );
				}
				catch ( Exception exception2 )
				{
					Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: Error Uploading file to remote unit: " + exception2.Message );
					// Any exception from building or sending the request is reported as -1 with
					// that exception.
					this.CallSendUploadProgressUnit(unit, -1, exception2, false, isUpgrade, connection.SendConfOptions, connection.SendTemplate );
				}
				// The entry is removed whatever the outcome, so a new upload for this unit can be
				// registered.
				if ( isUpgrade )
					unitsWaitingToUpgrade.Remove( unit );
				else
					unitsWaitingToUploadConf.Remove( unit );
			}
			else
			{
				if ( ( !unitsWaitingToUpgrade.ContainsKey( unit ) ) || ( !unitsWaitingToUploadConf.ContainsKey( unit ) ) )
					Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: unit is not marked to upload a file" );
				else if ( !fileInfo.Uploading )
					Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: File is already uploading" );
			}
			
			// The connection is disposed only when the server no longer lists the unit as
			// connected.
			if ( ( connection != null ) && ( !FxFramework.Server.IsUnitConnected( unit ) ) )
			{
				try
				{
					connection.Dispose();
				}
				catch( Exception exception3 )
				{
					Trace.WriteLine( "UploadFile: ERROR disposing connection: " + exception3.Message );
				}
			}

			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "UploadFile: End upload file" );
			return result;
		}

		/// <summary>
		/// Completes an asynchronous call of uploadFileDelegate; any exception it raises is
		/// discarded.
		/// </summary>
		private void UploadFileCallback( IAsyncResult result )
		{
			if ( result != null )
			{
				try
				{
					this.uploadFileDelegate.EndInvoke( result );
				}
				catch { }
			}
		}

		/// <summary>
		/// Forwards an in-progress percentage with no error and no cancel flag.
		/// </summary>
		private void UploadProgressChanged( FxReference unit, int progressPercentage, bool isUpgrade, SpvSendConfOptions sendConfOptions, FxReference sendTemplate )
		{
			Trace.WriteLineIf( FxFramework.Traces.TraceUpgrades, "Upload Progress Changed: " + progressPercentage );
			CallSendUploadProgressUnit( unit, progressPercentage, null, false, isUpgrade, sendConfOptions, sendTemplate);
		}
		#endregion

		#region -- Upgrades --
		/// <summary>
		/// Records when the list was sent, sends it with any error, then rechecks unit version
		/// states and refreshes their upgrade states, in that order.
		/// </summary>
		private void SendUpgradesListToClient( FxException error )
		{
			lastTimeSendVersionList = DateTime.Now;
			SendSetUpdateVersionList( error );
			CheckUnitsVersionState();
			ActualizeUpgradeUnitsState();
		}
		#endregion

		#region -- Download news --

		public void DownloadNewsFile()
		{
			// Downloads only when the ShowSupervisorInfo setting is "1" and no download is already
			// running.
			if ( ( ConfigurationManager.AppSettings["ShowSupervisorInfo"] == "1" ) && ( !isDownloadingNewsFile ) )
			{
				string fileName = Path.Combine( ( (FxFramework)FxFramework.Server ).ApplicationDataPath, newsFileName );
				WebClient clientDwR = new WebClient();
				// The name carries the lowercase UI culture, e.g. a culture "es-ES" ends the URL
				// with "_es-es.rdf".
				string remoteFile = ConfigurationManager.AppSettings["SupervisorInfoURL"] + ConfigurationManager.AppSettings["SupervisorInfoFileName"] + "_" +
					Thread.CurrentThread.CurrentUICulture.Name.ToLower() + ".rdf";

				if ( !string.IsNullOrEmpty( remoteFile ) )
				{
					// The flag is set before the asynchronous call starts and cleared in the
					// completion handler.
					isDownloadingNewsFile = true;
					clientDwR.DownloadFileCompleted += new AsyncCompletedEventHandler( client_DownloadNewsFileCompleted );
					clientDwR.DownloadFileAsync( new System.Uri( remoteFile ), fileName );
				}
				else
				{
					isDownloadingNewsFile = false;
					clientDwR.Dispose();
				}
			}
		}

		/// <summary>
		/// Event callback from WebClient.
		/// </summary>
		void client_DownloadNewsFileCompleted( object sender, System.ComponentModel.AsyncCompletedEventArgs e )
		{
			// Unsubscribes and disposes the WebClient that raised the event, then parses whatever
			// file is on disk, even when the download failed. Parse exceptions are swallowed so
			// isDownloadingNewsFile is always cleared.
			WebClient clientDwR = sender as WebClient;
			if ( clientDwR != null )
			{
				clientDwR.DownloadFileCompleted -= new AsyncCompletedEventHandler( client_DownloadNewsFileCompleted );
				clientDwR.Dispose();
			}
			try
			{
				ParseRDFFile( e.Error );
			}
			catch { }
			isDownloadingNewsFile = false;
		}

		private void ParseRDFFile( Exception error )
		{
			// Turns the local news file into SpvNew records. The special record with Identifier
			// "-1 key" holds the channel data and the last error text, and the others mirror the
			// feed items. Stored items no longer in the feed are deleted.
			bool addNotFound = false;
			string errorMessage = "";
			// errorMessage holds the download error with any inner message, or stays empty when
			// the download succeeded.
			if ( error != null )
			{
				errorMessage += error.Message;
				if ( error.InnerException != null )
					errorMessage += ". Inner: " + error.InnerException.Message;

				Trace.WriteLine( "Error downloading news: " + errorMessage );
			}

			string localFile = Path.Combine( ( (FxFramework)FxFramework.Server ).ApplicationDataPath, newsFileName );
			if ( File.Exists( localFile ) )
			{
				try
				{
					FileInfo localFileInfo = new FileInfo( localFile );
					// A zero-length file is only traced and leaves the stored records as they are.
					if ( localFileInfo.Length > 0 )
					{
						object xml = null;
						using ( FileStream stream = new FileStream( localFile, FileMode.Open ) )
						{
							// The whole file is read and decrypted by FxEncrypter; the result is
							// cast to string and deserialized as SpvRSSParser.
							byte[] buffer = new byte[localFileInfo.Length];
							stream.Read( buffer, 0, buffer.Length );

							using ( FxEncrypter encrypter = new FxEncrypter() )
							{
								// Decrypt content
								xml = encrypter.Decrypt( buffer );
							}
						}

						MemoryStream stream2 = new MemoryStream( Encoding.Default.GetBytes( (string)xml ) );
						SpvRSSParser parser = null;
						XmlSerializer serializer = new XmlSerializer( typeof(SpvRSSParser) );
						parser = (SpvRSSParser)serializer.Deserialize( stream2 );
						List<string> list = new List<string>();
						FxCollection coll = new FxCollection( typeof( SpvNew ) );
						coll.GetObjects();
						SpvNew infoError = null;
						// The "-1 key" record is set aside, and every other stored identifier goes
						// into list as a candidate for deletion.
						if ( coll.HaveObjects() )
						{
							foreach ( SpvNew newCurr in coll.Objects )
							{
								if ( newCurr.Identifier == "-1 key" )
									infoError = newCurr;
								else
									list.Add( newCurr.Identifier );
							}
						}
						if ( ( parser.channel != null ) && ( parser.channel.Length > 0 ) )
						{
							// Failures saving the channel record are swallowed so the items are
							// still processed.
							try
							{
								if ( infoError != null )
								{
									SpvNew modInfo = infoError.GetEditClone() as SpvNew;
									modInfo.Name = parser.channel[0].title;
									modInfo.Description = parser.channel[0].description;
									if ( !string.IsNullOrEmpty( parser.channel[0].pubDate ) )
										modInfo.NewDate = DateTime.Parse( parser.channel[0].pubDate );
									modInfo.Link = parser.channel[0].link;
									modInfo.ErrorMsg = errorMessage;
									modInfo.Save();
								}
								else
								{
									// A newly created channel record is saved as deleted and with
									// TimeReaded at DateTime.MaxValue.
									SpvNew modInfo = new SpvNew();
									modInfo.Identifier = "-1 key";
									modInfo.Name = parser.channel[0].title;
									modInfo.Description = parser.channel[0].description;
									modInfo.Link = parser.channel[0].link;
									if ( !string.IsNullOrEmpty( parser.channel[0].pubDate ) )
										modInfo.NewDate = DateTime.Parse( parser.channel[0].pubDate );
									modInfo.ErrorMsg = errorMessage;
									modInfo.TimeReaded = DateTime.MaxValue;
									modInfo.IsDeleted = true;
									modInfo.Save();
								}
							}
							catch { }
							if ( ( parser.channel[0].item != null ) && ( parser.channel[0].item.Length > 0 ) )
							{
								foreach ( rssChannelItem item in parser.channel[0].item )
								{
									// The item identifier is taken from the isPermaLink field of
									// the first guid; items without a guid are traced and skipped.
									string identif = ( item.guid != null && item.guid.Length > 0 ) ? item.guid[0].isPermaLink : null ;
									if ( identif != null )
									{
										// Removing the identifier leaves list holding only stored
										// items the feed no longer contains.
										list.Remove( identif );
										SpvNew putNew = null;
										if ( coll.HaveObjects() )
										{
											foreach ( SpvNew guardCheck in coll.Objects )
											{
												if ( guardCheck.Identifier == identif )
												{
													putNew = guardCheck;
													break;
												}
											}
										}
										string filtersXML = "";
										if( item.category != null && item.category.Length > 0 )
											filtersXML = item.category[0].Value;
										if ( putNew != null )
										{
											SpvNew modInfo = putNew.GetEditClone() as SpvNew;
											modInfo.Name = item.title;
											modInfo.Description = item.description;
											modInfo.Link = item.link;
											modInfo.LinkText = item.guid[0].Value;
											modInfo.NewDate = DateTime.Parse( item.pubDate );
											modInfo.ErrorMsg = errorMessage;
											modInfo.Filters = filtersXML;
											modInfo.Save();
										}
										else
										{
											// New items start unread, with TimeReaded at
											// DateTime.MinValue, and not deleted. A failing
											// DateTime.Parse on pubDate ends parsing through the
											// outer catch.
											SpvNew modInfo = new SpvNew();
											modInfo.Identifier = identif;
											modInfo.Name = item.title;
											modInfo.Description = item.description;
											modInfo.Link = item.link;
											modInfo.LinkText = item.guid[0].Value;
											modInfo.NewDate = DateTime.Parse( item.pubDate );
											modInfo.TimeReaded = DateTime.MinValue;
											modInfo.IsDeleted = false;
											modInfo.ErrorMsg = errorMessage;
											modInfo.Filters = filtersXML;
											modInfo.Save();
										}
									}
									else
										Trace.WriteLine( "ERROR reading new, identifier is null: " + item.title );
								}
							}
							// For example, stored items A, B and C with a feed of A and C leave
							// list as {B}, so only B is deleted.
							if ( list.Count > 0 )
							{
								// Delete news files no in XML file
								SpvNew[] arrDel = new SpvNew[coll.Objects.Count];
								coll.Objects.CopyTo( arrDel, 0 );
								foreach ( SpvNew guardDel in arrDel )
								{
									if ( list.Contains( guardDel.Identifier ) )
									{
										list.Remove( guardDel.Identifier );
										guardDel.Delete();
									}
								}
							}
							// Clients are told to recheck unread news only after a channel was
							// found.
							SendCheckNewsUnreadedToClients();
						}
						else
						{
							Trace.WriteLine( "No channel info" );
						}
					}
					else
					{
						string remoteFile = ConfigurationManager.AppSettings["SupervisorInfoURL"] + ConfigurationManager.AppSettings["SupervisorInfoFileName"] + "_" +
							Thread.CurrentThread.CurrentUICulture.Name + ".rdf";
						Trace.WriteLine( "Remote news file does not exist: " + remoteFile );
					}
				}
				catch ( Exception msgError )
				{
					Trace.WriteLine( "Error opening rdf file: " + msgError.Message );
					// Any failure while reading or parsing switches to recording the error on the
					// "-1 key" record.
					addNotFound = true;
				}
			}
			else
			{
				addNotFound = true;
			}
			// Stores errorMessage on the "-1 key" record, creating a record with only that
			// identifier and message if none exists.
			if ( addNotFound )
			{
				FxCollection coll = new FxCollection( typeof( SpvNew ) );
				coll.AddCondition( "Identifier", FxOperator.Equals, "-1 key" );
				coll.GetObjects();
				if ( coll.HaveObjects() )
				{
					SpvNew newInfoError = ((SpvNew)coll.Objects[0]).GetEditClone() as SpvNew;
					newInfoError.ErrorMsg = errorMessage;
					newInfoError.Save();
				}
				else
				{
					SpvNew modInfo = new SpvNew();
					modInfo.Identifier = "-1 key";
					modInfo.ErrorMsg = errorMessage;
					modInfo.Save();
				}
			}
		}
		#endregion

		#region -- Monitor tours --

		/// <summary>
		/// Registers a tour for a monitor, skipping a null monitor. Dictionary.Add throws if the
		/// same tour is already present.
		/// </summary>
		private void AddMonitorToDictionary( SpvTourMonitor tourMonitor, SpvMonitor monitor )
		{
			if ( monitor != null )
			{
				if ( FxFramework.Traces.TraceMonitorTouring )
				{
					string win = "Add tour for monitor " + monitor.Name + ", time to change: " + tourMonitor.TimeToChange + " seconds. ";
					if ( tourMonitor.SelectAllConfigurations )
						win += "Select all monitor configurations";
					Trace.WriteLineIf( FxFramework.Traces.TraceMonitorTouring, win );
				}
				lock ( monitorToursDict )
				{
					monitorToursDict.Add( tourMonitor, new SpvMonitorTourInfo( tourMonitor.SelectAllConfigurations, tourMonitor.TimeToChange, monitor ) );
				}
			}
		}

		private void RemoveMonitorFromDictionary( SpvTourMonitor tourMonitor )
		{
			if ( monitorToursDict.ContainsKey( tourMonitor ) )
			{
				Trace.WriteLineIf( FxFramework.Traces.TraceMonitorTouring, "Remove tour from monitor " + ( ( monitorToursDict[tourMonitor].Monitor != null ) ? monitorToursDict[tourMonitor].Monitor.Name : "removed_monitor" )  );
				lock ( monitorToursDict )
				{
					// The entry's Monitor is cleared before removal, so any other holder of that
					// SpvMonitorTourInfo sees it as detached.
					monitorToursDict[tourMonitor].Monitor = null;
					monitorToursDict.Remove( tourMonitor );
				}
			}
			else
				Trace.WriteLineIf( FxFramework.Traces.TraceMonitorTouring, "Error removing, can not find key in dictionary " + tourMonitor );
		}

		/// <summary>
		/// Rebuilds the tours from layouts whose QuadsLayout equals GetTourQuad(). Only
		/// last-selected layouts with a view, whose view has a tour monitor, are added.
		/// </summary>
		private void InitalizeMonitorTours()
		{
			Trace.WriteLineIf( FxFramework.Traces.TraceMonitorTouring, "Initialize monitor tours" );
			FxCollection multiMonitorColl = new FxCollection( typeof( SpvMonitorQuadsLayout ) );
			multiMonitorColl.AddCondition( "QuadsLayout", FxOperator.Equals, GetTourQuad() );
			multiMonitorColl.GetObjects();

			if ( multiMonitorColl.HaveObjects() )
			{
				foreach ( SpvMonitorQuadsLayout multiMon in multiMonitorColl.Objects )
				{
					if ( multiMon.LastSelected && multiMon.View != null )
					{
						SpvTourMonitor tourMonitor = ( (SpvView)multiMon.View.GetObject() ).MonitorTour.GetFullObject() as SpvTourMonitor;
						if ( tourMonitor != null )
							AddMonitorToDictionary( tourMonitor, multiMon.Monitor.GetObject() as SpvMonitor );
					}
				}
			}
		}
		#endregion
	}
}
