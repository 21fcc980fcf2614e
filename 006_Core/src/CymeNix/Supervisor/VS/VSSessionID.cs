/*
 * Logs a user into a server by challenge and response, then downloads that user's permission list
 * as XML, all through one asynchronous chain. BeginGet asks for the challenge. Get2 ends that
 * request, hashes the password with the challenge and posts the login. Get3 stores the returned
 * session id and requests the permissions page with it as the cookie. EndGet rethrows any stored
 * failure or turns the XML into an SpvPermissionsInfo. Each stage leaves its inner IAsyncResult on
 * the shared AsyncGetState for the next stage to end, while LastError and session_cookie live on
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CymeNix.Framework;
using System.Net;
using System.IO;
using System.Xml ;
using System.Xml.Serialization;
using CymeNix.Supervisor.VS.Xml ;
using CymeNix.Supervisor;
using System.Diagnostics;

namespace CymeNix.Supervisor.VS
{
    /// <summary>
    /// Servei per a obtenir el SessionID de l'aplicació VS-Viewer.
    /// </summary>
    public class VSSessionID
	{
		/// <summary>
		/// Server-relative pages used in this order: challenge, login, then permissions.
		/// </summary>
		string cteChallenge_Page = "/cgi-bin/slogin/script_challenge.py";
		string cteLogin_Page = "/cgi-bin/slogin/script_login.py";
		string ctePermissions_Page = "/webservices/info/get_users_permissions";

        /// <summary>
        /// Retorna l'últim error que s'ha produït.
        /// </summary>
        public string LastError ;

		public VSSessionID ()
		{ 
			LastError = "" ;
		}

		/// <summary>
		/// obtenir un challenge del servidor d'aplicacions.
		/// </summary>
		/// <param name="server">Servidor</param>
		/// <returns>El challenge</returns>
		private string GetChallenge (string server)
		{
			// Synchronous form: starts the request without a callback and ends it straight away.
			IAsyncResult ar = this.BeginGetChallenge(server, null, null);
			string s = this.EndGetChallenge(ar);
			return s;
		}
		/// <summary>
		/// Async implementation of GetChallenge.
		/// </summary>
		private IAsyncResult BeginGetChallenge (string server, AsyncCallback userCallback, object userState)
		{
			// The returned state doubles as the IAsyncResult, and EndGetChallenge casts it back to
			// reach the request and its inner result.
			AsyncGetChallengeState asyncState = new AsyncGetChallengeState ();
			asyncState.userCallback = userCallback ;
			asyncState.userState = userState ;
			asyncState.request = new FxHttpZipRequest (server, cteChallenge_Page, "");
			asyncState.request.Accept ="text/plain";
			asyncState.asyncResult = asyncState.request.BeginRequest(15000 , true , null, asyncState.AsyncCallback, asyncState);
			return asyncState ;
		}
		public string EndGetChallenge (IAsyncResult result)
		{
			// Only the object returned by BeginGetChallenge passes this cast.
			AsyncGetChallengeState asyncState = (AsyncGetChallengeState) result ;
			string sTemp = (string)asyncState.request.EndRequest(asyncState.asyncResult , null) ;

			//s'ha enviat resposta i caldrà "parsejar-la" 
			string sChallenge = "" ;
			// The capture runs from after "Challenge:" and one whitespace to the line end, because
			// . does not match a newline; the line "Challenge: 4711\r" yields "4711" once Trim
			// drops the carriage return.
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex (@"Challenge:\s(?<challenge>.+)");
			System.Text.RegularExpressions.Match m = regex.Match (sTemp);
			if (m.Success)
			{
				// Groups[1] is the named challenge group, as the pattern has no unnamed groups.
				sChallenge = m.Groups[1].ToString().Trim();
			}
			else 
			{
				// On no match the method returns an empty string and leaves the reason in
				// LastError, which Get2 turns into an exception.
				LastError = "The server has not given back the challenge number.";
			}
			return sChallenge ;
		}

		/// <summary>
		/// Reply is the lowercase hex SHA-1 of the challenge text followed by the lowercase hex
		/// SHA-1 of the password, so only this derived key reaches the login page.
		/// </summary>
		private string GetUserKey (string pass , string challenge)
		{
			System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider ();

			// A null password is hashed as the empty string instead of failing.
			if (pass == null) 
				pass = String.Empty; 
			byte[] datapass = Encoding.ASCII.GetBytes (pass);
			byte[] hashpass = sha1.ComputeHash (datapass);
			string hashpassKey  = "";

			for (int n=0 ; n<hashpass.Length; n++)
			{
				// "x2" gives two lowercase hex digits per byte, so the 20-byte hash becomes 40
				// characters.
				hashpassKey  += hashpass[n].ToString("x2");
			}

			// Example: for challenge "abc" the hashed input is "abc" plus the password's 40 hex
			// digits, 43 characters, and the result is again 40 hex digits.
			byte[] data = Encoding.ASCII.GetBytes (challenge + hashpassKey );
			byte[] hash = sha1.ComputeHash(data);
			string key  = string.Empty ;

			for (int x=0; x < hash.Length;x++)
			{
				key  += hash[x].ToString("x2");
			}

			return key ;
		}

		/// <summary>
		/// Retorna l'id de sessió obtingut del servidor.
		/// </summary>
		/// <param name="server">Servidor de Vision Server.</param>
		/// <param name="challenge">Codi de verificació donat pel servidor.</param>
		/// <param name="challenge_reply">Codi de verificació calculat.</param>
		/// <param name="username">Nom d'usuari</param>
		private string[] GetSID (string server, string challenge, string challenge_reply, string username)
        {
			IAsyncResult ar = this.BeginGetSID(server, challenge, challenge_reply, username, null,null);
			string[] s = this.EndGetSID(ar);
			return s ;
		}
		private IAsyncResult BeginGetSID (string server, string challenge, string challenge_reply, string username, AsyncCallback userCallback, object userState)
		{
			AsyncGetSIDState asyncState = new AsyncGetSIDState ();
			asyncState.userCallback = userCallback ;
			asyncState.userState = userState ;
			// Challenge, computed reply and user name go as name=value pairs joined by &.
			asyncState.request = new FxHttpZipRequest (server, cteLogin_Page, "challenge=" + challenge + "&challenge_reply=" + challenge_reply + "&user=" + username );
			asyncState.request.Accept ="text/plain";
			asyncState.asyncResult = asyncState.request.BeginRequest(30000 , true , null, asyncState.AsyncCallback, asyncState);
			return asyncState;
		}
		/// <summary>
		/// End Async of BeginGetSID.
		/// </summary>
		public string[] EndGetSID (IAsyncResult result)
		{
			AsyncGetSIDState asyncState = (AsyncGetSIDState)result ;
			string request = (string)asyncState.request.EndRequest(asyncState.asyncResult , null) ;

			// Si s'ha retornat l'SID, caldrà buscar dins la cadena de retorn el valor dels paràmetres.
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex (@"Id:\s(?<sid>.+)");
			System.Text.RegularExpressions.Match m = regex.Match (request);
			// Fixed slots: session id, name, serial number, release; a missing field stays empty,
			// and without an Id line all four stay empty.
			string[] s = new string [] {"","","",""};
			if (m.Success)
			{
				s [0] = m.Groups[1].ToString().Trim();
				// Other fields are searched only after an Id line is found, each independently, so
				// one missing line does not affect the rest.
				regex = new System.Text.RegularExpressions.Regex (@"Name:\s(?<name>.+)");
				m = regex.Match (request) ;
				if (m.Success)
					s[1] = m.Groups[1].ToString().Trim();
				regex = new System.Text.RegularExpressions.Regex (@"SN:\s(?<serialnumber>.+)");
				m = regex.Match (request) ;
				if(m.Success)
					s [2] = m.Groups[1].ToString().Trim();
				regex = new System.Text.RegularExpressions.Regex (@"Release:\s(?<serialnumber>.+)");
				m = regex.Match (request) ;
				if(m.Success)
					s [3] = m.Groups[1].ToString().Trim();
			}
			return s ;
		}

        /// <summary>
        /// Starts the whole login chain and returns the AsyncGetState the caller later passes to
        /// EndGet; the credentials travel on it to Get2 and Get3.
        /// </summary>
        public IAsyncResult BeginGet(string server, string username, string pass, AsyncCallback userCallback, object userState)
        {
            AsyncGetState asyncState = new AsyncGetState();
            asyncState.server = server;
            asyncState.username = username;
            asyncState.pass = pass;
            asyncState.userCallback = userCallback;
            asyncState.userState = userState;

            asyncState.asyncResult = this.BeginGetChallenge(asyncState.server,
                new AsyncCallback(Get2), asyncState);

            return asyncState;
        }

        void Get2(IAsyncResult result)
        {
            // Outside the framework thread the method re-posts itself through FxFramework with the
            // same result and returns, so the body below runs only when IsFxThread is true.
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(Get2), result);
                return;
            }

            AsyncGetState asyncState = (AsyncGetState)result.AsyncState;
            try
            {
                string challenge = string.Empty;
                challenge = this.EndGetChallenge(asyncState.asyncResult);

                // An empty challenge throws with LastError as message to reach the catch, which
                // records the error and completes the outer operation so EndGet rethrows it.
                if (challenge != string.Empty && challenge != "")
                {
                    string challenge_reply = this.GetUserKey(asyncState.pass, challenge);
                    // Replaces the stored challenge result with the login request's, which Get3
                    // ends next.
                    asyncState.asyncResult = this.BeginGetSID(asyncState.server, challenge, challenge_reply,
                        asyncState.username, new AsyncCallback(Get3), asyncState);
                }
                else
                    throw new Exception(LastError);
            }
            catch (Exception e)
            {
                // Storing the exception and completing the state is how failures reach the caller.
                asyncState.e = e;
                asyncState.SetIsCompleted();
            }
        }

		/// <summary>
		/// Session id from the last login, read by GetSessionID and sent as cookie by
		/// BeginGetVSPermissionsList; overlapping BeginGet calls on one instance overwrite each
		/// other's value.
		/// </summary>
		string session_cookie ;

        void Get3(IAsyncResult result)
        {
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(Get3), result);
                return;
            }

            AsyncGetState asyncState = (AsyncGetState)result.AsyncState;
            try
            {
                string[] sarray = new string[4] { "", "", "", "" };
                sarray = this.EndGetSID(asyncState.asyncResult);
                if (sarray != null)
                {
					session_cookie = sarray[0];

					// An empty id means the reply had no Id line, reported through the catch as
					// FxInvalidSessionException.
					if (session_cookie == null || session_cookie.Length <= 0)
						throw new FxInvalidSessionException();
					// session_cookie must already be set because BeginGetVSPermissionsList reads
					// it; the stored result becomes the permissions request that EndGet ends.
					asyncState.asyncResult = 
						BeginGetVSPermissionsList(asyncState.server ,asyncState.AsyncCallback ,asyncState); 
                }
            }
            catch (Exception e)
            {
                asyncState.e = e;
                asyncState.SetIsCompleted();
            }
        }

		public string GetSessionID ()
		{
			// Holds whatever the last login reply carried, even the empty id of a rejected one,
			// and null before any login.
			return session_cookie ;
		}
        public SpvPermissionsInfo EndGet(IAsyncResult result)
        {
            AsyncGetState asyncState = (AsyncGetState)result;

            if (asyncState.e != null)
                throw asyncState.e;

            SpvPermissionsInfo res = null ;
            try
            {
                // Any exception here is swallowed and null returned, so null after a clean login
                // chain means the permissions step failed.
                res = EndGetVSPermissionsList(asyncState.asyncResult);
            }
            catch
            {
            }

            return res;
        }
		public IAsyncResult BeginGetVSPermissionsList(string server, AsyncCallback callback, object asyncState)
		{
			AsyncGetVSPermissionsListState vsAS = new AsyncGetVSPermissionsListState ();
			vsAS.userCallback = callback ;
			vsAS.userState = asyncState ;
			vsAS.request = new  FxHttpZipRequest(server , ctePermissions_Page , "");
			// Without a prior login this cookie is null, since only Get3 sets session_cookie.
			vsAS.request.Cookie = session_cookie ;
			vsAS.asyncResult = vsAS.request.BeginRequest(20000 , true , null, vsAS.AsyncCallback, vsAS);
			return vsAS ; 
		}
		public SpvPermissionsInfo EndGetVSPermissionsList (IAsyncResult result)
		{
			AsyncGetVSPermissionsListState vsAS = (AsyncGetVSPermissionsListState)result ;
            SpvPermissionsInfo permInfo = null ;
			try
			{
				string webResponse  = (string )vsAS.request.EndRequest(vsAS.asyncResult , null);
				permInfo = DeserializeVSPermissionsList (webResponse);
			}
            catch (Exception e)
            { 
				// Request or parsing failures surface as FxException with the original as inner
				// exception.
				throw new FxException ("!strExceptionGetVSPermissionsList" , e); 
			}

			return permInfo ;
		}
        internal SpvPermissionsInfo DeserializeVSPermissionsList(string webResponse)
        {
            XmlSerializer serialize = new System.Xml.Serialization.XmlSerializer(typeof(VSPermissions));
            VSPermissions serVSPermissions = null;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so the reader fetches no external entities
            // or documents.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            using (System.IO.StringReader sr = new System.IO.StringReader(webResponse))
            {
                try
                {
                    using (XmlReader xr = XmlReader.Create(sr, readerSettings))
                    {
                        serVSPermissions = (VSPermissions)serialize.Deserialize(xr);
                    }
                }
                catch(Exception e)
                { 
                    // The raw response text is attached to the exception for diagnosis.
                    throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
                }
            }

            //Tasks deserialization
            SpvPermissionsInfo permInfo = null;
            if (serVSPermissions != null)
            {
                permInfo = new SpvPermissionsInfo();
                // A null userlevel array throws outside the inner catches, which
                // EndGetVSPermissionsList wraps as FxException.
                foreach (VSUserlevels vsUserlevel in serVSPermissions.userlevel)
                {
                    try
                    {
                        // Matching ignores case, and Enum.Parse also accepts a numeric string such
                        // as "3"; a level that fails to parse, or has null allowedtasks, is logged
                        // and dropped with all its tasks.
                        SpvUserLevel spvUserLevel = (SpvUserLevel)Enum.Parse(typeof(SpvUserLevel), vsUserlevel.name, true);
                        List<SpvAllowedTask> spvAllowedTasks = new List<SpvAllowedTask>();
                        //Tasks
                        foreach (VSAllowedtasks vSAllowedtasks in vsUserlevel.allowedtasks.allowedtask)
                        {
                            try
                            {
                                // A task that fails to parse is logged and skipped alone, and the
                                // level keeps its other tasks.
                                SpvAllowedTask spvAllowedTask = (SpvAllowedTask)Enum.Parse(typeof(SpvAllowedTask), vSAllowedtasks.Value, true);
                                spvAllowedTasks.Add(spvAllowedTask);
                            }
                            catch(Exception e)
                            {
                                Trace.WriteLine("Error parsing string " + vSAllowedtasks.Value + " to SpvAllowedTask: " + e.Message);
                            }
                        }
                        // Any exception from Add lands in the outer catch, so that level is logged
                        // and left out.
                        permInfo.Permissions.Add(spvUserLevel, spvAllowedTasks);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Error parsing string " + vsUserlevel.name + " to SpvUserLevel: " + e.Message);
                    }
                }
            }

            return permInfo;
        }

		/// <summary>
		/// Challenge-call state handed to callers as the IAsyncResult, holding the request and that
		/// request's own result.
		/// </summary>
		class AsyncGetChallengeState : FxAsyncState
		{
			public IAsyncResult asyncResult ;
			public FxHttpZipRequest request;
		}

		class AsyncGetSIDState : FxAsyncState
		{
			public IAsyncResult asyncResult ;
			public FxHttpZipRequest request;
		}

        /// <summary>
        /// BeginGet state carrying server and credentials across Get2 and Get3, the current stage's
        /// inner result, and the exception that ended the chain.
        /// </summary>
        class AsyncGetState : FxAsyncState
        {
            public IAsyncResult asyncResult;
            public string server;
            public string username;
            public string pass;
            public Exception e;
        }

		/// <summary>
		/// Permissions-call state; the object passed in by Get3 is kept as userState.
		/// </summary>
		class AsyncGetVSPermissionsListState : FxAsyncState
		{
			public IAsyncResult asyncResult ;
			public FxHttpZipRequest request ;
		}
	}
}
