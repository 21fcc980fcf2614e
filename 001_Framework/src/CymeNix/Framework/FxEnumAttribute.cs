/*
 * Marks an enum with a localization flag and with an optional database table, where setting
 * TableName implies DBTable and clearing DBTable drops the name.
 */
namespace CymeNix.Framework
{
    using System;

    [AttributeUsage(AttributeTargets.Enum, Inherited=false, AllowMultiple=false)]
    public class FxEnumAttribute : Attribute
    {
        // Fields
        private bool dbTable;
        private bool localized;
        private string tableName;

        // Properties
        public bool DBTable
        {
            get
            {
                // Same rule as FxClassAttribute: a table name forces the flag to true and stores
                // it, so later clearing TableName does not reset it.
                if (this.tableName != null)
                {
                    this.dbTable = true;
                }
                return this.dbTable;
            }
            set
            {
                this.dbTable = value;
                // Turning the flag off also drops the name.
                if (!this.dbTable)
                {
                    this.tableName = null;
                }
            }
        }

        public bool Localized
        {
            get
            {
                return this.localized;
            }
            set
            {
                this.localized = value;
            }
        }

        public string TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                this.tableName = value;
            }
        }
    }
}
