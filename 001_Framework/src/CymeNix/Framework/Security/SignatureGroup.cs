/*
 * Stores one persisted link between a security group and a user, keyed on both references, and
 * provides static helpers that seed default groups, users and group permissions. AssertExistence
 * makes sure the named group exists. It then may ensure the user and each listed permission type
 * except FxProgrammerPermission. It reads and sets the static FxSecurityUser.adminUserJustCreated
 * flag, so the order in which groups and users are seeded changes the outcome. Both serialization
 * and by-name property access go through the Group and User references, and any other name is
 * passed to the base class.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security
{
	[Serializable]
	[FxClass (TableName="SecurityGroupsUsers", MatrixView=View.Details, MatrixCommands=FxMatrixCommands.None)]
	public class FxSecurityGroupUser : FxObject
	{
		public static void AssertExistence (DefaultGroup groupInternalName, DefaultUsers userInternalName, IEnumerable permissions)
		{
			bool created = false;
			bool permissionsChanged = false;
			FxSecurityGroup group = FxSecurityGroup.AssertExistence (groupInternalName,
																   FxTranslator.LocalizablePrefix + "Group" + groupInternalName,
																	FxTranslator.LocalizablePrefix + "Group" + groupInternalName + "Description", ref created);
			if (group != null) {
				// This reduces to "flag set or user is Administrator". Before the administrator
				// exists, a call for any other user skips the user step but still ensures the
				// group's permissions.
				if (FxSecurityUser.adminUserJustCreated || ! FxSecurityUser.adminUserJustCreated && userInternalName == DefaultUsers.Administrator) {
					FxSecurityUser.AssertExistence (userInternalName, groupInternalName,
					                                FxTranslator.LocalizablePrefix + "User" + userInternalName,
					                                                               FxTranslator.LocalizablePrefix + "User" + userInternalName + "Description", null, ref permissionsChanged);
					// The flag turns on only when ensuring the Administrator reports a change.
					// Later calls for non-admin users then create those users too.
					if (permissionsChanged && userInternalName == DefaultUsers.Administrator)
						FxSecurityUser.adminUserJustCreated = true;
				}
				if (permissions != null) {
					foreach (Type permission in permissions){
						if (permission != typeof (FxProgrammerPermission))
							FxSecurityGroupPermission.AssertExistence (group, permission);
					}
				}
			} else if (userInternalName == DefaultUsers.Misarel)
				FxSecurityUser.AssertExistence (userInternalName, groupInternalName, FxTranslator.LocalizablePrefix + "User" + userInternalName,
				                                FxTranslator.LocalizablePrefix + "User" + userInternalName + "Description", null, ref permissionsChanged);
		}
		
		public static void AssertExistence (DefaultGroup groupInternalName, DefaultUsers userInternalName, params Type[] permissions)
		{
			// The cast to IEnumerable picks the other overload, so this forwards instead of
			// calling itself.
			AssertExistence (groupInternalName, userInternalName, (IEnumerable) permissions);
		}
		
		public FxSecurityGroupUser () {}
		
		internal FxSecurityGroupUser (FxReference group, FxReference user)
		{
			this.group = group;
			this.user = user;
		}

		public override void GetObjectData (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);
			// The key names "Group" and "User" must match the ones read back in the serialization
			// constructor.
			info.AddValue ("Group", Group, typeof (FxReference));
			info.AddValue ("User", User, typeof (FxReference));
		}

		public FxSecurityGroupUser (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
			if (info != null) {
				Group = info.GetValue ("Group", typeof (FxReference)) as FxReference;
				User = info.GetValue ("User", typeof (FxReference)) as FxReference;
			}
			// This runs even when info is null, so the base class's post-deserialization step is
			// never skipped.
			AfterSerializeConstructor (info, typeof (FxSecurityGroupUser));
		}
		
		FxReference group;
		[FxProperty (ReferencedClass=typeof (FxSecurityGroup), Key=true)]
		internal FxReference Group
		{
			get { return group; }
			set { 
				// object.Equals treats null-to-null as equal, so only a real change marks the
				// record dirty.
				if (! object.Equals (group, value)) {
					group = value; 
					SetDirty ();
				}
			}
		}
		
		FxReference user;
		[FxProperty (ReferencedClass=typeof (FxSecurityUser), Cascade=FxReferenceCascadeType.CascadeInJet, Key=true)]
		internal FxReference User
		{
			get { return user; }
			set { 
				if (! object.Equals (user, value)) {
					user = value; 
					SetDirty ();
				}
			}
		}
		
		public override object GetPropertyValue (string property, ref bool find)
		{
			// find starts true and is cleared for unknown names, which are then looked up in the
			// base class.
			find = true;
			object result = null;
			switch (property) {
				case "Group":
					result = Group;
					break;
				case "User":
					result = User;
					break;
				default:
					find = false;
					break;
			}
			if (! find)
				result = base.GetPropertyValue (property, ref find);
			return result;
		}

		public override bool SetPropertyValue (string property, object value)
		{
			bool result = true;
			switch (property) {
				case "Group":
					// A non-null value that is not an FxReference makes this cast throw instead of
					// returning false.
					Group = (FxReference) value;
					break;
				case "User":
					User = (FxReference) value;
					break;
				default:
					result = false;
					break;
			}
			if (! result)
				result = base.SetPropertyValue (property, value);
			return result;
		}
		
	}
}
