/*
 * Works out what one identity may do with one persisted class: an access level plus the lists of
 * properties that may be read, written, filtered on and cloned. The constructor starts from the
 * base class's session info, found through the reflector or, without one, through the class's
 * client session info. It narrows the level by the identity's object rights and the class
 * permissions, and copies the base table's filter and read lists. FilterClassProperties then adds
 * this class's own properties to those lists.
 */
using System.Collections;
using CymeNix.Framework.Security;

namespace CymeNix.Framework.Reflection {
    public abstract class FxClassSessionInfo {
        private FxSessionReflector reflector;
        private FxClassInfo classInfo;
        private FxIdentity identity;
        /// <summary>
        /// When a base exists, the constructor replaces these with shallow copies of the base class
        /// or base table lists; writeProperties is never inherited.
        /// </summary>
        private ArrayList readProperties = new ArrayList();
        private ArrayList writeProperties = new ArrayList();
        private Hashtable filterPropertiesByName = new Hashtable();
        private ArrayList filterPropertiesByCreationOrder = new ArrayList();
        private ArrayList cloneProperties = new ArrayList();
        private FxAccessLevel accessLevel;

        internal FxSessionReflector Reflector {
            get { return this.reflector; }
        }
        public FxClassInfo ClassInfo {
            get { return this.classInfo; }
        }
        internal FxIdentity Identity {
            get { return this.identity; }
        }
        public FxAccessLevel AccessLevel {
            get { return this.accessLevel; }
        }
        internal ICollection ReadProperties {
            get { return this.readProperties; }
        }
        internal ICollection WriteProperties {
            get { return this.writeProperties; }
        }
        internal FxClassPropertyInfo GetFilterProperty(string propertyName) {
            return (FxClassPropertyInfo)this.filterPropertiesByName[propertyName];
        }
        internal IList FilterProperties {
            get {
                return this.filterPropertiesByCreationOrder;
            }
        }
        public IList CloneProperties {
            get { return this.cloneProperties; }
        }

