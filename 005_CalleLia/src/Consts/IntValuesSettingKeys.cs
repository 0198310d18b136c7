/*
 * Holds two string keys for integer settings on report storage and trash retention in days.
 */
namespace CalleLia.Consts {
    public static class IntValuesSettingKeys {
        public const string AT_REPORT_STORAGE_RETENTION_DAYS = "ATReportStorageRetentionDays";
        public const string AT_REPORT_TRASH_RETENTION_DAYS = "ATReportTrashRetentionDays";
    }
}
