using System;
using System.Collections;
using System.Runtime.Serialization;
namespace CymeNix.Framework.Database
{
	/// <summary>
	/// Pending inserts, updates and deletes for one save, serialized by hand through GetObjectData.
	/// Objects may carry their own nested commands, which Check, Begin and Rollback visit
	/// recursively.
	/// </summary>
	[Serializable]
	public class FxDatabaseCommand :ISerializable
	{	
		/// <summary>
		/// An array of inserted objects.
		/// </summary>
		private IList insertList;
		[FxPropertyAttribute(NoDB=true, NoUI=true)]
		internal IList InsertList
		{
			get
			{
				return insertList;
			}
		}

		/// <summary>
		/// An array of updated objects.
		/// </summary>
		private IList updateList;
		[FxPropertyAttribute(NoDB=true, NoUI=true)]
		internal IList UpdateList
		{
			get
			{
				return updateList;
			}
		}

		/// <summary>
		/// An array of deleted objects.
		/// </summary>
		private IList deleteList;
		[FxPropertyAttribute(NoDB=true, NoUI=true)]
		internal IList DeleteList
		{
			get
			{
				return deleteList;
			}
		}

        /// <summary>
        /// An array of versions of deleted objects.
        /// </summary>
        [NonSerialized]
        private IList deleteListVersions;
        /// <summary>
        /// Parallel to DeleteList: entry i is the version of the object behind DeleteList[i]. It is
        /// null when the object is not loaded or its class has no version property. GetObjectData
        /// writes it even though the field is marked NonSerialized.
        /// </summary>
        internal IList DeleteListVersions
        {
            get
            {
                return deleteListVersions;
            }
        }

		/// <summary>
		/// Inserts the object to insert list
		/// </summary>
		public void InsertObject(FxObject _object)
		{
			if (insertList == null)
			{
				insertList = new ArrayList();
			}

			insertList.Add(_object);
		}

		/// <summary>
		/// Updates inserts or update objcet to update list.
		/// </summary>
		/// <param name="originalObject">The original version of the object.</param>
		/// <param name="updatedObject">The updated version of the object.</param>
		/// <returns>
		/// True if updated version of object was already inserted.
		/// False if updated version of object hadn't to be inserted.
		/// </returns>
		public bool UpdateObject(FxObject originalObject, FxObject updatedObject)
		{
			// An object already pending insert stays an insert, and the result tells the caller
			// that the insert will carry the change.
			bool exists = false;

			if (updateList == null)
			{
				updateList = new ArrayList();
			}

			if (originalObject != null)
			{
				// Same instance: nothing is added to either list, and the result only reports
				// whether the object is pending insert.
				if (object.ReferenceEquals(originalObject,updatedObject))
				{
					exists = insertList != null && insertList.Contains(originalObject);
				}
				else if (insertList != null && insertList.Contains(originalObject))
				{
					// If the original object belonged to the insert list, then it will be deleted from it and the updated one will be inserted.
					insertList.Remove(originalObject);
					// Re-adding at the end moves the entry, and FxDatabaseCommandResult maps
					// server values to objects by position.
					insertList.Add(updatedObject);
					exists = true;
				}
				else if (updateList != null && updateList.Contains(originalObject))
				{
					updateList.Remove(originalObject);
					// Only the newest version stays queued for update, and exists stays false.
					updateList.Add(updatedObject);
				}
				else
				{
					updateList.Add(updatedObject);
				}
			}
			else
			{
				// Without an original there is no duplicate check, so repeated calls queue the
				// object repeatedly.
				updateList.Add(updatedObject);
			}
		
			return exists;
		}

