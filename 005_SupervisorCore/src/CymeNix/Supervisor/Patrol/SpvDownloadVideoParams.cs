/*
 * Holds the inputs for one smart recording download: a patrol group reference, the recorded file
 * list and a user name, plus a cancel flag and an identifier fixed at creation. Being
 * serializable, all these fields travel with the object.
 */
using System;
using System.Collections.Generic;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Patrol
{
    /// <summary>
    /// 智能下载录像参数类
    /// </summary>
    [Serializable]
    public class SpvDownloadVideoParams
    {
        /// <summary>
        /// Computed once when the instance is created, from the local time's default text plus its
        /// millisecond; no setter ever changes it.
        /// </summary>
        private string eventIdentify = DateTime.Now.ToString() + ":" + DateTime.Now.Millisecond;

        /// <summary>
        /// Stores the list reference as given, not a copy, so later changes by the caller show
        /// through Files; nulls are not checked.
        /// </summary>
        public SpvDownloadVideoParams(FxReference patrol, List<SpvRecordedFilesInfo> files, string userName)
        {
            this.files = files;
            this.patrol = patrol;
            this.userName = userName;
        }

        public List<SpvRecordedFilesInfo> Files 
        {
            get { return files; }
        }

        /// <summary>
        /// 巡视组引用对象
        /// </summary>
        public FxReference Patrol 
        {
            get { return patrol; }
        }

        /// <summary>
        /// 智能下载录像的唯一标识
        /// </summary>
        public string EventIdentify 
        {
            get { return eventIdentify; }
        }

        /// <summary>
        /// Starts false; the class only stores the flag and acts on nothing itself.
        /// </summary>
        public bool CancelDownload
        {
            get { return cancelDownload; }
            set { cancelDownload = value; }
        }

        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName 
        {
            get { return userName; }
            set { userName = value; }
        }

        private List<SpvRecordedFilesInfo> files;

        private FxReference patrol;

        private bool cancelDownload;
        private string userName;
    }
}
