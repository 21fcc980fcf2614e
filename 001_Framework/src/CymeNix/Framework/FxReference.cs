using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text;
using CymeNix.Framework.Events;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework
{
	/// <summary>
	/// Reference represents object reference.<br/>
	/// Reference class does not contain referenced object.<br/>
	/// Reference represents a link to any (persist or non-persist) object<br/>
	/// Framework object never contains the object of such a Reference,<br/>
	/// because Reference is a lazy object link<br/>
	/// (getting referenced object will take significant time).<br/>
	/// <example>Usage:
	/// <code>
	/// FxReference reference = new FxReference(typeof(Hero), 5);
	/// Hero referenced = (Hero)reference.GetObject(); // (mark) Here is Hero with id=5.
	/// if (referenced != null)
	///     reference = new FxReference(referenced, null); // (mark) The same as new FxReference(typeof(Hero), 5);
	/// reference = new FxReference(typeof(Paladin), 6);
	/// referenced = (Hero)reference.GetObject(); // (mark) Here is Paladin with id=6, but typeof(referenced) is Hero (not Paladin).
	/// int key = referenced.GetKey(); // (mark) Here is 6, but referenced is Hero instance!
	/// if (referenced != null)
	///     reference = new FxReference(referenced, null); // (mark) The same as new FxReference(typeof(Hero), 6);
	/// </code>
	/// </example>
	/// </summary>
	[Serializable]
	public class FxReference: ISerializable
	{
		[NonSerialized] // non-serialized argument: provide serialization through GetObjectData and ctor
		private FxObject referencedObject;
		private System.Type type;
		private object[] keys;

		/// <summary>
		/// Reading this property drops a held object once it is persistent and not new, keeping
		/// only its keys. Any read, including from Equals, GetHashCode, ToString or serialization,
		/// can therefore change ContainsObject.
		/// </summary>
		[FxProperty(NoDB = true, NoUI = true)]
		internal FxObject ReferencedObject
		{
			get
			{
				if (referencedObject != null && referencedObject.IsPersistent && !referencedObject.IsNew)
				{
					object[] rkeys = referencedObject.GetKeys();
					keys = rkeys;
					referencedObject = null;
				}
				return referencedObject;
			}
		}
		internal bool ContainsObject
		{
			get{return referencedObject != null;}
		}
		/// <summary>Gets type of referenced object.</summary>
		public System.Type Type
		{
			get{return type;}
		}

		/// <summary>
		/// Compares the Reference with an object.<br/>
		/// </summary>
		/// <param name="obj">
		/// If there is not referenced object (i.e. GetObject(false) returns null),
		/// and if you provide FxObject to comparison method,
		/// the method returns true when the main type of the object is the same,
		/// and there is the same id in GetKeys result.<br/>
		/// It means that result true when new FxReference(typeof(Hero), 5) is compared to FxObject=Hero.Load(5)<br/>
		/// If FxReference has referenced object, comparison method compares referenced object to the another FxObject.<br/>
		/// FxReference also can compare to another FxReference.
		/// </param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool result = base.Equals (obj);
			if (!result && obj != null)
			{
				// Deleted objects count as absent, so the comparison falls back to type and keys.
				FxObject objFCO = ReferencedObject;
				if (objFCO != null && objFCO.Deleted) objFCO = null;
				FxObject objObj = obj as FxObject;
				FxReference objFR = null;
				if (objObj == null)
				{
					objFR = obj as FxReference;
					if (objFR != null)
					{
						objObj = objFR.ReferencedObject;
						if (objObj != null && objObj.Deleted) objObj = null;
					}
				}
				// Arguments that are neither FxObject nor FxReference stay unequal unless
				// base.Equals matched.
				if (objObj != null || objFR != null)
				{
					// When only this side holds an object, the other reference compares itself to
					// it; objFR cannot be null there because obj was not an FxObject.
					if (objFCO != null && objObj != null)
						result = objFCO.Equals(objObj);
					else if (objFCO != null)
						result = objFR.Equals(objFCO);
					else if (objObj != null)
					{
						// The object's top table class must be a base of this type, and this type
						// a base of its real type; a reference without keys never equals an
						// object.
						if (objObj.IsPersistent && keys.Length > 0 && objObj.TopTableTypeInfo.ClassType.IsAssignableFrom(type) &&
							type.IsAssignableFrom(objObj.RealObjectType))
						{
							object[] rKeys = objObj.GetKeys();
							if (keys.Length == rKeys.Length) 
							{
								// Keys are compared one by one, in order, after conversion to int.
								int[] keysArray = FxObject.KeyArrayToIntArray(keys);
								int[] rKeysArray = FxObject.KeyArrayToIntArray(rKeys);
								result = true;
								for (int i=0; i<keysArray.Length; i++)
								{
									if (keysArray[i] != rKeysArray[i])
									{
										result = false;
										break;
									}
								}
							}
						}
					}
					else
					{
						// Two bare references are equal when their classes share a top table and
						// the keys match, so a reference typed Paladin equals one typed Hero with
						// the same id.
						FxClassInfo ci1 = FxFramework.Framework.Reflector.GetClassInfo(type);
						FxClassInfo ci2 = FxFramework.Framework.Reflector.GetClassInfo(objFR.type);
						if (ci1.TopTableInfo == ci2.TopTableInfo && keys.Length == objFR.keys.Length)
						{
							int[] thisKeys = FxObject.KeyArrayToIntArray(keys);
							int[] refKeys = FxObject.KeyArrayToIntArray(objFR.keys);
							result = true;
							for (int i=0; i<thisKeys.Length; i++)
							{
								if (thisKeys[i] != refKeys[i])
								{
									result = false;
									break;
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Overrides object's GetHashCode.<br/>
		/// Returns GetHashCode of referenced object if the reference has the object.<br/>
		/// Otherwise returns hash code computed by TopTableInfo.ClassName and keys.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			int result;
			// Reading ReferencedObject first drops a saved object, so saved targets hash by type
			// and keys.
			if (this.ReferencedObject != null && !referencedObject.Deleted)
				result = referencedObject.GetHashCode();
			else
			{
				// Hashes the top table type name plus hex keys: for Hero with keys {5, 26} the
				// string is Hero's full name followed by "#5#1a", so Hero and Paladin references
				// with the same id hash alike.
				FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(type);
				Type topType = (ci.TopTableInfo == null ? type : ci.TopTableInfo.ClassType);
				int[] intKeys = FxObject.KeyArrayToIntArray(keys);
				StringBuilder sb = new StringBuilder();
				sb.Append(topType.FullName);
				foreach (int key in intKeys)
				{
					sb.Append("#"+key.ToString("x"));
				}
				result = sb.ToString().GetHashCode();
			}
			return result;
		}

		/// <summary>
		/// This method provides string representation of the Reference.<br/>
		/// It is used by debugger of FxObjectCollection in user mode.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			Type theType = type;
			FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(theType);
			Type theBaseType = (ci.TopTableInfo == null ? null : ci.TopTableInfo.ClassType);
			Type theRealType = this.ReferencedObject == null ? null : this.referencedObject.RealObjectType;
			// Type names are left out when redundant: the reference type if it equals the real or
			// base type, the real type if it equals the base type.
			if (theType == theRealType || theType == theBaseType)
				theType = null;
			if (theRealType == theBaseType)
				theRealType = null;
			StringBuilder sb = new StringBuilder();
			sb.Append(this.GetType().Name);
			sb.Append(" (");
			bool needComma = false;
			if (theBaseType != null)
			{
				sb.Append("Base: ");
				sb.Append(theBaseType.Name);
				needComma = true;
			}
			if (theType != null)
			{
				if (needComma)
					sb.Append(", ");
				sb.Append("Reference: ");
				sb.Append(theType.Name);
				needComma = true;
			}
			if (theRealType != null)
			{
				if (needComma)
					sb.Append(", ");
				sb.Append("Real: ");
				sb.Append(theRealType.Name);
			}
			for (int i=0; i<keys.Length; i++)
			{
				object key = keys[i];
				sb.Append(", ");
				sb.Append(key.ToString());
			}
			sb.Append(")");
			if (referencedObject != null)
			{
				sb.Append(" - ");
				sb.Append(referencedObject.ToString());
			}
			return sb.ToString();
		}

		public int GetKey()
		{
			// -1 when there are no keys; the first key must be a boxed int or the cast throws.
			int result = -1;
			if (keys != null)
				if (keys.Length > 0)
					result = (int)keys[0];
			return result;
		}

		/// <summary>
		/// Returns id of the referenced object.<br/>
		/// </summary>
		public int Key
		{
			get
			{
				int result;
				// Unlike GetKey, this throws when no object is held and keys is empty; a held
				// object must be an FxDBObject.
				if (this.ReferencedObject != null)
					result = ((FxDBObject)this.referencedObject).Id;
				else
					result = (int)keys[0];
				return result;
			}
		}

		internal object[] Keys
		{
			get{return keys;}
		}

		/// <summary>
		/// Creates Reference to FxDBObject.<br/>
		/// Other FxObjects cannot be referenced using this constructor overload.
		/// </summary>
		/// <param name="type">Type referenced object (the main type of referenced FxDBObject).</param>
		/// <param name="key">Id of referenced FxDBObject.</param>
		public FxReference(System.Type type, int key) : this(type, new object[] {key}) {}

		public FxReference(System.Type type, object[] keys)
		{
			this.type = type;
			this.keys = keys;
		}
		public FxReference(FxObject target) : this(target.RealObjectType, target.GetKeys())
		{
			// Only non-DB objects, edit clones and new objects are held; a saved DB object is kept
			// as type and keys and loaded on demand.
			FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(type);
			bool isDBObject = ci.TopTableInfo != null;
			if (!isDBObject || target.IsEditClone || target.IsNew)
				referencedObject = target;
		}
		public FxObject GetExcerpt(System.Type excerptType)
		{
			FxObject result;
			// A held object is returned as is, whatever excerptType asks for.
			if (ReferencedObject != null)
				result = referencedObject;
			else if (FxFramework.IsServer)
				result = FxFramework.Server.FrameworkSession.SelectObject(type, keys, excerptType);
			else
				result = FxFramework.Client.SelectObject(type, keys, excerptType);
			// Remembers the type actually returned so GetObject can ask for it again.
			if (result == null)
				lastExcerptType = null;
			else
				lastExcerptType = result.GetType();
			return result;
		}

		public FxObject GetFullObject()
		{
			return GetExcerpt(null);
		}
		public FxDBObject GetDBObject()
		{
			if (! type.IsSubclassOf(typeof(FxDBObject)))
				return null;
			return (FxDBObject)GetExcerpt(typeof(FxDBObject));
		}
		private Type lastExcerptType = null;
		/// <summary>This overload can load better object.</summary>
		/// <returns></returns>
		public FxObject GetObject()
		{
			System.Type rightType;
			// Reuse the last loaded type only while it is still assignable to the reference type;
			// otherwise load as the top table class.
			if (lastExcerptType != null && type.IsAssignableFrom(lastExcerptType))
				rightType = lastExcerptType;
			else
			{
				FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(type);
				rightType = ci.TopTableInfo == null ? type : ci.TopTableInfo.ClassType;
			}
			return GetExcerpt(rightType);
		}

		public FxObject GetEditClone()
		{
			FxObject result = null;
			FxObject fObj = GetFullObject();
			if (fObj != null)
				result = fObj.GetEditClone();
			return result;
		}

		#region ISerializable Members
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("type", type);
			info.AddValue("keys", keys);
			// Read through the property, so a saved object is dropped and only type and keys are
			// serialized.
			info.AddValue("ReferencedObject", ReferencedObject);
		}
		#endregion
		#region ISerializable Constructor

		private FxReference(SerializationInfo info, StreamingContext context)
		{
			type = (System.Type)info.GetValue("type", typeof(System.Type));
			keys = (object[])info.GetValue("keys", typeof(object[]));
			referencedObject = (FxObject)info.GetValue("ReferencedObject", typeof(FxObject));
		}
		#endregion

		#region RecordChanged events handling
		public event FxRecordUpdatedEventHandler RecordDeleted
		{
			add
			{
				// Handlers are registered with the framework keyed on this reference, not stored
				// in the instance.
				FxFramework.Framework.AddEventListener
					(FxDBOperation.RecordDeleted, this, value, null);
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener
					(FxDBOperation.RecordDeleted, this, value, null);
			}
		}
		public event FxRecordUpdatedEventHandler RecordUpdated
		{
			add
			{
				FxFramework.Framework.AddEventListener
					(FxDBOperation.RecordUpdated, this, value, null);
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener
					(FxDBOperation.RecordUpdated, this, value, null);
			}
		}
		#endregion

		///<summary>
		/// Deletes the referenced object.
		///</summary>
		public void Delete()
		{
			Delete(true);
		}
		///<summary>
		/// Deletes the referenced object.
		///</summary>
		public void Delete(bool checkVersion)
		{
			FxObject fxObject = GetObject();
			if (fxObject != null)
			{
				fxObject.Delete();
			}
		}
	}
}
