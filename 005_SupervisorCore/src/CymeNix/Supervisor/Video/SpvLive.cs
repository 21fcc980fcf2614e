/*
 * Wraps the camera given at construction and exposes it read-only; VSLive derives from it, passing
 * the camera through and adding no members.
 */
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Video
{
    [FxClass(UIClass = true)]
    public class SpvLive
    {
        SpvCamera camera;

        public SpvLive(SpvCamera camera)
        {
            this.camera = camera;
        }

        public SpvCamera Camera { get { return camera; } }
    }
}

namespace CymeNix.Supervisor.Video
{
    public class VSLive : SpvLive
    {
        public VSLive(SpvCamera camera)
            : base(camera)
        {
        }
    }
}
