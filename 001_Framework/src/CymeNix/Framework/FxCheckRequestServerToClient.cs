using System;

namespace CymeNix.Framework
{
    /// <summary>
    /// This class allows us to track a request that our client is doing to the server
    /// If the client does not recive the response from the server, it will keep requesting
    /// forever, even tough the user passed by a long time ago or the component was disposed.
    /// This class controls the request so we can give up and warn about the problem
    /// </summary>
    public class FxCheckRequestServerToClient
    {
        #region Private Members

        /// <summary>
        /// Nothing here enforces this limit; Tries only counts. It starts at 1 because creating the
        /// object stands for the first request.
        /// </summary>
        public const int maxTries = 5;
        private int tries; // I must track how much tries, to dont keep trying forever
        private int key; // This is the key of the request
        private FxSession target;
        private FxAsyncDelegate delegateType;
        private object[] parameters;
        private DateTime requestTime;

        private bool isDisposed; // If the session was disposed, there is no sense in keep checking this
        #endregion

        public FxCheckRequestServerToClient(FxSession target, FxAsyncDelegate delegateType, object[] parameters, int key)
        {
            this.key = key;
            this.target = target;
            this.delegateType = delegateType;
            this.parameters = parameters;
            requestTime = DateTime.Now;
            tries = 1;
        }

        #region Public Members

        /// <summary>
        /// How much tries this request did
        /// </summary>
        public int Tries
        {
            get { return tries; }
            set { tries = value; }
        }

        /// <summary>
        /// The request key
        /// </summary>
        public int Key
        {
            get { return key; }
        }

        /// <summary>
        /// The session that the request belongs
        /// </summary>
        public FxSession Target
        {
            get { return target; }
        }

        public FxAsyncDelegate DelegateType
        {
            get { return delegateType; }
        }

        public object[] Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// If this request hold much time, and must be requested again
        /// </summary>
        public bool MustRequestAgain
        {
            get
            {
                // True once more than 30 seconds have passed since RequestTime. Setting
                // RequestTime after a retry restarts the window. This uses local DateTime.Now, so
                // a clock change moves it.
                TimeSpan span = DateTime.Now - requestTime;
                return span.TotalSeconds > 30;
            }
        }

        /// <summary>
        /// The time of the last request
        /// </summary>
        public DateTime RequestTime
        {
            get { return requestTime; }
            set { requestTime = value; }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
            set { isDisposed = value; }
        }

        #endregion
    }
}
