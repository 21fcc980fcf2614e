/*
 * Links one monitor tour to one configuration monitor as a framework object stored in the
 * MonitorConfigurationTour table. Both links are FxReference fields marked as keys, so the pair
 * identifies a row, and the ConfigurationMonitor link also carries the Children cascade setting.
 * The two references travel through ISerializable under the keys "Tour" and
 * "ConfigurationMonitor". The framework reads and writes them by name through GetPropertyValue and
 * SetPropertyValue, which handle these two names and pass any other name on to FxObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Monitors
{
    [FxClass(TableName="MonitorConfigurationTour", CanFilter=true, MatrixView=View.List, LogEvents=false, MatrixCommands=FxMatrixCommands.None), Serializable()]
    public class SpvMonitorConfigurationTour : FxObject
    {
        #region Declarations

        #region SpvMonitorConfigurationTour information

        #region Description
        /// <summary>
        /// Backing field for Tour; its setter stores the value with no change check and no SetDirty
        /// call, unlike the camera setters in this program.
        /// </summary>
        FxReference tour;
        FxReference configurationMonitor;
        #endregion

        #endregion

        #endregion

        #region Constructor methods

        #region ISerializable Members

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, matching the deserialization constructor, which runs the
            // base constructor before reading these keys; the key strings here must stay identical
            // to those read there.
            base.GetObjectData(info, context);
            info.AddValue("Tour", this.Tour, typeof(FxReference));
            info.AddValue("ConfigurationMonitor", ConfigurationMonitor, typeof(FxReference));
        }

        /// <summary>
        /// Initializes a new SpvMonitorConfigurationTour instance with a serializing info.
        /// </summary>
        /// <param name="info">Serializing info.</param>
        /// <param name="context">Serializing context.</param>
        public SpvMonitorConfigurationTour(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null info skips both reads but still reaches AfterSerializeConstructor, leaving
            // both references null.
            if (info != null)
            {
                // The "as" cast yields null rather than throwing if the stored value is not an
                // FxReference; a missing key makes GetValue throw a SerializationException.
                this.Tour = info.GetValue("Tour", typeof(FxReference)) as FxReference;
                ConfigurationMonitor = info.GetValue("ConfigurationMonitor", typeof(FxReference)) as FxReference;
            }
            // Runs only after both references are assigned, and receives the concrete type of this
            // class.
            AfterSerializeConstructor(info, typeof(SpvMonitorConfigurationTour));
        }

        #endregion

        /// <summary>
        /// Initializes a new SpvMonitorConfigurationTour instance.
        /// </summary>
        public SpvMonitorConfigurationTour()
            : base()
        {
        }
        #endregion

        #region Access methods

        #region SpvMonitorConfigurationTour information

        /// <summary>
        /// Gets/Sets the monitor tour associated with the item.
        /// </summary>
        [FxPropertyAttribute(ReferencedClass = typeof(SpvTourMonitor), Key = true)]
        public FxReference Tour
        {
            get
            {
                return this.tour;
            }
            set
            {
                // Stored as given, including null; there is no comparison with the current value,
                // so repeated assignments are indistinguishable.
                tour = value;
            }
        }

        /// <summary>
        /// Gets/Sets the configuration monitor associated with the item.
        /// </summary>
        [FxPropertyAttribute(ReferencedClass = typeof(SpvConfigurationMonitor), Cascade = FxReferenceCascadeType.Children, Key=true)]
        public FxReference ConfigurationMonitor
        {
            get
            {
                return configurationMonitor;
            }
            set
            {
                configurationMonitor = value;
            }
        }

        #endregion

        #endregion

        #region Methods

        #region FxObject Members
        /// <summary>
        /// Looks up a property by name for the framework, for example "Tour" returns the tour
        /// reference with find left true, while any name not handled here resets find to false and
        /// is answered by FxObject instead.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            // find starts true so only the default branch has to clear it.
            find = true;
            object objProperty = null;
            switch (property)
            {
                case "Tour":
                    objProperty = this.Tour;
                    break;
                case "ConfigurationMonitor":
                    objProperty = this.ConfigurationMonitor;
                    break;
                default:
                    find = false;
                    break;
            }
            // The base call receives find by reference and sets it itself, so the caller learns
            // whether any level of the hierarchy knew the name.
            if (!find)
            {
                objProperty = base.GetPropertyValue(property, ref find);
            }
            return objProperty;
        }

        /// <summary>
        /// Sets a property by name and returns true when this class or the base handled it; a value
        /// that is not an FxReference throws InvalidCastException on the cast, while null passes
        /// the cast and clears the link.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool ret = true;
            switch (property)
            {
                case "Tour":
                    this.Tour = (FxReference)value;
                    break;
                case "ConfigurationMonitor":
                    this.ConfigurationMonitor = (FxReference)value;
                    break;
                default:
                    ret = false;
                    break;
            }
            // Unknown names fall through to FxObject, whose result becomes the return value.
            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }
            return ret;
        }
        #endregion

        #endregion
    }    
}
