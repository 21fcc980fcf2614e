/*
 * SpvOOBData holds the timestamp that goes with a frame. SpvVideoFrame holds a frame as an Image,
 * a Stream or both, and converts between them lazily. Reading Image decodes the stream, and
 * reading Stream encodes the image as JPEG into a MemoryStream. Setting one side drops the other,
 * so the next read rebuilds it from the new value. The custom serialization writes the stream's
 * bytes together with the oob data and the length. The deserializing constructor refills a
 * MemoryStream and leaves decoding to the first read of Image.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization;

namespace CymeNix.Supervisor.Video {
  [Serializable]
  public class SpvOOBData {
    private DateTime timeStamp;

    public SpvOOBData(DateTime timeStamp) {
      this.timeStamp = timeStamp;
    }

    public DateTime TimeStamp {
      get { return timeStamp; }
      set { timeStamp = value; }
    }
  }


  #region SpvVideoFrame
  [Serializable]
  public class SpvVideoFrame : ISpvVideoFrame, ISerializable {
    string name;
    Image image;
    EventHandler imageChanged;
    Stream stream;
    SpvOOBData oobData;

    #region ISpvVideoFrame Members
    public string Name {
      get { return name; }
      set { name = value; }
    }

    public Image Image {
      get {
        if (image == null && stream != null)
          image = Image.FromStream(stream);
        return image;
      }
    }

    public void SetImage(SpvOOBData oobData, Image _value) {
      SetImage(oobData, _value, true);
    }

    public void SetImage(SpvOOBData oobData, Image _value, bool fireEvent) {
      // The stream is dropped so the next Stream read re-encodes the new image. Passing fireEvent
      // false changes the image without notifying anyone.
      if (image != _value) {
        image = _value;
        this.oobData = oobData;
        if (stream != null)
          stream = null;
        if (imageChanged != null) {
          if (fireEvent)
            imageChanged(this, EventArgs.Empty);
        }          
      }
    }

    public event EventHandler ImageChanged {
      add { imageChanged += value; }
      remove { imageChanged -= value; }
    }

    public Stream Stream {
      get {
        if (stream == null && image != null) {
          stream = new MemoryStream();
          image.Save(stream, ImageFormat.Jpeg);
        }
        return stream;
      }
    }

    public void SetStream(SpvOOBData oobData, Stream _value) {
      if (stream != _value) {
        stream = _value;
        this.oobData = oobData;
        // The old image is disposed because it no longer matches the new stream, and it is set to
        // null so Image decodes from the stream on the next read.
        if (image != null)
          image.Dispose();
        image = null;
        if (imageChanged != null)
          imageChanged(this, EventArgs.Empty);
      }
    }

    public SpvOOBData OOBData {
      get { return oobData; }
    }

    #endregion
    public SpvVideoFrame() {
      
    }

    /// <summary>
    /// This reads through the Stream property so that an image-only frame is JPEG-encoded first.
    /// The seek to 0 is needed because encoding leaves the position at the end.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      Stream stream = this.Stream;
      info.AddValue("oobdata", oobData);
      info.AddValue("length", stream.Length);
      byte[] bytes = new byte[stream.Length];
      stream.Seek(0, System.IO.SeekOrigin.Begin);
      stream.Read(bytes, 0, (int)stream.Length);
      info.AddValue("image", (bytes), typeof(byte[]));
    }

    public SpvVideoFrame(SerializationInfo info, StreamingContext context) {
      oobData = (SpvOOBData)info.GetValue("oobdata", typeof(SpvOOBData));
      long length = (long)info.GetValue("length", typeof(long));
      byte[] bytes = (byte[])info.GetValue("image", typeof(byte[]));
      if (stream == null) {
        stream = new MemoryStream();
      }
      // Exactly the stored length is written, and the stream is then rewound so that decoding
      // starts at the first byte.
      stream.Write(bytes, 0, (int)length);
      stream.Seek(0, System.IO.SeekOrigin.Begin);
    }
  }
  #endregion

}
