/*
 * A persisted security item, in the SecurityObjects table, that stands for one .NET Type and
 * carries a Groups collection tied to FxSecurityGroupObject. AssertExistence fetches the object
 * for a type through the server's SecurityManager. When none exists, it creates one with a
 * localized name and description, saves it and returns the cached version. Serialization adds only
 * ObjectType to the base data, and the deserializing constructor rebuilds Groups by name.
 * Name-based property access handles ObjectType and Groups and passes other names to the base.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using CymeNix.Framework;
using  CymeNix.Framework.Security;

namespace CymeNix.Framework.Security
{
    [Serializable]
    [FxClass(TableName = "SecurityObjects", MatrixView = View.Details, LogEvents = false)]
    [FxAccessPermissions(FxAccessLevel.ReadAccess, typeof(FxSecurityAdministrationPermission))]
    public class FxSecurityObject : FxSecurityItem
    {
        #region Class constructor
        public static FxSecurityObject AssertExistence(string name, string description, Type type)
        {
            // The lookup is by type alone, so name and description matter only when the object is
            // created; an existing object keeps its own.
            FxSecurityObject securityObject = FxFramework.Server.SecurityManager.GetSecurityObject(type);
            if (securityObject == null)
                {
                    FxSecurityObject tempSecurityObject = new FxSecurityObject(FxFramework.Framework.Translator.GetLocalizedString(name),
                                                                          FxFramework.Framework.Translator.GetLocalizedString(description),
                                                                          type);
                    tempSecurityObject.Save(true);
                    // Returns what GetCachedVersion gives for the saved instance, not the instance
                    // itself.
                    securityObject = (FxSecurityObject)tempSecurityObject.GetCachedVersion();
                }
            return securityObject;
        }
        #endregion Class constructor

        #region Construtors
        public FxSecurityObject()
        {
        }
        internal FxSecurityObject(string name, string description, Type type)
        {
            this.Name = name;
            this.Description = description;
            // Set through the property, so a non-null type marks the new object dirty before Save.
            this.ObjectType = type;
        }
        #endregion Construtors

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Groups is not written. When reading, InitCollectionFromObject is called with the
            // property name "Groups" instead.
            info.AddValue("ObjectType", this.ObjectType);
        }
        public FxSecurityObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                this.ObjectType = (Type)info.GetValue("ObjectType", typeof(Type));
                InitCollectionFromObject(typeof(FxSecurityObject), "Groups");
            }

            AfterSerializeConstructor(info, typeof(FxSecurityObject));
        }
        #endregion Serialization

        #region Properties
        Type type;
        [FxProperty(Unique = true, NoUI = true)]
        internal Type ObjectType
        {
            get { return this.type; }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.SetDirty();
                }
            }
        }
        
        FxCollection groups;
        [FxProperty(Sites = FxPropertySites.List | FxPropertySites.View | FxPropertySites.Edit |
            FxPropertySites.Filter, ReferencedClass = typeof(FxSecurityGroupObject),
            ReferencedProperty = "Object", SelectionProperty = "Group")]
        internal FxCollection Groups
        {
            get { return this.groups; }
            set
            {
                // Unlike ObjectType, replacing the collection does not call SetDirty.
                this.groups = value;
            }
        }
        #endregion Properties

        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object value = null;
            switch (property)
            {
                case "ObjectType":
                    value = ObjectType;
                    break;
                case "Groups":
                    value = Groups;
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
                case "ObjectType":
                    // The casts need an actual Type or FxCollection; null passes, and any other
                    // value throws InvalidCastException.
                    ObjectType = (Type)value;
                    break;
                case "Groups":
                    Groups = (FxCollection)value;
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