		/// <summary>
		/// Deletes the object to delete list.
		/// </summary>
		/// <param name="objectReference">A reference to the object which must be deleted.</param>
		public void DeleteObject(FxReference objectReference)
		{
			if (deleteList == null)
			{
				deleteList = new ArrayList();
                // Created together with deleteList so both lists keep the same length.
                deleteListVersions = new ArrayList();
			}

			FxObject _object = objectReference.GetObject();
			// The object may not be loaded, in which case the reference's own Type is used.
			Type objType = _object!=null ? _object.RealObjectType : objectReference.Type;

			Reflection.FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(objType);
            object version = _object == null || classInfo.TopTableInfo.VersionProperty == null ? null : classInfo.TopTableInfo.VersionProperty.GetValue(_object);

			// An object still pending insert is only dropped; it was never stored, so no delete is
			// queued.
			if (insertList!=null && insertList.Contains(_object))// if the object have not yet been inserted, we remove it from the insert list.
			{
				insertList.Remove(_object); 
			}
			else if (updateList!=null && updateList.Contains(_object))// if the object was updated, we remove it from the update list.
			{
				// A delete replaces a pending update.
				updateList.Remove(_object); 
				deleteList.Add(objectReference);
                deleteListVersions.Add(version);
			}
			else 
			{ 
				deleteList.Add(objectReference);
                deleteListVersions.Add(version);
			}
		}

		/// <summary>
		/// Creates a new database command.
		/// </summary>
		public FxDatabaseCommand()
		{
		}

		/// <summary>
		/// Constructor para deserializar.
		/// </summary>
		/// <param name="info">Serialization data.</param>
		/// <param name="context">Serialization context.</param>
		public FxDatabaseCommand (SerializationInfo info, StreamingContext context)
		{
			// Arrays are fixed-size, so after deserialization Add or Remove on these lists throws
			// NotSupportedException. Empty lists arrive as null because GetObjectData writes null
			// for them.
			this.insertList = (FxObject[])info.GetValue("insertList", typeof(FxObject[]));
			this.updateList = (FxObject[])info.GetValue("updateList", typeof(FxObject[]));
			this.deleteList = (FxReference[])info.GetValue("deleteList", typeof(FxReference[]));
            this.deleteListVersions = (object[])info.GetValue("deleteListVersions", typeof(object[]));
		}


		/// <summary>
		/// Checks classInfo access for inserting and updating in the session for each command.
		/// </summary>
		/// <param name="session">The database session with which the update will be done.</param>
		internal void Check(FxSession session)
		{
			if (this.insertList!=null)
			{
				foreach (FxObject _object in insertList)
				{
					// Inserts need AddNewAccess on the object's own type. Nested commands are
					// checked with the same session.
					Reflection.FxClassSessionInfo classInfo = session.SessionReflector.GetClassSessionInfo(_object.GetType());

					if ((classInfo.AccessLevel & FxAccessLevel.AddNewAccess)!=FxAccessLevel.AddNewAccess)
						throw new FxException("!strExceptionAddNewDenied", new object[] {classInfo.ClassInfo.FxClassAttribute.CollectionName});

					if (_object.DatabaseCommand!=null)
						_object.DatabaseCommand.Check(session);
				}
			}

			if (this.updateList!=null)
			{
				foreach (FxObject _object in updateList)
				{
					Reflection.FxClassSessionInfo classInfo = session.SessionReflector.GetClassSessionInfo(_object.RealObjectType);
					
					// check if a no-update-access property has been modified.
					if ((classInfo.AccessLevel & FxAccessLevel.UpdateAccess)!=FxAccessLevel.UpdateAccess)
					{
						bool modifiedSomeone = true;

						if (classInfo.ClassInfo.BaseClasses != null)
						{
							FxObject cachedVersion = _object.GetCachedVersion();
							modifiedSomeone = false;

                            foreach (Reflection.FxClassInfo baseClassInfo in classInfo.ClassInfo.BaseClasses)
                            {
                                foreach (Reflection.FxClassPropertyInfo propertyInfo in baseClassInfo.PropertiesByName.Values)
                                {
                                    if (propertyInfo.IsDBField && !propertyInfo.FxPropertyAttribute.ForceAccessLevel)
                                    {
                                        bool getFromFile = true;
                                        // find comes back false when the override does not handle
                                        // the name; the value is then read through reflection.
                                        object newValue = _object.GetPropertyValue(propertyInfo.Property.Name, ref getFromFile);

                                        if (!getFromFile)
                                        {
                                            newValue = propertyInfo.GetValue(_object);
                                        }

                                        getFromFile = true;
                                        object oldValue = cachedVersion.GetPropertyValue(propertyInfo.Property.Name, ref getFromFile);

                                        if (!getFromFile)
                                        {
                                            oldValue = propertyInfo.GetValue(cachedVersion);
                                        }

                                        // Collections are always differents
                                        object anyValue = newValue != null ? newValue : oldValue;
                                        // Only values whose runtime type is exactly FxCollection
                                        // are skipped. Two nulls count as unchanged.
                                        if (anyValue != null
                                            && anyValue.GetType() != typeof(FxCollection) && !object.Equals(newValue, oldValue))
                                        {
                                            modifiedSomeone = true;
                                            break;
                                        }
                                    }
                                }

                                if (modifiedSomeone)
                                {
                                    break;
                                }
                            }
                        }

						if (modifiedSomeone)
						{
							throw new FxException("!strExceptionUpdateNewDenied", new object[] {classInfo.ClassInfo.FxClassAttribute.CollectionName});
						}
					}

					if (_object.DatabaseCommand!=null)
						_object.DatabaseCommand.Check(session);
				}
			}

			if (this.deleteList!=null)
			{
				foreach (FxReference reference in deleteList)
				{
					Reflection.FxClassSessionInfo classInfo = session.SessionReflector.GetClassSessionInfo(reference.Type);

					// Deletes are checked against UpdateAccess; there is no separate delete level
					// here.
					if ((classInfo.AccessLevel & FxAccessLevel.UpdateAccess)!=FxAccessLevel.UpdateAccess)
						throw new FxException("!strExceptionUpdateNewDenied", new object[] {classInfo.ClassInfo.FxClassAttribute.CollectionName});
				}
			}

		}

