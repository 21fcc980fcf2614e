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
        CheckNewsUnreaded
    }
}
