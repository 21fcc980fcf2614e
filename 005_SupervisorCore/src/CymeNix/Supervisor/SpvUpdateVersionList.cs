/*
 * Serializable container for a set of SpvUpdateVersion entries, with a list version number and a
 * creation date.
 */
using System;
using System.Collections.Generic;

namespace CymeNix.Supervisor {
    [Serializable()]
    public class SpvUpdateVersionList {
        /// <summary>
        /// Defaults to -1 until a version is assigned.
        /// </summary>
        int version = -1;
        public int Version {
            get { return version; }
            set { version = value; }
        }
        DateTime creationDate;
        public DateTime CreationDate {
            get { return creationDate; }
            set { creationDate = value; }
        }
       
        List<SpvUpdateVersion> updateVersionList;
        /// <summary>
        /// There is no setter. The list is created on first read, and callers add to or clear the
        /// returned instance. A deserialized object whose list field was null gets a fresh empty
        /// list on first read.
        /// </summary>
        public List<SpvUpdateVersion> UpdateVersionList {
            get {
                if (updateVersionList == null) {
                    updateVersionList = new List<SpvUpdateVersion>(); 
                }
                return updateVersionList; 
            }
        }
    }
}
