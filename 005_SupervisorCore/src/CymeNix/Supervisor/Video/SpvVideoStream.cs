/*
 * Base for video streams that holds the camera reference; its custom serialization stores and
 * restores only that reference, under the key camera.
 */
using System;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Supervisor;

namespace CymeNix.Supervisor.Video
{
	[Serializable()]
  public class SpvVideoStream: ISerializable
	{
	  private FxReference camera;
		
	  public SpvVideoStream()
	  {}
  		
	  [FxProperty(ReferencedClass=typeof(Objects.SpvCamera))]
	   public FxReference Camera
	  {
		 get {
			   return camera;
		    }
		 set {
			   if(camera != value)
				{
				  camera = value;
				}
			 }
		}

		public SpvVideoStream(SerializationInfo info, StreamingContext context) 
    {
      camera= (FxReference)info.GetValue ("camera", typeof (FxReference));
    }

    /// <summary>
    /// Virtual so derived streams can call it and add their own entries.
    /// </summary>
    public virtual void GetObjectData (SerializationInfo info, StreamingContext context) {					     
      FxReference c = Camera;
      info.AddValue("camera", Camera);      
    }
		
	} // class SpvVideoStream
} // namespace CymeNix.Supervisor.Video
