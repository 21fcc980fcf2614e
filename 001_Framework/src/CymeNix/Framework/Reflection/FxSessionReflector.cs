/*
 * Caches one FxServerClassSessionInfo per FxClassInfo for a server session, created lazily and
 * keyed in a Hashtable. The identity passed at creation is remembered, so later lookups by class
 * or by Type can create missing entries without being given one.
 */
using System;
using System.Collections;
using CymeNix.Framework.Security;

namespace CymeNix.Framework.Reflection {
    /// <summary>
    /// Informacion de las clases del framework para una sesion del servidor (accesos segun la identidad de la sesion).
    /// </summary>
    public class FxSessionReflector {
        private Hashtable classSessionInfos = new Hashtable();
        private FxIdentity identity;

        /// <summary>
        /// Runs under the table's lock, so two threads asking for the same class get the same
        /// instance; each call also replaces the remembered identity.
        /// </summary>
        internal FxServerClassSessionInfo CreateClassSessionInfo(FxClassInfo classInfo, FxIdentity identity) {
            lock (this.classSessionInfos) {
                this.identity = identity;
                FxServerClassSessionInfo info = (FxServerClassSessionInfo)this.classSessionInfos[classInfo];
                if (info == null) {
                    info = new FxServerClassSessionInfo(this, classInfo, identity);
                    this.classSessionInfos[classInfo] = info;
                }
                return info;
            }
        }

        public FxServerClassSessionInfo GetClassSessionInfo(FxClassInfo classInfo) {
            FxServerClassSessionInfo info = (FxServerClassSessionInfo)this.classSessionInfos[classInfo];
            // A read without the lock serves the cached case; on a miss the locked creation checks
            // again before adding, so no duplicate entry is made.
            return info ?? this.CreateClassSessionInfo(classInfo, this.identity);
        }

        public FxServerClassSessionInfo GetClassSessionInfo(Type type) {
            // Resolves the Type through the framework's global reflector before the cache lookup.
            return this.GetClassSessionInfo(FxFramework.Framework.Reflector.GetClassInfo(type));
        }
    }
}
