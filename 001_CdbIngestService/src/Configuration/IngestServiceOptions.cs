namespace CdbIngestService.Configuration;

/// <summary>
/// Defaults apply when configuration supplies no value.
/// </summary>
public class IngestServiceOptions
{
    /// <summary>
    /// Количество попыток повторов в случае ошибки разбора входящего сообщения
    /// </summary>
    public int RetryCountLimit { get; set; } = 2;
    
    /// <summary>
    /// Максимальное количество потоков обработки команд
    /// </summary>
    public int DegreeOfParallelism { get; set; } = 4;

    /// <summary>
    /// Максимальное количество запросов в очереди на обработку
    /// </summary>
    public int RequestsInQueueLimit { get; set; } = 1000;

    /// <summary>
    /// Период подавления повторяющихся сообщений об ошибках, минуты.
    /// </summary>
    public int SuppressDuplicateErrorsForMinutes { get; set; } = 5;
}
