/*
 * Video frame holding only out-of-band data stamped with the constructor's time; its Image is
 * always null.
 */
using System;
using System.Drawing;
using CymeNix.Supervisor.Video ;

namespace CymeNix.Supervisor.VS
{
    public class VSVideoFrame : ISpvVideoFrame 
    {
        SpvOOBData oobData ;

        public VSVideoFrame ( DateTime time )
        { oobData = new SpvOOBData ( time )  ; }

        public SpvOOBData OOBData
        { get { return oobData ; } }

        public System.Drawing.Image Image 
        { get { return null ; } }
    }
}
