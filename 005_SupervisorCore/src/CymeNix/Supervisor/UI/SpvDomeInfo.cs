using System;
using CymeNix.Framework;

namespace CymeNix.Supervisor.UI
{
    /// <summary>
    /// Dome information
    /// </summary>
    [Serializable]
    public class SpvDomeInfo
    {
        #region Members

        /// <summary>
        /// Dome actions
        /// </summary>
        private DomeActions domeActions;

        /// <summary>
        /// Name of button for special1
        /// </summary>
        private string specialName1 = "Preset";

        /// <summary>
        /// Name of button for special2
        /// </summary>
        private string specialName2 = "Tour";

        /// <summary>
        /// Name of button for special3
        /// </summary>
        private string specialName3 = "Camera";

        /// <summary>
        /// Name of button for special4
        /// </summary>
        private string specialName4 = "Reset";

        /// <summary>
        /// Name of button for special5
        /// </summary>
        private string specialName5 = "180º";

        /// <summary>
        /// Name of button for special6
        /// </summary>
        private string specialName6 = "Monitor";

        /// <summary>
        /// Name of button for function1
        /// </summary>
        private string specialFunction1 = "F1";

        /// <summary>
        /// Name of button for function2
        /// </summary>
        private string specialFunction2 = "F2";

        /// <summary>
        /// Name of button for function3
        /// </summary>
        private string specialFunction3 = "F3";

        /// <summary>
        /// Name of button for function4
        /// </summary>
        private string specialFunction4 = "F4";

        /// <summary>
        /// Name of button for function5
        /// </summary>
        private string specialFunction5 = "F5";

        /// <summary>
        /// Name of button for function6
        /// </summary>
        private string specialFunction6 = "F6";

        #endregion Members

        #region Properties

        /// <summary>
        /// This field has no initializer, so it holds the type's default until set. Because the
        /// class is [Serializable], stored values replace every field's default when an instance is
        /// deserialized.
        /// </summary>
        public DomeActions DomeActions
        {
            get { return domeActions; }
            set { domeActions = value; }
        }

        /// <summary>
        /// The six names default to Preset, Tour, Camera, Reset, 180º and Monitor. The setters take
        /// any value, null included, without a check.
        /// </summary>
        public string SpecialName1
        {
            get { return specialName1; }
            set { specialName1 = value; }
        }

        public string SpecialName2
        {
            get { return specialName2; }
            set { specialName2 = value; }
        }

        public string SpecialName3
        {
            get { return specialName3; }
            set { specialName3 = value; }
        }

        public string SpecialName4
        {
            get { return specialName4; }
            set { specialName4 = value; }
        }

        /// <summary>
        /// The default label holds a non-ASCII character, so whatever encoding stores or shows it
        /// must keep that character.
        /// </summary>
        public string SpecialName5
        {
            get { return specialName5; }
            set { specialName5 = value; }
        }

        public string SpecialName6
        {
            get { return specialName6; }
            set { specialName6 = value; }
        }

        /// <summary>
        /// Function labels default to F1 through F6, each matching its property number. Changing
        /// one default leaves the others as they are.
        /// </summary>
        public string SpecialFunction1
        {
            get { return specialFunction1; }
            set { specialFunction1 = value; }
        }

        public string SpecialFunction2
        {
            get { return specialFunction2; }
            set { specialFunction2 = value; }
        }

        public string SpecialFunction3
        {
            get { return specialFunction3; }
            set { specialFunction3 = value; }
        }

        public string SpecialFunction4
        {
            get { return specialFunction4; }
            set { specialFunction4 = value; }
        }

        public string SpecialFunction5
        {
            get { return specialFunction5; }
            set { specialFunction5 = value; }
        }

        public string SpecialFunction6
        {
            get { return specialFunction6; }
            set { specialFunction6 = value; }
        }

        #endregion Properties
    }
}