		/// <summary>
		/// Starts the update for each command,
		/// </summary>
		internal void Begin()
		{
			if (insertList != null)
			{
				for (int i=0; i<insertList.Count; i++)
				{
					FxObject _object = (FxObject) insertList[i];
					if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
					{
						// New rows start at version 0, the same value
						// FxDatabaseCommandResult.ApplyTo sets.
						_object.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, 0);
					}

					if (_object.DatabaseCommand != null)
						_object.DatabaseCommand.Begin();
				}
			}

			if (updateList != null)
			{
                // Indexed like updateList so Rollback can restore each version, so the list must
                // not change between Begin and Rollback. The version must be an int or the cast
                // throws InvalidCastException. Objects without a version property keep 0.
                this.updateListVersions = new int[updateList.Count];

				for (int i=0; i<updateList.Count; i++)
				{
					FxObject _object = (FxObject) updateList[i];

					if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
					{
                        this.updateListVersions[i] = (int)_object.ClassInfo.TopTableInfo.VersionProperty.GetValue(_object);
					}

					if (_object.DatabaseCommand != null)
						_object.DatabaseCommand.Begin();
				}
			}		
		}

        /// <summary>
        /// An array of original versions of updated objects.
        /// </summary>
        [NonSerialized]
        private int[] updateListVersions;

        internal int[] UpdateListVersions
        {
            get
            {
                return updateListVersions;
            }
        }

		/// <summary>
		/// Rollbacks changes in the command.
		/// </summary>
		internal void Rollback()
		{
			if (this.insertList != null)
			{
                for (int i=0; i<insertList.Count; i++)
				{
					FxObject _object = (FxObject) insertList[i];

					if (_object.ClassInfo.TopTableInfo.IdProperty != null)
					{
						// Id and version go back to -1 and the object is marked dirty again.
						// Deletes are not touched by Begin or Rollback.
						_object.ClassInfo.TopTableInfo.IdProperty.SetValue(_object, -1);
					}

                    if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
                    {
                        _object.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, -1);
                    }

                    _object.SetDirty();

                    if (_object.DatabaseCommand != null)
						_object.DatabaseCommand.Rollback();
				}
			}

            // Requires an earlier Begin, because updateListVersions is filled there and cleared at
            // the end of this block.
            if (this.updateList != null)
            {
                for (int i = 0; i < updateList.Count; i++)
                {
                    FxObject _object = (FxObject)updateList[i];

                    if (_object.ClassInfo.TopTableInfo.VersionProperty != null)
                    {
                        _object.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, this.updateListVersions[i]);
                    }

                    _object.SetDirty();

                    if (_object.DatabaseCommand != null)
                        _object.DatabaseCommand.Rollback();
                }

