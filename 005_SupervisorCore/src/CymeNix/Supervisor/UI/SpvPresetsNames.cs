/*
 * Serializable pair of a camera FxReference and an array of preset names; both fields start null,
 * and the setters store whatever is passed.
 */
using System;
using CymeNix.Framework;

namespace CymeNix.Supervisor.UI
{
    [Serializable]
    public class SpvPresetsNames
    {
        FxReference camera;
        public CymeNix.Framework.FxReference Camera
        {
            get { return camera; }
            set { camera = value; }
        }
        string[] names;
        public string[] Names
        {
            get { return names; }
            set { names = value; }
        }
    }
}
