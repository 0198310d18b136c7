using WebSensorParserNetStd.SoapModel;

namespace CdbIngestService.Database;

#region Enums

/// <summary>
/// Тип данных источника потока данных
/// </summary>
public enum SourceTypeEnum
{
    /// <summary>
    /// Explicit values start at 1 and are likely stored in the database, so existing numbers must
    /// not change.
    /// </summary>
    MsFile = 1,
    SoapServer = 2,
    LoggerFile = 3,
    MultiloggerFile = 4,
    Datalink = 5,
    ULoggerFile = 6
}

/// <summary>
/// Тип события для записи в DbEventLog
/// </summary>
public enum DbEventLogType { Unknown = 1, DBViewerLogInOut = 2, DBViewerAlarmSigConfirm = 3, CdbIngestServiceErrors = 4 }			

/// <summary>
/// Уровень события для записи в DbEventLog
/// </summary>
public enum DbEventLogLevel { Information = 1, Warning = 2, Error = 3 }					

#endregion
