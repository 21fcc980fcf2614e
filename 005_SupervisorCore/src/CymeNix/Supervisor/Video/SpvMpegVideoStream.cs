namespace CymeNix.Supervisor.Video
{
	using System ;
	using System.Data ;
	using System.Drawing ;
	using System.Collections ;
	using System.Diagnostics ;
	using System.Threading ;
	using System.Runtime.Serialization ;
	using System.Windows.Forms ;
	using System.Net.Sockets ;
	using CymeNix.Framework ;
	using CymeNix.Supervisor.Objects ;
	using CymeNix.Supervisor.UI ;

	/// <summary>
	/// Plays a video file through SpvVideoPlayer viewers. Only path and filename are serialized.
	/// Viewers, camera, speed and session id are not carried into a deserialized copy.
	/// </summary>
	[Serializable]
    public class SpvMpegVideoStream:ISpvVideoStream, IDisposable, ISerializable
    {
		private string																			path										= "";
		private string																			filename									= "";
		private ArrayList																		viewers										= null;
		private FxReference																		camera										= null;
		private int																				speed										= 0;

        /// <summary>
        /// Occurs when the speed of the video changes.
        /// </summary>
		public event EventHandler																SpeedChanged ;
		string																					sessionId									= null;
		/// <summary>
		/// This flag is static and so shared by every instance. A GetPhoto call made while another
		/// is still running returns null.
		/// </summary>
		static bool																				insideGetPhoto								= false;
		private static CymeNix.Framework.Traces.FxTraces Traces { get { return FxFramework.Traces; } }

        /// <summary>
        /// Creates a new instance of the SpvMpegVideoStream class.
        /// </summary>
		public SpvMpegVideoStream()
		{
            
		}

        /// <summary>
        /// Gets or sets the path where the video files are.
        /// </summary>
		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				// Changing Path has no effect on viewers that are already attached.
				if(path != value)
				{
					path					= value;
				}
			}
		}

        /// <summary>
        /// Gets or sets the filename of the video to play or to read from hard disk.
        /// </summary>
		public string FileName
		{
			get
			{
				return filename;
			}
			set
			{
				if(filename != value)
				{
					filename				= value;
				}

				// Viewers are restarted even when the name did not change, so assigning the same
				// FileName again replays it on every viewer. A null name leaves the viewers
				// untouched.
				if(filename != null && viewers != null && viewers.Count > 0)
				{
					foreach(SpvVideoPlayer mpeg in viewers)
					{
						if(mpeg != null)
						{
							// Each viewer has its own try, so one failing viewer does not stop the
							// rest.
							try
							{
								//Comprueba si ha llegado un nuevo fichero de video
								try
								{
									// A missing file, or an error while checking for it, is only
									// traced. The viewer still gets the name and is set to Play.
									if (!System.IO.File.Exists(FileName))
										System.Diagnostics.Trace.WriteLine (CymeNix.Framework.FxFramework.Framework.Translator.GetLocalizedString("!strMessageVideoFileNoExist"));
								}
								catch
								{
								}

								mpeg.VideoFileName		= FileName;
								mpeg.PlayerState		= SpvPlayerState.Play;
							}
							catch(Exception ex)
							{
								Trace.WriteLineIf(Traces.TraceConnections, "Error changing filename: " + ex.Message);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Gets or sets the camera object of this video.
        /// </summary>
		[FxProperty(ReferencedClass = typeof(SpvCamera))]
		public FxReference Camera
		{
			get
			{
				return camera;
			}
			set
			{
				camera					= value;
			}
		}

        #region ISpvVideoStream Members

        #region Viewers

        /// <summary>
        /// Adds a viewer to the video.
        /// </summary>
        /// <param name="viewer">A viewer object to add to the video.</param>
		public void AddViewer(object viewer)
		{
			if(viewer != null)
			{
				try
				{
					// Anything that is not an SpvVideoPlayer fails this cast, is traced and is not
					// added. Adding the same player twice subscribes the handler twice.
					SpvVideoPlayer			player				= (SpvVideoPlayer)viewer;

					player.Enabled			= true;
					player.Dock				= DockStyle.Fill;

					if(viewers == null)
						viewers				= new ArrayList();

					viewers.Add(player);
					player.PlayerStateChanged += new EventHandler(videoPlayer_PlayerStateChanged);
				}
				catch(Exception ex)
				{
					Trace.WriteLineIf(Traces.TraceConnections, "Error adding viewer: " + ex.Message);
				}
			}
		}

        /// <summary>
        /// Removes a viewer of the video.
        /// </summary>
        /// <param name="viewer">The viewer object to remove.</param>
        /// <param name="sender">Object that raised the removal request.</param>
		public void RemoveViewer(object viewer, object sender)
		{
			if(viewer != null)
			{
				try
				{
					SpvVideoPlayer			player				= (SpvVideoPlayer)viewer;

					// A new delegate unsubscribes the old one, because delegates compare by target
					// and method. If no viewer was ever added, viewers is null and the error is
					// only traced.
					player.PlayerStateChanged -= new EventHandler(videoPlayer_PlayerStateChanged);
					viewers.Remove(player);
				}
				catch(Exception ex)
				{
					Trace.WriteLineIf(Traces.TraceConnections, "Error removing viewer: " + ex.Message);
				}
			}
		}
    
		/// <summary>
		/// Maps the player state back to Speed: Pause and Stop give 0, Play gives 1 and Fastplay
		/// gives 2, while Rewind leaves Speed as it is. Speed then pushes the state to every
		/// viewer. The speed != value check stops this echo from looping.
		/// </summary>
		private void videoPlayer_PlayerStateChanged(object sender, EventArgs e)
		{
			SpvVideoPlayer				player					= (SpvVideoPlayer)sender;

			if(player != null)
			{
				switch(player.PlayerState)
				{
					case SpvPlayerState.Pause:
						Speed										= 0;
						break;
					case SpvPlayerState.Play:
						Speed										= 1;
						break;
					case SpvPlayerState.Fastplay:
						Speed										= 2;
						break;
					case SpvPlayerState.Stop:
						Speed										= 0;
						break;
					case SpvPlayerState.Rewind:
						break;
				}
			}
		}

        /// <summary>
        /// Gets the type of object that should be created to play this video.
        /// </summary>
		public Type ViewerType
		{
			get
			{
				return typeof(SpvVideoPlayer);
			}
		}
        #endregion

        #region Features
        /// <summary>
        /// Gets the capabilities of this video.
        /// </summary>
		public SpvVideoStreamFeatures Features
		{
			get
			{
				SpvVideoStreamFeatures	features				= SpvVideoStreamFeatures.None;

				features				= SpvVideoStreamFeatures.CanSeek | SpvVideoStreamFeatures.CanChangeSpeed | SpvVideoStreamFeatures.CanTakePhoto;
				return features;
			}
		}
    #endregion

        #region Seeking

        public DateTime DateAndTime
        {
            get
            {
                return DateTime.Now;
            }

            set
            {
            }
        }

        public DateTime CurrentFrameDate
        {
            get
            {
                return DateTime.Now;
            }
        }

        public DateTime EventStartTime
        {
            get
            {
                return DateTime.Now;
            }

            set
            {
            }
        }

        public DateTime AlarmStartTime
        {
            get
            {
                return DateTime.Now;
            }

            set
            {
            }
        }

        public DateTime EventEndTime
        {
            get
            {
                return DateTime.Now;
            }

            set
            {
            }
        }

        public SpvRecordedVideoType EventType
        {
            get
            {
                return SpvRecordedVideoType.None;
            }
        }

        public string ImagesPerSecond
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Gets or sets the beggining of the video to play in seconds.
        /// </summary>
		public double StartPosition
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

        /// <summary>
        /// Gets or sets the end of the video to play in seconds.
        /// </summary>
		public double EndPosition
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

        /// <summary>
        /// Gets the video frequence.
        /// </summary>
		public double Frequence
		{
			get
			{
				return 0;
			}
		}

        /// <summary>
        /// Gets the current position in seconds of the video.
        /// </summary>
		public double CurrentPosition
		{
			get
			{
				return 0;
			}
		}

        /// <summary>
        /// Moves the current position to another position in seconds.
        /// </summary>
        /// <param name="position">The new position to move, in seconds.</param>
		public void Seek(double position)
		{
		}

        /// <summary>
        /// Move currentposition to next frame of video.   
        /// </summary>   
		public void NextFrame()
		{
			if(viewers != null && viewers.Count > 0)
			{
				foreach(SpvVideoPlayer mpeg in viewers)
				{
					if(mpeg != null)
					{
						mpeg.NextFrame();
					}
				}
			}
		}

        public void NextEvent()
        {
        }
        
        public void PreviousEvent()
        {
        }
        
        public void StartEvent()
        {
        }
        
        public void AlarmEvent()
        {
        }
        
        public void GotoTimeStamp(long timeStamp, bool preserverTS, bool setSeqTypeToAll)
        {
        }
        
        #endregion

        /// <summary>
        /// Gets or sets the speed to play this video.
        /// </summary>
		public int Speed
		{
			get
			{
				return speed;
			}
			set
			{
				// An equal value is a no-op and raises no SpeedChanged. The values -1, 0, 1 and 2
				// map to Rewind, Pause, Play and Fastplay, and any other value leaves viewers
				// unchanged.
				if(speed != value)
				{
					try
					{
						if(viewers != null && viewers.Count > 0)
						{
							foreach(SpvVideoPlayer mpeg in viewers)
							{
								if(mpeg != null)
								{
									speed = value;

									switch(value)
									{
										case -1:
											mpeg.PlayerState = SpvPlayerState.Rewind;
											break;
										case 0:
											mpeg.PlayerState = SpvPlayerState.Pause;
											break;
										case 1:
											// A viewer with no file yet is given FileName instead
											// of a Play state.
											if(mpeg.VideoFileName == "")
											{
												mpeg.VideoFileName = FileName;
											}
											else
											{
												mpeg.PlayerState = SpvPlayerState.Play;
											}
											break;
										case 2:
											mpeg.PlayerState = SpvPlayerState.Fastplay;
											break;
										default:
											break;
									}
								}
							}
						}
					}
					catch(Exception ex)
					{
						// An exception from one viewer skips the remaining viewers, but
						// SpeedChanged is still raised.
						Trace.WriteLineIf(Traces.TraceConnections, "Error changing speed: " + ex.Message);
					}

					if(SpeedChanged != null)
						SpeedChanged(this, EventArgs.Empty);		
				}
			}
		}

        #region VideoCalibration

        public void ChangeVideoCalibration(int brightness, int contrast, int saturation)
        {

        }

        public int Brightness
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Occurs when calibration of video has been changed.
        /// </summary>
        public event EventHandler VideoCalibrationChanged
        {
            add { ; }
            remove { ; }
        }

        public int Contrast
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public int Saturation
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public Size Resolution
        {
            get
            {
                return new Size(640,480);
            }
            set
            {
            }
        }

        public Size CompressionResolution
        {
            get
            {
                return new Size(640,480);
            }
            set
            {
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating if this video is recording in hardisk.
        /// </summary>
		public bool IsRecording
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Gets a value indicating if a viewer is showing maximized this video.
        /// </summary>
		public bool IsRequestingVideo
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Gets or sets the alarm session id.
        /// </summary>
		public string SessionId
		{
			get
			{
				return sessionId;
			}
			set
			{
				sessionId = value;
			}
		}

        public void StartRecordToFile(string filename)
        {
        }

        public void StopRecordToFile()
        {
        }

        /// <summary>
        /// Gets an image from this video frame.
        /// </summary>
        /// <returns></returns>
		public Image GetPhoto()
		{
			Image						photo						= null;
			string						filePath					= string.Empty;

			try
			{
				if(!insideGetPhoto)
				{
					insideGetPhoto			= true;

                    // Every .png in the application data folder is deleted first, so the file read
                    // below can only be one written by this call.
                    string[] files = System.IO.Directory.GetFiles(CymeNix.Framework.FxFramework.Framework.ApplicationDataPath,"*.png");
                    foreach (string filetodelete in files)
                    {
                        System.IO.File.Delete(filetodelete);
                    }

					if(viewers != null && viewers.Count > 0)
					{
						// With several viewers, filePath keeps only the last viewer's file name,
						// so only that screenshot is read.
						foreach(SpvVideoPlayer player in viewers)
						{
							filePath = player.GetCurrentScreenShotFile();
                            player.TakePhoto();
						}
					}

					// Fixed one-second wait for TakePhoto to write the file. If the file is still
					// missing after the wait, null is returned.
					Thread.Sleep(1000);

                    string memphoto = CymeNix.Framework.FxFramework.Framework.ApplicationDataPath + "\\" + filePath;
                    if (System.IO.File.Exists(memphoto))//Avoid memory leak
                    {
                        // The copy is taken so the Bitmap loaded from disk can be disposed, which
                        // releases its lock on the file.
                        using (Image imgTemp = new Bitmap(memphoto))
                        {
                            photo = new Bitmap(imgTemp);
                        }
                    }

					insideGetPhoto			= false;
				}
			}
			catch
			{
				// Any failure resets the flag so that later calls are not blocked forever. The
				// error itself is swallowed.
				insideGetPhoto				= false;
			}

			return photo;
		}
    
        public DateTime GotoVmdSequence(long timeStamp, DateTime date, ref long newTimeStamp)
        {
            return DateTime.MinValue;
        }

        public event SpvNewFrameEventHandler NewFrame
        {
            add { ; }
            remove { ; }
        }

        public event CymeNix.Supervisor.UI.SpvCameraChangedEventHandler CameraChanged
        {
            add { ; }
            remove { ; }
        }
    
        #endregion

        public event EventHandler VideoStreamChanged
        {
            add { ; }
            remove { ; }
        }

        public event EventHandler VideoStreamFeaturesChanged
        {
            add { ; }
            remove { ; }
        }

        public event EventHandler LastDayFrame
        {
            add { ; }
            remove { ; }
        }

        #region IDisposable Members

        public event EventHandler Disposed;
		bool isDisposed = false;


		public bool IsDisposed
		{
			get
			{
				return isDisposed;
			}
		}

		/// <summary>
		/// A second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if(!isDisposed)
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			}
		}

		protected void Dispose(bool disposing)
		{
			if(!isDisposed)
			{
				// The flag is set before Disposed is raised, so a handler that calls Dispose again
				// does nothing. The finalizer passes false, so it never raises Disposed.
				isDisposed = true;
				if(disposing)
				{
					if(Disposed != null)
					{
						Disposed(this, EventArgs.Empty);			
					}
				}
			}
		}

		~SpvMpegVideoStream()
		{
			Trace.WriteLineIf(Traces.TraceConnections, "Destrucción del objeto: " + GetHashCode().ToString());

			if(!isDisposed)
			{
				Dispose(false);
			}
		}

		#endregion

        /// <summary>
        /// Only used from remote objects to serialize the object.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
		public SpvMpegVideoStream(SerializationInfo info, StreamingContext context)
		{
            Trace.WriteLineIf(Traces.TraceConnections, "SpvMpegVideoStream: Construcción del objeto: " + GetHashCode().ToString());
			// Deserialized copies never run the finalizer. Their viewers stay null until AddViewer
			// is called.
			GC.SuppressFinalize(this);

			path						= info.GetString("path");
			filename					= info.GetString("filename");
		}

		/// <summary>
		/// These keys must match the ones read by the serialization constructor: "path" and
		/// "filename".
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("path", path);
			info.AddValue("filename", filename);
		}
	}
}
