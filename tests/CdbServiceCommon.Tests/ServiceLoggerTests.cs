/*
 * Builds a service provider whose logging uses AddServiceLogger with an in-memory configuration
 * laid out like a service's appsettings.json. Output goes through a file sink and a simple text
 * formatter into a temporary directory. Each test disposes the provider before reading the files.
 * The tests then check level filtering, size-based rotation into numbered archives, suppression of
 * repeated errors by DeduplicatedLogger, and the text FormatExceptionHelper produces without stack
 * traces.
 */
using CdbService.Common.Logging;
using CdbService.Common.Logging.ServiceLogger;
using CdbService.Common.Logging.ServiceLogger.Formatters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CdbServiceCommon.Tests;

public sealed class ServiceLoggerTests : IDisposable
{
    /// <summary>
    /// A fresh directory per test instance; Dispose deletes it together with any archives.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("svclog").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string LogPath => Path.Combine(_dir, "log.txt");

    // The same sections a service's appsettings.json carries.
    private IConfiguration Config(string minLevel, long sizeLimit = 10485760) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Logging:ServiceLogger:MinLevel"] = minLevel,
            ["Logging:ServiceLogger:LoggerDefs:0:Sink"] = "File",
            ["Logging:ServiceLogger:LoggerDefs:0:Formatter"] = "SimpleText",
            ["ServiceLogger:Sinks:File:Path"] = LogPath,
            ["ServiceLogger:Sinks:File:FileSizeLimitBytes"] = sizeLimit.ToString(),
            ["ServiceLogger:Sinks:File:RetainedFileCount"] = "2",
        }).Build();

    private ServiceProvider Services(IConfiguration config)
    {
        var services = new ServiceCollection();
        services.AddLogging(b => b.AddServiceLogger(config));
        // Registered as an open generic singleton, so each category type resolves to one instance
        // per provider.
        services.AddSingleton(typeof(IDeduplicatedLogger<>), typeof(DeduplicatedLogger<>));
        return services.BuildServiceProvider();
    }

    [Fact]
    public void FileSinkWritesAtOrAboveMinLevel()
    {
        // The using block ends before the file is read, so the provider and the logging providers
        // it created are disposed first.
        using (var sp = Services(Config("Warning")))
        {
            var logger = sp.GetRequiredService<ILogger<ServiceLoggerTests>>();
            logger.LogInformation("below the level");
            logger.LogWarning("disk {Name} almost full", "C:");
        }

        var lines = File.ReadAllLines(LogPath);
        var line = Assert.Single(lines);
        // The line shows the level in upper case, the full category name and the message with its
        // placeholder filled in.
        Assert.Contains(" | WARNING | " + typeof(ServiceLoggerTests).FullName + " | disk C: almost full", line);
    }

    [Fact]
    public void FileSinkRotatesIntoNumberedArchives()
    {
        // The 100-byte limit replaces the 10485760-byte default, and RetainedFileCount 2 keeps
        // only log.1.txt and log.2.txt.
        using (var sp = Services(Config("Information", sizeLimit: 100)))
        {
            var logger = sp.GetRequiredService<ILogger<ServiceLoggerTests>>();
            // The 80 filler characters plus the prefix push each entry past the 100-byte limit.
            for (int i = 0; i < 4; i++)
                logger.LogInformation("entry {I} " + new string('x', 80), i);
        }

        // Each entry passes the limit, so entry 3 sits in log.1, entry 2 in log.2 and older ones are gone.
        Assert.Contains("entry 3", File.ReadAllText(Path.Combine(_dir, "log.1.txt")));
        Assert.Contains("entry 2", File.ReadAllText(Path.Combine(_dir, "log.2.txt")));
        Assert.False(File.Exists(Path.Combine(_dir, "log.3.txt")));
        // The last write also rotated the file, leaving a new, empty log.txt.
        Assert.Equal(0, new FileInfo(LogPath).Length);
    }

    [Fact]
    public void DeduplicatedLoggerSuppressesRepeatsInsideTheWindow()
    {
        using (var sp = Services(Config("Information")))
        {
            var logger = sp.GetRequiredService<IDeduplicatedLogger<ServiceLoggerTests>>();
            var window = TimeSpan.FromMilliseconds(300);
            // Six calls: the second repeats the first inside 300 ms and is dropped; the third,
            // fourth and fifth differ in discriminator, description and exception type; the sixth
            // comes after the window, giving 5 lines.
            logger.LogErrorDeduplicated("db down", window, new Exception("timeout"));
            logger.LogErrorDeduplicated("db down", window, new Exception("timeout"));
            // Another discriminator, description or exception type is another message.
            logger.LogErrorDeduplicated("db down", window, new Exception("timeout"), discriminator: 7);
            logger.LogErrorDeduplicated("file lost", window, new Exception("timeout"));
            logger.LogErrorDeduplicated("db down", window, new TimeoutException("timeout"));
            Thread.Sleep(400);
            logger.LogErrorDeduplicated("db down", window, new Exception("timeout"));
        }

        var text = File.ReadAllText(LogPath);
        // Splitting on the separator yields one more piece than there are ERROR entries.
        Assert.Equal(5, text.Split("| ERROR |").Length - 1);
    }

    [Fact]
    public void ExceptionWithoutStackTraceListsInnerAndAggregateExceptions()
    {
        var ex = new AggregateException("all failed",
            new InvalidOperationException("first", new ArgumentException("cause")),
            new TimeoutException("second"));

        var text = FormatExceptionHelper.FormatException(ex, includeStackTrace: false);

        // Inner exceptions of an aggregate are numbered and indented two spaces per level; a
        // nested inner exception appears under its parent without a number.
        var expected = string.Join(Environment.NewLine,
            "System.AggregateException: all failed (first) (second)",
            "---> Inner exception #1:",
            "  System.InvalidOperationException: first",
            "  ---> Inner exception:",
            "    System.ArgumentException: cause",
            "---> Inner exception #2:",
            "  System.TimeoutException: second");
        Assert.Equal(expected, text);
    }
}
