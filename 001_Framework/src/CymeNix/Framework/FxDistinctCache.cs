/*
 * Stores a list of values alongside the property name and filter it belongs to, stamped with the
 * local time of construction so a caller can judge its age; nothing in this class compares,
 * expires or refreshes an entry.
 */
using System;
using System.Collections;

namespace CymeNix.Framework
{
    internal class FxDistinctCache
    {
        DateTime createTime;
        string propertyName;
        FxFilter filter;
        ArrayList value;

        public FxDistinctCache(string propertyName, FxFilter filter, ArrayList value)
        {
            this.propertyName = propertyName;
            this.filter = filter;
            this.value = value;
            this.createTime = DateTime.Now;
        }

        internal DateTime CreateTime
        {
            get { return createTime; }
        }

        internal string PropertyName
        {
            get{return propertyName;}
        }

        internal FxFilter Filter
        {
            get { return filter; }
        }

        internal ArrayList Value
        {
            get { return value; }
        }
    }
}
