/*
 * Names the asynchronous notices, numbered 0 to 17 in declaration order, followed by aliases that
 * reuse those values under the server's names.
 */
namespace CymeNix.Framework
{
    public enum FxAsyncDelegate
    {
        SendInformationToSession,
        SendPrivilegedInformationToSession,
        DatabaseInformation,
        SetDatabaseState,
        SetVAVProcessPending,
        DBUpdatedEvent,
        RefreshEventList,
        SendRequestResult,
        SetUpdateVersionList,
        SendUploadInfo,
        SendVavToMonitorState,
        SetUnitCriticalVersion,
        SetSessionCommonData,
        BackUpPercent,
        RepairPercent,
        DeletePercent,
        DownloadVideo,
        CheckNewsUnreaded,

        // Los mismos avisos con los nombres que usa el servidor
        SendDatabaseInformation = DatabaseInformation,
        DatabaseStateChanged = SetDatabaseState,
        VAVProcessPendingChanged = SetVAVProcessPending,
        CriticalVersion = SetUnitCriticalVersion,
        RequestMessageToFramework = SendRequestResult,
        DatabaseObjectsChanged = DBUpdatedEvent,
        UploadProgressUnit = SendUploadInfo,
        SessionCommonDataChanges = SetSessionCommonData,
        MonitorVAVStateChanged = SendVavToMonitorState
    }
}
