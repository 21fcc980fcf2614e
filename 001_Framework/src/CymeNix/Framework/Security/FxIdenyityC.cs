/*
 * Holds the identity a session acts as and answers permission and group checks. A null user, or
 * one whose Name is null, yields the system identity: it reports a localized system name, returns
 * null for Permissions, full access for any type, and true from CheckPermission and
 * CheckPermissions. Otherwise the constructor loads the user's group, collects the distinct
 * permission types granted to that group, and may add the programmer permission for
 * Administrators; later checks read only these cached values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CymeNix.Framework.Database;
using System.Diagnostics;

namespace CymeNix.Framework.Security
{
    [Serializable]
    public class FxIdentity
    {
        private ArrayList permissions = new ArrayList();
        private Hashtable objectAccessLevels = new Hashtable();
        private string userName;
        private string internalUserName;
        private FxReference currentGroup;
        private string currentGroupName;
        /// <summary>
        /// Read from the "AdministratorsAreProgrammers" switch in the application configuration; a
        /// BooleanSwitch is off unless configured.
        /// </summary>
        private static BooleanSwitch administratorsAreProgrammers = new BooleanSwitch("AdministratorsAreProgrammers", null);


        public string UserName
        {
            get
            {
                return IsSystem ? FxFramework.Framework.Translator.GetLocalizedString("!strGeneralUserSystem") : userName;
            }
        }

        public string InternalUserName
        {
            get
            {
                return internalUserName;
            }
        }

        internal bool IsSystem
        {
            get
            {
                return userName == null;
            }
        }

        internal ArrayList Permissions
        {
            get
            {
                return IsSystem ? null : permissions;
            }
        }

        /// <summary>
        /// Returns the stored level for the exact type, or FullAccess when there is no entry or the
        /// identity is system; base types and subclasses are not looked up.
        /// </summary>
        internal FxAccessLevel GetObjectAccessLevel(Type objectType)
        {
            FxAccessLevel accessLevel = FxAccessLevel.FullAccess;
            if (IsSystem == false)
            {
                object _accessLevel = objectAccessLevels[objectType];
                if (_accessLevel != null)
                {
                    accessLevel = (FxAccessLevel)_accessLevel;
                }
            }
            return accessLevel;
        }

        public static bool AdministratorsAreProgrammers
        { get { return administratorsAreProgrammers.Enabled; } }

        public FxReference CurrentGroup
        {
            get { return currentGroup; }
        }

        public string CurrentGroupName
        {
            get { return currentGroupName; }
        }

        public FxIdentity(FxSecurityUser fxUser)
        {
            if (fxUser != null)
            {
                userName = fxUser.Name;
                internalUserName = fxUser.InternalName;

            }

            // Keyed on userName, so a non-null fxUser whose Name is null also skips this block and
            // becomes system.
            if (IsSystem == false)
            {
                FxSecurityGroup group = (FxSecurityGroup)fxUser.Group.GetFullObject();
                this.currentGroup = group;
                this.currentGroupName = group.InternalName;
                IEnumerable relation =
                    FxFramework.Server.SecurityManager.SecurityGroupPermissions.SearchObjects("Group", FxOperator.IsEqualTo, group);
                if (relation != null)
                {
                    foreach (FxSecurityGroupPermission item in relation)
                    {
                        // Each group-permission row is resolved to its permission, and its type is
                        // added only once even if several rows grant it.
                        FxSecurityPermission permission =
                            (FxSecurityPermission)FxFramework.Server.SecurityManager.SecurityPermissions.SearchObject(item.Permission);
                        if (permissions.Contains(permission.PermissionType) == false)
                        {
                            permissions.Add(permission.PermissionType);
                        }
                    }
                }

                // Added without the duplicate check, so the type can appear twice if the group
                // already has it; CheckPermission still stops at the first match.
                if ((group.InternalName == DefaultGroup.Administrators.ToString()) && AdministratorsAreProgrammers)
                {
                    // Para hacer las pruebas en el visual studio se considera
                    // programador al administrador.
                    permissions.Add(typeof(CymeNix.Framework.FxProgrammerPermission));
                }
            }
        }

        public bool CheckPermission(Type tPermission)
        {
            bool checkResult = false;

            if (this.IsSystem == true)
            {
                checkResult = true;
            }
            else
            {

                // Compares Type objects exactly, so a permission type derived from tPermission
                // does not match.
                foreach (Type item in permissions)
                {
                    if (item == tPermission)
                    {
                        checkResult = true;
                        break;
                    }
                }
            }

            return checkResult;
        }

        /// <summary>
        /// Passes when any one of the types is held, not all of them; an empty list gives false for
        /// a non-system identity.
        /// </summary>
        public bool CheckPermissions(ArrayList tPermissions)
        {
            bool checkResult = false;

            if (this.IsSystem == true)
            {
                checkResult = true;
            }
            else
            {
                foreach (Type tPermission in tPermissions)
                {
                    if (this.CheckPermission(tPermission))
                    {
                        checkResult = true;
                        break;
                    }
                }
            }

            return checkResult;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison against the group's internal name; the system
        /// identity has no group name, so only a null argument matches it.
        /// </summary>
        public bool CheckGroup(string group)
        {
            return group == this.currentGroupName;
        }
    }
}
