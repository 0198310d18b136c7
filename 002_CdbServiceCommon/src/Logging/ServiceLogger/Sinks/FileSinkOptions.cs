/*
 * File sink settings bound from ServiceLogger:Sinks:File, defaulting to a relative logs path and
 * three retained files.
 */
namespace CdbService.Common.Logging.ServiceLogger.Sinks;

public sealed class FileSinkOptions
{
	public string Path { get; set; } = @"logs\log.txt";
	public bool RotateOnStartup { get; set; } = false;
	public long FileSizeLimitBytes { get; set; } = 10485760; // 10MB
	public int RetainedFileCount { get; set; } = 3;
	public bool ForRelativePathUseProgramData { get; set; } = false;
}
