using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Timers;
using CymeNix.Framework.Database;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Licenses;
using CymeNix.Framework.Security;

namespace CymeNix.Framework.Reflection
{
    /// <summary>
    /// Compruebe si el tipo de property type define de que tipo es una propiedad.
    /// Tenga cuenta que los Fx tipos específicos se define por el tipo CLR.
    /// y no con los tipos definidos.
    /// </summary>
    public enum FxPropertyType
    {
        Boolean, Byte, Short, Integer, Float, Double, Ulong, String, DateTime, Enum, FxReference,FxCollection, Type, Serializable, Interface, Object, Other,
        /// <summary>
        /// Bool and ForeignKey are aliases with the same values as Boolean and FxReference, so one
        /// switch cannot list both names of a pair as cases.
        /// </summary>
        Bool = Boolean,
        ForeignKey = FxReference
    }


}
