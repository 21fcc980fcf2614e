using System;

namespace CymeNix.Framework
{
    [FxEnum(TableName = "AccesLevels", Localized = true)]
    [Flags]
    public enum FxAccessLevel
    {
        NoAccess = 0,
        CreateNewAccess = 1,
        ReadAccess = 3,
        WriteAccess = 5,
        UpdateAccess = 7,
        AddNewAccess = 13,
        DeleteAccess = 17,
        FullAccess = 31,
        Total = FullAccess
    }
}