        internal FxClassSessionInfo(FxSessionReflector reflector, FxClassInfo classInfo,FxIdentity identity) {
            this.reflector = reflector;
            this.classInfo = classInfo;
            this.identity = identity;
            if (classInfo.BaseClassInfo != null) {
                FxClassSessionInfo baseInfo = reflector == null ?
                    classInfo.BaseClassInfo.ClientSessionInfo :
                    reflector.GetClassSessionInfo(classInfo.BaseClassInfo);
                // ArrayList.Clone is shallow: the new list holds the same property info objects,
                // but adding to it leaves the base's list unchanged.
                this.cloneProperties = (ArrayList)baseInfo.cloneProperties.Clone();
                this.accessLevel = reflector == null ?
                    classInfo.BaseClassInfo.ClientSessionInfo.accessLevel :
                    reflector.GetClassSessionInfo(classInfo.BaseClassInfo).accessLevel;
            } else {
                // A root class starts with full access, which the identity and permissions below
                // can narrow or replace.
                this.accessLevel = FxAccessLevel.FullAccess;
            }
            // Bitwise AND: only bits granted both by the inherited level and by the identity's
            // rights for this type survive.
            this.accessLevel &= identity.GetObjectAccessLevel(classInfo.ClassType);
            if (classInfo.Permissions != null) {
                // Class permissions replace the level outright and receive the narrowed level as
                // input.
                accessLevel = classInfo.Permissions.GetAccessLevelFor(identity, this.accessLevel, false);
            }
            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceAccessRights , "Access rights for " + classInfo.ClassType.Name + ": " + this.accessLevel.ToString());
            if (classInfo.BaseTableInfo != null) {
                FxClassSessionInfo baseTableInfo = reflector == null ?
                    classInfo.BaseTableInfo.ClientSessionInfo :
                    reflector.GetClassSessionInfo(classInfo.BaseTableInfo);
                // Filter and read lists come from the base table info, while clone properties and
                // the access level come from the base class info.
                this.filterPropertiesByName = (Hashtable)baseTableInfo.filterPropertiesByName.Clone();
                this.filterPropertiesByCreationOrder = (ArrayList)baseTableInfo.filterPropertiesByCreationOrder.Clone();
                this.readProperties = (ArrayList)baseTableInfo.readProperties.Clone();
            }
        }
        internal virtual void FilterClassProperties(bool uiInfo) {
            // Properties are examined only when the level shares a bit with UpdateAccess;
            // otherwise every list keeps only what the constructor inherited.
            if ((this.accessLevel & FxAccessLevel.UpdateAccess) != 0) {
                if (FxFramework.Traces.TraceAccessRights) {
                    // Indents the per-property access traces under the class line written by the
                    // constructor.
                    System.Diagnostics.Trace.Indent();
                }
                foreach (FxClassPropertyInfo propertyInfo in this.ClassInfo.DBFields) {
                    FxPropertyAttribute attribute = propertyInfo.GetFxPropertyAttribute(ClassInfo);
                    FxAccessLevel propertyAccess = this.accessLevel & FxAccessLevel.UpdateAccess;
                    if (propertyInfo.Permissions != null) {
                        // A forced permission is OR'd in and can grant bits the class level lacks;
                        // otherwise it is AND'd and can only remove bits.
                        if (propertyInfo.FxPropertyAttribute.ForceAccessLevel) {
                            propertyAccess |= propertyInfo.Permissions.GetAccessLevelFor(this.Identity, propertyAccess, propertyInfo.FxPropertyAttribute.ForceAccessLevel);
                        } else {
                            propertyAccess &= propertyInfo.Permissions.GetAccessLevelFor(this.Identity, propertyAccess, propertyInfo.FxPropertyAttribute.ForceAccessLevel);
                        }
                    }
                    if (propertyInfo is FxClientClassPropertyInfo) {
                        ((FxClientClassPropertyInfo)propertyInfo).AccessLevel = propertyAccess;
                    }
                    System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceAccessRights , "Access rights for " + propertyInfo.Property.Name + ": " + propertyAccess.ToString());
                    // The read list takes properties that the identity can read and that have a
                    // setter.
                    if ((propertyAccess & FxAccessLevel.ReadAccess) != 0 && propertyInfo.Property.CanWrite) {
                        this.readProperties.Add(propertyInfo);
                    }
                    if (!propertyInfo.IsCollection) {
                        // Collections are never added to the write list; other properties need a
                        // getter, write access and either a table class or an attribute that marks
                        // them cloned.
                        if (this.ClassInfo.IsTable || attribute.Cloned) {
                            if ((propertyAccess & FxAccessLevel.WriteAccess) != 0 && propertyInfo.Property.CanRead) {
                                this.writeProperties.Add(propertyInfo);
                            }
                        }
                    }
                    // The Filter property of FxCondition is always filterable. Any other
                    // filterable property qualifies by read access or by being a key, id, type or
                    // version, so these stay usable in filters without read rights.
                    if (this.ClassInfo.ClassType == typeof(FxCondition) && propertyInfo.Property.Name == "Filter" ||
                            (propertyInfo.CanFilter &&
                            ((propertyAccess & FxAccessLevel.ReadAccess) != 0 || propertyInfo.IsKey || propertyInfo.IsId || propertyInfo.IsType || propertyInfo.IsVersion))
                        ) {
                        // Hashtable.Add throws if the name is already present, including names
                        // copied from the base table.
                        this.filterPropertiesByName.Add(propertyInfo.Property.Name, propertyInfo);
                        this.filterPropertiesByCreationOrder.Add(propertyInfo);
                    }
                }
                foreach (FxClassPropertyInfo propertyInfo in this.ClassInfo.PropertiesByCreationOrder) {
                    FxPropertyAttribute attribute = propertyInfo.GetFxPropertyAttribute(ClassInfo);
                    // An unset clone flag on the attribute defaults to whether the property is a
                    // database field or collection; a set flag decides alone.
                    if (attribute._Cloned == null ? propertyInfo.IsDBFieldOrCollection : attribute.Cloned) {
                        FxAccessLevel propertyAccess = this.accessLevel & FxAccessLevel.UpdateAccess;
                        if (propertyInfo.Permissions != null) {
                            if (propertyInfo.FxPropertyAttribute.ForceAccessLevel) {
                                propertyAccess |= propertyInfo.Permissions.GetAccessLevelFor(this.Identity, propertyAccess, propertyInfo.FxPropertyAttribute.ForceAccessLevel);
                            } else {
                                propertyAccess &= propertyInfo.Permissions.GetAccessLevelFor(this.Identity, propertyAccess, propertyInfo.FxPropertyAttribute.ForceAccessLevel);
                            }
                        }
                        if (propertyInfo is FxClientClassPropertyInfo) {
                            ((FxClientClassPropertyInfo)propertyInfo).AccessLevel = propertyAccess;
                        }
                        System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceAccessRights , "Access rights for " + propertyInfo.Property.Name + ": " + propertyAccess.ToString());
                        // Cloning needs some update right plus both a getter and a setter.
                        if ((propertyAccess & FxAccessLevel.UpdateAccess) != 0 && propertyInfo.Property.CanRead && propertyInfo.Property.CanWrite) {
                            this.cloneProperties.Add(propertyInfo);
                        }
                    }
                }
                if (FxFramework.Traces.TraceAccessRights) {
                    System.Diagnostics.Trace.Unindent();
                }
            }
        }
    }
}