                this.updateListVersions = null;
            }
		}

		/// <summary>
		/// Serializa.
		/// </summary>
		/// <param name="info">Serialization data.</param>
		/// <param name="context">Serialization context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{	
			// IList has no typed ToArray, so the list is copied into an ArrayList first. An entry
			// that is not an FxObject throws InvalidCastException. Empty lists are written as
			// null.
			FxObject[] insert = ((insertList!=null) && (insertList.Count>0)) ? (FxObject[])new ArrayList(insertList).ToArray(typeof(FxObject)) : null;
			info.AddValue("insertList", insert, typeof(FxObject[]));

			FxObject[] update = (updateList!=null && updateList.Count>0) ? (FxObject[])new ArrayList(updateList).ToArray(typeof(FxObject)) : null;
			info.AddValue("updateList", update, typeof(FxObject[]));

			FxReference[] delete = (deleteList!=null && deleteList.Count>0) ? (FxReference[])new ArrayList(deleteList).ToArray(typeof(FxReference)) : null;
			info.AddValue("deleteList", delete, typeof(FxReference[]));

			// Written even when empty, unlike the three lists above.
			object[] deleteVersions = deleteListVersions == null ? null : new ArrayList(deleteListVersions).ToArray();
			info.AddValue("deleteListVersions", deleteVersions, typeof(object[]));
		}

        /// <summary>
        /// Returns true, if object exists in inserted list.
        /// </summary>
        /// <param name="_object">Obejct.</param>
        /// <returns>True, if object exists in inserted list.</returns>
        public bool IsObjectInserted(FxObject _object)
        {
            return insertList != null && insertList.Contains(_object);
        }

        /// <summary>
        /// Returns list of objects created on the server.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>List of objects.</returns>
        public IList GetInsertedObjectsOfType(Type type)
        {
            ArrayList ret = new ArrayList();
            if (insertList != null)
            {
                foreach (FxObject obj in insertList)
                {
                    // IsAssignableFrom also matches subclasses of type.
                    if (type.IsAssignableFrom(obj.GetType()))
                    {
                        ret.Add(obj);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns list of objects delete from the server.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>List of objects.</returns>
        public IList GetDeletedObjectsOfType(Type type)
        {
            ArrayList ret = new ArrayList();
            if (deleteList != null)
            {
                foreach (FxReference obj in deleteList)
                {
                    // Matches on the reference's declared Type, since the object may not be
                    // loaded.
                    if (type.IsAssignableFrom(obj.Type))
                    {
                        ret.Add(obj);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns list of objects update from the server.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>List of objects.</returns>
        public IList GetUpdatedObjectsOfType(Type type)
        {
            ArrayList ret = new ArrayList();
            if (updateList != null)
            {
                foreach (FxObject obj in updateList)
                {
                    if (type.IsAssignableFrom(obj.GetType()))
                    {
                        ret.Add(obj);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns true, if object exists in updated object list.
        /// </summary>
        /// <param name="_object">Object.</param>
        /// <returns>True, if object exists in updated object list.</returns>
        public bool IsObjectUpdated(FxObject _object)
        {
            return updateList != null && updateList.Contains(_object);
        }

        /// <summary>
        /// Returns true, if object exists in deleted object list.
        /// </summary>
        /// <param name="_object">Object.</param>
        /// <returns>True, if object exists in deleted list.</returns>
        public bool IsObjectDeleted(FxObject _object)
        {
            return deleteList != null && deleteList.Contains(_object);
        }
        /// <summary>
        /// Returns object count of inserted - deleted list.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>Number of inserted minus deleted objects of the type.</returns>
        public int GetObjectCountOfType(Type type)
        {
            // Net count of pending inserts minus deletes. Updates are ignored and the result can
            // be negative: 2 inserts and 3 deletes of the type give -1.
            int ret = 0;

            if (insertList != null)
            {
                foreach (FxObject obj in insertList)
                {
                    if (type.IsAssignableFrom(obj.GetType()))
                    {
                        ret++;
                    }
                }
            }

            if (deleteList != null)
            {
                foreach (FxReference obj in deleteList)
                {
                    if (type.IsAssignableFrom(obj.Type))
                    {
                        ret--;
                    }
                }
            }

            return ret;
        }
       
	}
}
