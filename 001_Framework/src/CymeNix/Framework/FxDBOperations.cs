/*
 * Database operations as separate bits: RecordInserted 1, RecordUpdated 2 and RecordDeleted 4.
 * They combine freely, so insert plus update is 3, and every other member is an alias of one bit.
 */
using System;

namespace CymeNix.Framework
{
    [Serializable]
    [FxEnum(TableName = "DBOperations", Localized = true)]
    [Flags]
    public enum FxDBOperation
    {
        None = 0,
        RecordInserted = 1,
        RecordUpdated = 2,
        RecordDeleted = 4,
        Insertion = RecordInserted,
        CreateSuccess = RecordInserted,
        UpdateSuccess = RecordUpdated,
        DeleteSuccess = RecordDeleted,
        Insert = RecordInserted,
        Delete = RecordDeleted,
        New = RecordInserted, Add = RecordInserted, Inserted = RecordInserted,
        Update = RecordUpdated, Updated = RecordUpdated, Edit = RecordUpdated, Deleted = RecordDeleted
    }
}
