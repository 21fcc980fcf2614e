using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
namespace CymeNix.Framework
{
    public class FxObjectCache : System.ComponentModel.Component
    {
        public FxObjectCache() : this(null) { }
        Dictionary<Type, FxObjectCacheTypeDictionary> objectCache = new Dictionary<Type, FxObjectCacheTypeDictionary>();
        private class FxObjectCacheTypeDictionary : Dictionary<int[], FxObjectCacheEntry>
        {
            public FxObjectCacheTypeDictionary() : base(new FxObjectCacheKeyArrayComparer()) { }
            private class FxObjectCacheKeyArrayComparer : IEqualityComparer<int[]>
            {
                #region IEqualityComparer Members
                public bool Equals(int[] x, int[] y)
                {
                    bool res = x.Length == y.Length;
                    if (res)
                    {
                        for (int i = 0; i < x.Length; i++)
                        {
                            if (x[i] != y[i])
                            {
                                res = false;
                                break;
                            }
                        }
                    }
                    return res;
                }

                public int GetHashCode(int[] obj)
                {
                    return obj[0].GetHashCode();
                }
                #endregion IEqualityComparer Members
            }

        }
        private class FxObjectCacheEntry
        {
            #region Internal state
            private Type type;
            private int[] keys;
            private WeakReference weakReference;
            private FxObject strongReference;
            private DateTime lastAccessTime;
            private Dictionary<string, object> initialPropertyValues;
            private bool keepAlways;
            internal int lockedCounter;
            static TimeSpan expireTime = TimeSpan.FromMinutes(1);
            static TimeSpan maxTimeInCache = TimeSpan.FromMinutes(15);
            [Conditional("DEBUG")]
            private void RecordPropertyValues()
            {
                FxObject _object = weakReference != null ? (FxObject)weakReference.Target : strongReference;
                if (_object == null)
                {
                    initialPropertyValues = null;
                }
                else
                {
                    if (FxFramework.Framework.Reflector != null)
                    {
                        initialPropertyValues = new Dictionary<string, object>();
                        Type topType = _object.GetType();
                        FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(topType);
                        do
                        {
                            foreach (FxClassPropertyInfo property in info.DBFields)
                            {
                                if (property.Type != FxPropertyType.FxCollection)
                                {
                                    object value = property.GetValue(_object);
                                    initialPropertyValues.Add(property.Property.Name, value);
                                }
                            }
                            info = info.BaseTableInfo;
                        } while (info != null);
                    }
                }
            }
            [Conditional("DEBUG")]
            private void CheckPropertyValues()
            {
                FxObject _object = weakReference != null ? (FxObject)weakReference.Target : strongReference;
                // The values are recorded by RecordPropertyValues, which nothing calls: without them there is nothing to
                // compare (the cache's cleaning, every 2 minutes, threw NullReferenceException here and ended the program)
                if (_object != null && initialPropertyValues != null)
                {
                    Type topType = _object.GetType();
                    FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(topType);
                    int x = 0;
                    do
                    {
                        foreach (FxClassPropertyInfo property in info.DBFields)
                        {
                            if (property.Type != FxPropertyType.FxCollection && !property.FxPropertyAttribute.Encrypted)
                            {
                                object currentV = property.GetValue(_object);
                                object initialV = initialPropertyValues[property.Property.Name];
                                bool found;
                                if (property.Property.PropertyType.IsArray)
                                {
                                    Array currentA = (Array)currentV;
                                    Array initialA = (Array)initialV;
                                    if (currentA != null && initialA != null)
                                    {
                                        found = currentA.Rank == initialA.Rank && currentA.Length == initialA.Length;
                                    }
                                    else
                                    {
                                        found = currentA == null && initialA == null;
                                    }
                                    if (found && currentA != null && initialA != null)
                                    {
                                        for (int i = 0; i < currentA.Length; i++)
                                        {
                                            if (!object.Equals(currentA.GetValue(i), initialA.GetValue(i)))
                                            {
                                                found = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    found = object.Equals(currentV, initialV);
                                }
                                x++;
                            } else if (property.FxPropertyAttribute.Encrypted)
                            {
                                x++;
                            }
                        }
                        info = info.BaseTableInfo;
                    } while (info != null);
                }
            }
            #endregion Internal state

            #region Public
            public FxObjectCacheEntry(Type type, int[] keys, FxObject entry)
            {
                Debug.Assert(type != null, "Cache entry type must not be null");
                this.type = type;
                Debug.Assert(keys != null, "Cache entry keys must not be null");
                this.keys = keys;
                if (entry != null)
                {
                    strongReference = entry;
                }
                lastAccessTime = DateTime.UtcNow;
            }
            public bool GetReference(out FxObject result)
            {
                bool retval = false;
                if (weakReference != null)
                {
                    strongReference = (FxObject)weakReference.Target;
                    weakReference = null;
                    result = strongReference;
                    retval = result != null;
                }
                else if (strongReference != null)
                {
                    result = strongReference;
                    retval = true;
                }
                else
                {
                    result = null;
                }
                return retval;
            }
            public void Access()
            {
                lastAccessTime = DateTime.UtcNow;
            }
            internal bool KeepAlways
            {
                get { return keepAlways; }
                set { keepAlways = value; }
            }
            internal bool IsLocked
            {
                get { return lockedCounter > 0; }
                set
                {
                    if (value)
                    {
                        lockedCounter = Math.Min(100, lockedCounter + 1);
                    }
                    else
                    {
                        lockedCounter = Math.Max(0, lockedCounter - 1);
                    }
                }
            }
            public bool KeepObjectInCache()
            {
                bool result = true;
                if (strongReference != null && !keepAlways)
                {
                    TimeSpan inactiveTime = DateTime.UtcNow - lastAccessTime;
                    if (inactiveTime >= expireTime)
                    {
                        weakReference = new WeakReference(strongReference);
                        strongReference = null;
                    }
#if !RELEASE
                    CheckPropertyValues();
#endif
                    result = true;
                }
                else if (weakReference != null)
                {
                    result = weakReference.IsAlive;
                    if (result && (!IsLocked && !keepAlways))
                    {
                        TimeSpan inactiveTime = DateTime.UtcNow - lastAccessTime;
                        if (inactiveTime >= maxTimeInCache)
                        {
                            result = false;
                        }
                    }
                }
                else if (!IsLocked && !keepAlways)
                {
                    TimeSpan inactiveTime = DateTime.UtcNow - lastAccessTime;
                    result = inactiveTime < expireTime;
                }
                return result;
            }
            public void Update(FxObject newObject)
            {
                FxObject oldObject = weakReference == null ? strongReference : (FxObject)weakReference.Target;
                bool discardNewObject = false;
                if (oldObject != null && newObject != null)
                {
                    if (object.ReferenceEquals(oldObject, newObject))
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                            "Discarding new object cache entry (" + newObject.ToString() + ") because it is already in cache", FxFramework.Framework.FrameworkCache.Name);
                        discardNewObject = true;
                    }
                    else
                    {
                        FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(oldObject.RealObjectType);
                        if (info.TopTableInfo.VersionProperty != null)
                        {
                            int oldObjectVersion = (int)info.TopTableInfo.VersionProperty.GetValue(oldObject);
                            int newObjectVersion = (int)info.TopTableInfo.VersionProperty.GetValue(newObject);
                            if ((newObjectVersion < oldObjectVersion && oldObjectVersion < Int32.MaxValue))
                            {
                                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                                    "Discarding new object cache entry (" + newObject.ToString() + ") because a newer version (" + oldObject.ToString() + ") is already in cache", FxFramework.Framework.FrameworkCache.Name);
                                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                                    "Object Deprecated: " + newObject.ToString(), FxFramework.Framework.FrameworkCache.Name);
                                discardNewObject = true;
                            }
                            else if (newObjectVersion == oldObjectVersion)
                            {
                                Type oldType = oldObject.GetType();
                                Type newType = newObject.GetType();
                                if (oldType.Equals(newType) || oldType.IsSubclassOf(newType))
                                {
                                    Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                                        "Discarding new object cache entry (" + newObject.ToString() + ") because the same version is already in cache: (" + oldObject.ToString() + ")", FxFramework.Framework.FrameworkCache.Name);
                                    discardNewObject = true;
                                }
                            }
                        }
                    }
                }
                if (!discardNewObject)
                {
                    if (oldObject == null || newObject == null || oldObject.GetType() != newObject.GetType())
                    {
                        if ((oldObject != null && newObject == null)
                            || (oldObject != null && !newObject.GetType().IsAssignableFrom(oldObject.GetType())))
                        {
                            oldObject.IsDeprecated = true;
                        }
                        strongReference = newObject;
                        weakReference = null;
                    }
                    else
                    {
                        // Exactly same type
                        Type topType = oldObject.GetType();
                        FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(topType);
                        oldObject.UnlockObject();
                        do
                        {
                            foreach (FxClassPropertyInfo property in info.DBFields)
                            {
                                if (property.Type != FxPropertyType.FxCollection)
                                {
                                    object value = property.GetValue(newObject);
                                    property.SetValue(oldObject, value);
                                }
                            }
                            info = info.BaseTableInfo;
                        } while (info != null);
                        oldObject.DiscardChanges();
                        oldObject.LockObject();
                        if (weakReference != null)
                        {
                            strongReference = oldObject;
                        }
                    }
                    weakReference = null;
                    Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Cache entry updated: " + ToString(), FxFramework.Framework.FrameworkCache.Name);
                }
                lastAccessTime = DateTime.UtcNow;
            }
            public override string ToString()
            {
                FxObject _object = weakReference != null ? (FxObject)weakReference.Target : strongReference;
                Type originalType = type;
                Type excerptType = _object == null ? null : _object.GetType();
                Type realType = _object == null ? null : _object.RealObjectType;
                if (excerptType == realType || excerptType == originalType) excerptType = null;
                if (realType == originalType) realType = null;
                System.Text.StringBuilder result = new System.Text.StringBuilder();
                if (weakReference != null)
                {
                    result.Append("Weak reference:  ");
                }
                else if (strongReference != null)
                {
                    result.Append("Strong reference:  ");
                }
                else
                {
                    result.Append("Deleted reference:  ");
                }
                result.Append(this.GetType().Name);
                result.Append(" (");
                bool signed = false;
                if (originalType != null)
                {
                    result.Append("Base: ");
                    result.Append(originalType.Name);
                    signed = true;
                }
                if (excerptType != null)
                {
                    if (signed) result.Append(", ");
                        result.Append("Excerpt: ");
                        result.Append(excerptType.Name);
                        signed = true;
                }
                if (realType != null)
                {
                    if (signed) result.Append(", ");
                    result.Append("Real: ");
                    result.Append(realType.Name);
                }
                for (int i = 0; i < keys.Length; i++)
                {
                    object obj = keys[i];
                    result.Append(", ");
                    result.Append(obj.ToString());

                }
                result.Append(", ");
                if (_object == null)
                {
                    result.Append("Deleted");
                }
                else if (strongReference != null)
                {
                    result.Append("Strong");
                }
                else
                {
                    result.Append("Weak");
                }
                TimeSpan inactiveTime = DateTime.UtcNow - lastAccessTime;
                result.Append(", ");
                result.Append(inactiveTime.ToString());
                result.Append(")");
                if (_object != null)
                {
                    result.Append(" - ");
                    result.Append(_object.ToString());
                }
                return result.ToString();
            }
            #endregion Public
        }

        #region Fields
        private string name;
        private bool isDisposed;
        private delegate void AddFxObjectDelegate(FxObject _object);
        #endregion Fields

        #region Constructors
        public FxObjectCache(System.ComponentModel.IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
            InitializeComponent();
            name = FxFramework.Framework.Name + " object cache";
            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                "Object cache created", name);
        }
        #endregion Constructors

        #region Properties
        public string Name
        {
            get { return name; }
        }
        #endregion Properties

        #region Public Methods
        public void LockObject(FxDBObject obj)
        {
            LockUnlockObject(obj, true);
        }

        public void UnlockObject(FxDBObject obj)
        {
            LockUnlockObject(obj, false);
        }
        private void LockUnlockObject(FxObject obj, bool lockObject)
        {
            Type objType = obj.GetType();
            Type realType = obj.RealObjectType;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            if (info.TopTableInfo != null)
            {
                Type topTableType = info.TopTableInfo.ClassType;
                object[] keys = obj.GetKeys();
                int[] keyArray = FxObject.KeyArrayToIntArray(keys);
                FxObjectCacheTypeDictionary objects;

                if (objectCache.TryGetValue(topTableType, out objects))
                {
                    FxObjectCacheEntry entry = null;
                    if (objects.TryGetValue(keyArray, out entry))
                    {
                        entry.IsLocked = lockObject;
                    }
                    else
                    {
                        if (lockObject)
                        {
                            Trace.WriteLine("ERROR: TRY TO LOCK OBJECT BUT IS NOT IN CACHE: " + obj.ToString());
                        }
                        else
                        {
                            Trace.WriteLine("ERROR: TRY TO UNLOCK OBJECT BUT IS NOT IN CACHE: " + obj.ToString());
                        }
                    }
                }
                else
                {
                    if (lockObject)
                    {
                        Trace.WriteLine("ERROR: TRY TO LOCK OBJECT BUT IS NOT IN CACHE: " + obj.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("ERROR: TRY TO UNLOCK OBJECT BUT IS NOT IN CACHE: " + obj.ToString());
                    }
                }
            }
        }
        private bool Get(Type topTableType, int[] keys, Type resultType, out FxObject resultObject)
        {
            bool r = false;
            resultObject = null;
            FxObjectCacheTypeDictionary objects;
            if (objectCache.TryGetValue(topTableType, out objects))
            {
                FxObjectCacheEntry entry = null;
                if (objects.TryGetValue(keys, out entry))
                {
                    if (!entry.GetReference(out resultObject))
                    {
                        objects.Remove(keys);
                    }
                    else
                    {
                        if (resultObject == null)
                        {
                            r = true;
                            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Deleted object cache hit " + entry.ToString(), name);
                        }
                        else if (resultType == null)
                        {
                            if (!resultObject.IsExcerpt)
                            {
                                r = true;
                                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Object cache hit " + entry.ToString(), name);
                            }
                            else
                            {
                                resultObject = null;
                                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Object cache excerpt ignored because full object is required" + entry.ToString(), name);
                            }
                        }
                        else if (resultType.IsAssignableFrom(resultObject.GetType()))
                        {
                            r = true;
                            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Object cache hit " + entry.ToString(), name);
                        }
                        else
                        {
                            resultObject = null;
                            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Object cache excerpt ignored because full object is required" + entry.ToString(), name);
                        }
                        if (r)
                        {
                            entry.Access();
                        }
                    }
                }
            }
            return r;
        }
        public bool GetFxObject(FxObject nonCacheObject, Type resultType, out FxObject resultObject)
        {
            Type realType = nonCacheObject.RealObjectType;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            bool ret = false;
            resultObject = null;
            if (info != null && info.TopTableInfo != null)
            {
                Type topTableType = info.TopTableInfo.ClassType;
                object[] keys = nonCacheObject.GetKeys();
                int[] keyArray = FxObject.KeyArrayToIntArray(keys);
                ret = Get(topTableType, keyArray, resultType, out resultObject);
            }
            return ret;
        }
        public bool GetFxObject(Type referenceType, object[] keys, Type resultType, out FxObject resultObject)
        {
            bool ret = false;
            resultObject = null;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(referenceType);
            if (info.TopTableInfo != null)
            {
                Type topTableType = info.TopTableInfo.ClassType;
                int[] keyArray = FxObject.KeyArrayToIntArray(keys);
                ret = Get(topTableType, keyArray, resultType, out resultObject);
            }
            return ret;
        }
        public bool GetFxObject(FxReference reference, Type resultType, out FxObject resultObject)
        {
            Type realType = reference.Type;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            Type topTableType = info.TopTableInfo.ClassType;
            object[] keys = reference.Keys;
            int[] keyArray = FxObject.KeyArrayToIntArray(keys);
            bool ret = Get(topTableType, keyArray, resultType, out resultObject);
            return ret;
        }
        public bool IsObjectInCache(FxObject _object)
        {
            FxObject result = null;
            bool ret = false;
            if (_object != null)
            {
                ret = GetFxObject(_object, _object.GetType(), out result);
            }
            return ret && result != null;
        }
        private void Add(Type topTableType, int[] keys, FxObject _object, bool keepAlways)
        {
            if (_object != null && _object.RealObjectType.Name == "SpvUnitGroup" && !_object.IsExcerpt)
            {
                Type t = _object.GetType();
                System.Reflection.PropertyInfo pi = t.GetProperty("Units");
                FxCollection col = (FxCollection)pi.GetValue(_object, null);
            }
            FxObjectCacheTypeDictionary objects;
            if (!objectCache.TryGetValue(topTableType, out objects))
            {
                objects = new FxObjectCacheTypeDictionary();
                objectCache.Add(topTableType, objects);
                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Object cache table created for " + topTableType.Name, name);
            }

            FxObjectCacheEntry entry = null;
            if (_object != null)
            {
                    if (objects.TryGetValue(keys, out entry))
                    {
                        entry.Update(_object);
                        entry.KeepAlways = entry.KeepAlways || keepAlways;
                    }
                    else
                    {
                        entry = new FxObjectCacheEntry(topTableType, keys, _object);
                        entry.KeepAlways = keepAlways;
                        objects.Add(keys, entry);
                        Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Adding object cache entry " + entry.ToString(), name);
                    }
            }
            else if (objects.TryGetValue(keys, out entry))
            {
                entry.Update(null);
            }
        }
        public void AddFxObject(FxObject _object)
        {
            Type realType = _object.RealObjectType;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            Type topTableType = info.TopTableInfo.ClassType;
            object[] keys = _object.GetKeys();
            int[] keyArray = FxObject.KeyArrayToIntArray(keys);
            Add(topTableType, keyArray, _object, false);
        }
        public void AddFxObject(FxObject _object, bool keepAlways)
        {
            Type realType = _object.RealObjectType;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            Type topTableType = info.TopTableInfo.ClassType;
            object[] keys = _object.GetKeys();
            int[] keyArray = FxObject.KeyArrayToIntArray(keys);
            Add(topTableType, keyArray, _object, keepAlways);
        }
        public void AddDeletedFxObject(FxReference reference)
        {
            Type realType = reference.Type;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            Type topTableType = info.TopTableInfo.ClassType;
            object[] keys = reference.Keys;
            int[] keyArray = FxObject.KeyArrayToIntArray(keys);
            Add(topTableType, keyArray, null, false);
        }
        public bool RemoveFxObject(FxObject obj)
        {
            bool isLocked = false;
            Type objType = obj.GetType();
            Type realType = obj.RealObjectType;
            FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(realType);
            if (info.TopTableInfo != null)
            {
                Type topTableType = info.TopTableInfo.ClassType;
                object[] keys = obj.GetKeys();
                int[] keyArray = FxObject.KeyArrayToIntArray(keys);
                FxObjectCacheTypeDictionary objects;
                if (objectCache.TryGetValue(topTableType, out objects))
                {
                    FxObjectCacheEntry entry = null;
                    if (objects.TryGetValue(keyArray, out entry))
                    {
                        isLocked = entry.IsLocked;
                        objectCache[topTableType].Remove(keyArray);
                    }

                }
            }
            return isLocked;
        }

        public void Clear()
        {
            try
            {
                Dictionary<Type, FxObjectCacheTypeDictionary>.KeyCollection tablekeys = objectCache.Keys;
                Type[] typeKeys = new Type[tablekeys.Count];
                tablekeys.CopyTo(typeKeys, 0);
                for (int n = 0; n < typeKeys.Length; n++)
                {
                    ICollection keys = objectCache[typeKeys[n]].Keys;
                    ArrayList list = new ArrayList(keys);
                    foreach (int[] objectKeys in list)
                    {
                        FxObject resultObject = null;
                        if (objectCache[typeKeys[n]][objectKeys].GetReference(out resultObject))
                        {
                            if (resultObject is IDisposable)
                            {
                                ((IDisposable)resultObject).Dispose();

                            }
                            else if (resultObject is ICacheDisposable)
                            {
                                ((ICacheDisposable)resultObject).DisposeCache();
                            }
                        }
                        objectCache[typeKeys[n]].Remove(objectKeys);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Error cleaning cache: " + exc.Message);
            }
            objectCache.Clear();
            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                    "Object cache cleared", name);
        }
        #endregion Public Methods

        #region Private Methods

        private void tmrClean_Tick(object sender, EventArgs e)
        {
            CleanObjectCache();
        }

        #region Clean object cache

        private void CleanObjectCache()
        {
            DateTime startTime = DateTime.Now;
            TimeSpan totalTime = TimeSpan.Zero;
            Dictionary<Type, FxObjectCacheTypeDictionary> objectsToClean = new Dictionary<Type, FxObjectCacheTypeDictionary>();
            Dictionary<Type, FxObjectCacheTypeDictionary>.KeyCollection tablekeys = objectCache.Keys;
            Type[] typeKeys = new Type[tablekeys.Count];
            tablekeys.CopyTo(typeKeys, 0);
            for (int t = 0; t < typeKeys.Length; t++)
            {
                Dictionary<int[], FxObjectCacheEntry>.KeyCollection objectkeys = objectCache[typeKeys[t]].Keys;
                ArrayList list = new ArrayList(objectkeys);
                foreach (int[] keys in list)
                {
                    if (objectCache[typeKeys[t]].ContainsKey(keys))
                    {
                        FxObjectCacheEntry entry = objectCache[typeKeys[t]][keys];
                        bool keepObject = entry.KeepObjectInCache();
                        if (!keepObject)
                        {
                            if (!objectsToClean.ContainsKey(typeKeys[t]))
                            {
                                FxObjectCacheTypeDictionary dictionary = new FxObjectCacheTypeDictionary();
                                objectsToClean.Add(typeKeys[t], dictionary);
                            }
                            objectsToClean[typeKeys[t]].Add(keys, entry);
                            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Removing collected object cache entry " + entry.ToString(), name);
                            totalTime = DateTime.Now - startTime;
                            if (totalTime.TotalMilliseconds > 100)
                            {
                                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Cancel check, too much time waiting 1");
                                break;
                            }
                        }
                    }

                }
                if (totalTime.TotalMilliseconds > 100)
                {
                    break;
                }
            }
            totalTime = TimeSpan.Zero;
            int contador = 0;
            DateTime beginCheck = DateTime.Now;
            foreach (KeyValuePair<Type, FxObjectCache.FxObjectCacheTypeDictionary> k in objectsToClean)
            {
                foreach (KeyValuePair<int[], FxObjectCache.FxObjectCacheEntry> l in k.Value)
                {
                    FxObject resultObject = null;
                    if (objectCache[k.Key][l.Key].GetReference(out resultObject))
                    {
                        if (resultObject is IDisposable)
                        {
                            ((IDisposable)resultObject).Dispose();

                        }
                        else if (resultObject is ICacheDisposable)
                        {
                            ((ICacheDisposable)resultObject).DisposeCache();
                        }
                    }
                    objectCache[k.Key].Remove(l.Key);
                    contador += 1;
                    Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Removing collected object cache entry " + l.Value.ToString(), name);
                    totalTime = DateTime.Now - beginCheck;
                    if (totalTime.TotalMilliseconds > 100)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo, "Cancel check, too much time waiting 2");
                        break;
                    }
                }
                if (totalTime.TotalMilliseconds > 100)
                {
                    break;
                }
            }
            TimeSpan timeCleanObjects = DateTime.Now - startTime;
            TimeSpan timeRemoveObjects = DateTime.Now - beginCheck;

            if (timeCleanObjects.TotalMilliseconds > 100 || timeRemoveObjects.TotalMilliseconds > 100)
            {
                if (FxFramework.IsClient)
                {
                    Trace.WriteLine("CLIENT: time used to check obsolete objects: " + timeCleanObjects.TotalMilliseconds + " milis");
                    Trace.WriteLine("CLIENT: objects removed: " + contador + ". In " + timeRemoveObjects.TotalMilliseconds + " milis");
                }
                else
                {
                    Trace.WriteLine("SERVER: time used to check obsolete objects: " + timeCleanObjects.TotalMilliseconds + " milis");
                    Trace.WriteLine("SERVER: objects removed: " + contador + ". In " + timeRemoveObjects.TotalMilliseconds + " milis");
                }
            }
            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                "Object cache clean", name);
        }
        #endregion Clean object cache
        #endregion Private Methods

        #region IDispose

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public new void Dispose()
        {
            if (!isDisposed)
            {
                Trace.WriteLine("Disposing of cache");
                try
                {
                    DisposeCache(true);
                    base.Dispose();
                }
                catch { }
                isDisposed = true;
            }
        }
        protected void DisposeCache(bool disposing)
        {
            if (disposing)
            {
                if (tmrClean != null)
                {
                    tmrClean.Enabled = false;
                }
                objectCache.Clear();
                Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                    "Object cache cleared fastly", name);

            }
        }

        protected override void Dispose(bool disposing)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceObjectCache.TraceInfo,
                "Object cache disposed", name);
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion IDispose

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer tmrClean;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrClean = new System.Windows.Forms.Timer(this.components);
            // 
            // tmrClean
            // 
            this.tmrClean.Interval = 120000;
            this.tmrClean.Tick += new System.EventHandler(this.tmrClean_Tick);
            this.tmrClean.Enabled = true;
            this.tmrClean.Start();
        }

        #endregion Component Designer generated code
    }
}
