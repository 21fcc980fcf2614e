/*
 * A persisted object, in the GlobalSettings table, holding an integer Id and a Hashtable of named
 * settings. SetSettings writes one entry and marks the object dirty only when the value really
 * changes. The name-based GetPropertyValue and SetPropertyValue expose Id and Settings and hand
 * any other name to the base class. Serialization writes and reads both values under the keys "Id"
 * and "Settings".
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using CymeNix.Framework.Objects;

namespace CymeNix.Framework
{
    [Serializable]
    [FxClass(TableName = "GlobalSettings")]
    public class FxGlobalSettings : FxObject
    {
        #region Serialization
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Id", this.Id);
            info.AddValue("Settings", this.Settings);
        }
        public FxGlobalSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // With null info nothing is read and settings stays null, because this constructor
            // does not run the parameterless one. SetSettings then returns false on every call.
            if (info != null)
            {
                this.Id = info.GetInt32("Id");
                // Assigning through the property runs its setter, so a non-null stored table calls
                // SetDirty here, before AfterSerializeConstructor runs.
                this.Settings = (Hashtable)info.GetValue("Settings", typeof(Hashtable));
            }

            AfterSerializeConstructor(info, typeof(FxGlobalSettings));
        }
        #endregion Serialization

        public FxGlobalSettings()
        {
            // Set on the field, so a new object starts with an empty table without being marked
            // dirty.
            this.settings = new Hashtable();
        }

        #region Properties

        int id;
        [FxProperty(Key = true, Id = true, NoUI = true)]
        public int Id
        {
            get { return id; }
            // Unlike Settings, changing the Id does not call SetDirty.
            set { id = value; }
        }
        Hashtable settings;
        public Hashtable Settings
        {
            get { return settings; }
            set
            {
                // Compares references only. Changing entries inside the current table and
                // assigning it back does not mark the object dirty; SetSettings does.
                if (settings != value)
                {
                    this.settings = value;
                    SetDirty();
                }
            }
        }        
        #endregion Properties

        /// <summary>
        /// Assigns the value to the key of the dictionary, adds if not exists
        /// </summary>       
        /// <param name="key">Key value</param> 
        /// <param name="objValue">Value to assign</param>                
        /// <returns> True if the value has been changed</returns>
        public bool SetSettings(string key, object objValue)
        {
            bool result = false;
            if (this.settings != null)
            {

                // An existing entry is compared after converting the new value to the stored
                // value's type. For example, stored int 5 against "5" gives 5 and 5, so nothing
                // changes and the result is false. Stored types other than int, string and bool
                // always count as changed. Neither the stored value nor objValue may be null,
                // since GetType is called on both, and a value that cannot convert, such as "abc"
                // against an int, throws.
                if (this.settings.Contains(key))
                {
                    Type typeInHashtable = this.settings[key].GetType();
                    Type typeInValue = objValue.GetType();
                    if (typeInHashtable.Equals(typeof(int)))
                    {
                        int valueInHashtable = Convert.ToInt32(this.settings[key]);
                        int valueInObj = Convert.ToInt32(objValue);
                        if (valueInHashtable != valueInObj) result = true;
                    }
                    else if (typeInHashtable.Equals(typeof(string)))
                    {
                        string valueInHashtable = Convert.ToString(this.settings[key]);
                        string valueInObj = Convert.ToString(objValue);
                        if (valueInHashtable != valueInObj) result = true;
                    }
                    else if (typeInHashtable.Equals(typeof(bool)))
                    {
                        bool valueInHashtable = Convert.ToBoolean(this.settings[key]);
                        bool valueInObj = Convert.ToBoolean(objValue);
                        if (valueInHashtable != valueInObj) result = true;
                    }
                    else result = true;

                    if (result)
                    {
                        // The new value is stored as given, so its type can change. For example,
                        // stored int 5 and new long 6 stores the long, and later calls for that
                        // key take the always-changed branch.
                        this.settings[key] = objValue;
                        SetDirty();
                    }
                }
                else
                {
                    result = true;
                    this.settings.Add(key, objValue);
                    SetDirty();
                }

                
            }
            return result;
        }
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object value = null;
            switch (property)
            {
                case "Id":
                    value = Id;
                    break;
                case "Settings":
                    value = Settings;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                value = base.GetPropertyValue(property, ref find);
            }

            return value;
        }
        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;
            switch (property)
            {
                case "Id":
                    // Unboxing needs exactly a boxed int; a boxed long, for example, throws
                    // InvalidCastException.
                    Id = (int)value;
                    break;
                case "Settings":
                    Settings = (Hashtable)value;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                find = base.SetPropertyValue(property, value);
            }

            return find;
        }
    }
}
