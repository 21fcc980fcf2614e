/*
 * Immutable event arguments for an upload to a unit. The constructor stores the progress, any
 * exception, the cancel and upgrade flags, the configuration options and the template, and
 * read-only properties return them unchanged.
 */
using System;

namespace CymeNix.Framework
{
        [Serializable]
        public class FxUploadInfoEventArgs : EventArgs
        {
            FxReference unit;
            /// <summary>
            /// Stored as given, with no range check.
            /// </summary>
            int progress;
            Exception exception;
            bool cancelUpload;
            bool isUpgrade;
            /// <summary>
            /// Typed as object, so for these serializable arguments to serialize, the object stored
            /// here must be serializable as well.
            /// </summary>
            object sendConfOptions;
            FxReference sendTemplate;

            /// <summary>
            /// Arguments of the same type sit next to each other: cancelUpload then isUpgrade, and
            /// unit and sendTemplate as FxReference. Swapping them still compiles, so callers must
            /// keep the order right.
            /// </summary>
            public FxUploadInfoEventArgs(FxReference unit,
                                              int progress,
                                              Exception ex,
                                              bool cancelUpload,
                                              bool isUpgrade,
                                              object sendConfOptions,
                                              FxReference sendTemplate)
            {
                this.unit = unit;
                this.progress = progress;
                this.exception = ex;
                this.cancelUpload = cancelUpload;
                this.isUpgrade = isUpgrade;
                this.sendConfOptions = sendConfOptions;
                this.sendTemplate = sendTemplate;
            }
            public FxReference Unit
            {
                get { return this.unit; }
            }
            public int Progress
            {
                get { return this.progress; }
            }
            public Exception Exception
            {
                get { return this.exception; }
            }
            public bool CancelUpload
            {
                get { return this.cancelUpload; }
            }
            public bool IsUpgrade
            {
                get { return this.isUpgrade; }
            }
            public object SendConfOptions
            {
                get { return this.sendConfOptions; }
            }
            public FxReference SendTemplate
            {
                get { return this.sendTemplate; }
            }
        }

}
