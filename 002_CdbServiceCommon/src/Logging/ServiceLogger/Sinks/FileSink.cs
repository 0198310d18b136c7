/*
 * Appends formatted log messages to a file and rotates it into numbered archives when it grows too
 * large. Write serialises all file work under _sync. On the first write after construction, and
 * again after every options change, EnsureInitialized resolves the path, creates the directory and
 * can rotate a non-empty file once. After each append, RotateIfNeeded checks the size limit, so
 * the file may exceed the limit by one message before it is rotated.
 */
using System.Text;
using Microsoft.Extensions.Options;
using CdbService.Common.Logging.ServiceLogger.Sinks;

namespace CdbService.Common.Logging.ServiceLogger.Sinks
{
	public sealed class FileSink : ISink, IDisposable
	{
		private readonly IOptionsMonitor<FileSinkOptions> _optionsMonitor;
		private readonly IDisposable _optionsChangeSubscription;
		private readonly object _sync = new object();

		private bool _initialized;
		private string _fixedPath;

		public FileSink(IOptionsMonitor<FileSinkOptions> options)
		{
			_optionsMonitor = options;
			// A configuration change only marks the sink uninitialised. The next Write then
			// resolves the path again and applies RotateOnStartup again.
			_optionsChangeSubscription = _optionsMonitor.OnChange(_ => {
				lock (_sync) {
					_initialized = false;
					_fixedPath = string.Empty;
				}
			});
		}

		public SinkType SinkType => SinkType.File;

		public void Write(LogEntry entry, string formattedMessage)
		{
			if (string.IsNullOrEmpty(formattedMessage)) return;

			// Any failure, including an empty configured path or a file that is locked, is
			// swallowed, so Write never throws to the logger and the message is lost.
			try {
				lock (_sync) {
					var options = _optionsMonitor.CurrentValue;
					EnsureInitialized(options);

					using (var fileStream = new FileStream(_fixedPath, FileMode.Append, FileAccess.Write, FileShare.Read))
					using (var writer = new StreamWriter(fileStream, Encoding.UTF8)) {
						writer.WriteLine(formattedMessage);
					}

					RotateIfNeeded(_fixedPath, options);
				}
			} catch { }
		}

		private void EnsureInitialized(FileSinkOptions options)
		{
			if (_initialized) {
				return;
			}

			string configuredPath = options.Path;
			if (string.IsNullOrWhiteSpace(configuredPath)) {
				throw new ArgumentException("Path must not be empty.", "path");
			}

			_fixedPath = configuredPath;
			// A relative path is resolved against the common application data folder or the
			// application's base directory, depending on ForRelativePathUseProgramData.
			if (!Path.IsPathFullyQualified(configuredPath)) {
				string baseDir = options.ForRelativePathUseProgramData
					? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
					: AppContext.BaseDirectory;
				_fixedPath = Path.Combine(baseDir, configuredPath);
			}

			if (string.IsNullOrEmpty(Path.GetFileName(_fixedPath))) {
				throw new ArgumentException("Path must include a file name.", "path");
			}

			EnsureDirectoryExists(_fixedPath);
			if (options.RotateOnStartup && File.Exists(_fixedPath) && new FileInfo(_fixedPath).Length > 0) {
				RotateFiles(_fixedPath, options);
			}

			_initialized = true;
		}

		private static void EnsureDirectoryExists(string path)
		{
			string directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}
		}

		/// <summary>
		/// Inserts the index before the extension, so "logs/app.log" with index 2 becomes
		/// "logs/app.2.log".
		/// </summary>
		private static string GetArchivePath(string path, int index)
		{
			var directory = Path.GetDirectoryName(path) ?? string.Empty;
			var file = Path.GetFileNameWithoutExtension(path);
			var ext = Path.GetExtension(path);
			var archiveFile = $"{file}.{index}{ext}";
			return Path.Combine(directory, archiveFile);
		}

		private void RotateIfNeeded(string path, FileSinkOptions options)
		{
			long limit = options.FileSizeLimitBytes;
			if (limit <= 0) return;

			var fileInfo = new FileInfo(path);
			if (!fileInfo.Exists) return;
			if (fileInfo.Length <= limit) return;

			RotateFiles(path, options);
		}

		/// <summary>
		/// With a retained count of 3, app.3.log is deleted, app.2.log moves to app.3.log,
		/// app.1.log moves to app.2.log, the live file moves to app.1.log, and a new empty file is
		/// created. A count of 0 or less only truncates the live file in place and keeps no
		/// archives.
		/// </summary>
		private void RotateFiles(string path, FileSinkOptions options)
		{
			int retainedCount = options.RetainedFileCount;
			if (retainedCount < 0) {
				retainedCount = 0;
			}

			if (retainedCount == 0) {
				try {
					using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read)) { }
				} catch { }
				return;
			}

			var lastArchive = GetArchivePath(path, retainedCount);
			if (File.Exists(lastArchive)) {
				File.Delete(lastArchive);
			}

			// The loop shifts archives from the highest index downwards, so each move goes to a
			// slot that has just been freed and File.Move never finds its target already present.
			for (int i = retainedCount - 1; i >= 1; i--) {
				var from = GetArchivePath(path, i);
				var to = GetArchivePath(path, i + 1);
				if (File.Exists(from)) {
					File.Move(from, to);
				}
			}

			if (File.Exists(path)) {
				File.Move(path, GetArchivePath(path, 1));
			}

			using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read)) { }
		}

		public void Dispose()
		{
			_optionsChangeSubscription.Dispose();
		}
	}
}
