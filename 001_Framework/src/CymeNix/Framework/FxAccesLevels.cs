using System;

namespace CymeNix.Framework
{
    /// <summary>
    /// Access levels held as flag combinations: CreateNewAccess 1, ReadAccess 3 (1|2), WriteAccess
    /// 5 (1|4), UpdateAccess 7 (read and write together), AddNewAccess 13 (write plus 8),
    /// DeleteAccess 17 (1|16) and FullAccess 31 with all five bits. Every later member is an alias
    /// of one of these values.
    /// </summary>
    [FxEnum(TableName = "AccesLevels", Localized = true)]
    [Flags]
    public enum FxAccessLevel
    {
        /// <summary>
        /// Every level except NoAccess has bit 1, so HasFlag(CreateNewAccess) is true for all of
        /// them. HasFlag(ReadAccess) on DeleteAccess is false, because 17 &amp; 3 is 1, so delete
        /// does not include read.
        /// </summary>
        NoAccess = 0,
        CreateNewAccess = 1,
        ReadAccess = 3,
        WriteAccess = 5,
        UpdateAccess = 7,
        AddNewAccess = 13,
        DeleteAccess = 17,
        FullAccess = 31,
        Total = FullAccess,
        // Nombres usados por los visores de objetos
        ReadViewList = ReadAccess,
        ReadViewItem = ReadAccess,
        EditProperties = UpdateAccess,
        // Nombres usados por el Supervisor
        // NotAccess: el nivel que se concede a quien tiene el permiso (guardar y quitar configuraciones de monitor)
        NotAccess = UpdateAccess,
        Read = ReadAccess,
        View = ReadAccess,
        Browse = ReadAccess,
        AllRead = ReadAccess,
        GroupRead = ReadAccess,
        AlarmView = ReadAccess,
        GetSecurity = ReadAccess,
        User = ReadAccess,
        RegisteredUser = ReadAccess,
        AnonymousLogon = ReadAccess,
        Normal = ReadAccess,
        Restricted = ReadAccess,
        VeryRestricted = ReadAccess,
        CriticallyRestricted = ReadAccess,
        Write = WriteAccess,
        OwnerWrite = WriteAccess,
        Modify = UpdateAccess,
        Change = UpdateAccess,
        Edit = UpdateAccess,
        Editor = UpdateAccess,
        Child = UpdateAccess,
        Add = AddNewAccess,
        Insert = AddNewAccess,
        New = AddNewAccess,
        Delete = DeleteAccess,
        All = FullAccess,
        AllAccessLevels = FullAccess,
        Manage = FullAccess,
        Administrator = FullAccess,
        AdminUsers = FullAccess,
        AdminGroup = FullAccess,
        SystemConfiguration = FullAccess,
        Execute = FullAccess,
        CanExecute = FullAccess,
        NoCheck = FullAccess,
        Create = CreateNewAccess,
        Ver = ReadAccess
    }
}
