/*
 * Remote entry point that clients use to list users, open sessions and probe the server.
 * GetSession first moves itself onto the framework thread through Invoke. It then picks the
 * session's user by a name-and-password match, or by taking the first administrator in install
 * mode, or by checking the given password against that administrator. IsServerAlive makes the same
 * thread hop for its watchdog call, and a null lifetime lease keeps the object reachable while the
 * process runs.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using CymeNix.Framework.Security;

namespace CymeNix.Framework {
    public class FxValidator : MarshalByRefObject {
        public const string RepairingDB = "RepairingSpvVSDatabase";

        public string[] GetUserList() {
            ArrayList usersResults = new ArrayList();
            // A missing server, security manager or user collection means start-up is not
            // finished, so callers get a RemotingException asking them to retry.
            if (FxFramework.Server == null || FxFramework.Server.SecurityManager == null || FxFramework.Server.SecurityManager.SecurityUsers == null) {
                throw new RemotingException("The Supervisor Server does not answer yet. Please wait several seconds and try again");
            }
            foreach (FxSecurityUser user in FxFramework.Server.SecurityManager.SecurityUsers.Objects) {
                usersResults.Add(user.Name);
            }
            return (String[])usersResults.ToArray(typeof(String));
        }
        protected FxSecurityUser Validate(
            string userName,
            string password) {
            FxFilter userNameFilter = new FxFilter(typeof(FxSecurityUser));
            userNameFilter.AddCondition("Name", FxOperator.IsEqualTo, userName);
            userNameFilter.AddCondition("Password", FxOperator.IsEqualTo, password);
            // Only a user whose Name and Password both equal the given values matches; no match
            // throws FxValidationException instead of returning null.
            FxSecurityUser user = (FxSecurityUser)FxFramework.Server.SecurityManager.SecurityUsers.SearchObject(userNameFilter);
            if (user == null) {
                throw new FxValidationException();
            }
            return user;
        }
        protected FxSecurityUser GetAdminUser() {
            FxSecurityUser adminUser = null;
            // Unlike Validate, this reads a fresh collection through GetObjects rather than the
            // security manager's SecurityUsers, and takes the first user that reports being an
            // administrator.
            FxCollection users = new FxCollection(typeof(FxSecurityUser));
            users.GetObjects();
            foreach (FxSecurityUser user in users.Objects) {
                if (user.IsAdministratorUser()) {
                    adminUser = user;
                    break;
                }
            }
            if (adminUser == null) {
                throw new FxValidationException();
            }
            return adminUser;
        }
        public FxSession GetSession(Type sessionType, string user, string password, bool validatePassword) {
            if (FxFramework.Server.IsRepairingDB) {
                // The message begins with the same text as RepairingDB, followed by the repair
                // percentage.
                throw new RemotingException("RepairingSpvVSDatabase " + FxFramework.Server.RepairingPercent);
            }
            FxSession session;
            if (!FxFramework.Framework.IsFxThread) {
                // Off the framework thread the call re-enters itself through Invoke, so the repair
                // check runs again there and the branches below run only on the framework thread.
                session = (FxSession)FxFramework.Framework.Invoke(new GetSessionDelegate(GetSession), new object[] { sessionType, user, password, validatePassword });
            } else {
                if (validatePassword) {
                    session = FxFramework.Server.GetNewSession(sessionType, Validate(user, password));
                } else if (FxFramework.Server.InstallMode) {
                    session = FxFramework.Server.GetNewSession(sessionType, GetAdminUser());
                } else {
                    // Here the user argument is ignored: the password is checked against the first
                    // administrator's name.
                    session = FxFramework.Server.GetNewSession(sessionType, Validate(GetAdminUser().Name, password));
                }
            }
            return session;
        }
        private delegate FxSession GetSessionDelegate(Type sessionType, string user, string password, bool validatePassword);
        private delegate bool IsServerAliveDelegate(bool isWatchDog);
        public bool IsServerAlive(bool isWatchDog) {
            bool isAlive = true;
            // Without the watchdog flag the method answers true with no check; with it, any
            // exception from the thread hop or WatchDogCall is traced and turns into false.
            if (isWatchDog) {
                try {
                    if (!FxFramework.Framework.IsFxThread) {
                        isAlive = (bool)FxFramework.Framework.Invoke(new IsServerAliveDelegate(IsServerAlive), new object[] { isWatchDog });
                    } else {
                        FxFramework.Server.WatchDogCall();
                    }
                } catch (Exception ex) {
                    System.Diagnostics.Trace.WriteLine("Error checking server thread: " + ex.Message);
                    isAlive = false;

                }
            }
            return isAlive;
        }
        // Static methods cannot be called from remote process unless they have an infinite life time, so we have to cancel our life time in this point.
        public override object InitializeLifetimeService() {
            return null;
        }
    }
}
