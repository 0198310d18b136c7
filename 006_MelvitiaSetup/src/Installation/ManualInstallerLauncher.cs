/*
 * Starts the given executable directly, without the shell or a console window, and blocks until it
 * exits.
 */
using System.Diagnostics;
using System.IO;

namespace Melvitia.Setup.Installation
{
	internal sealed class ManualInstallerLauncher
	{
		public void Run(string filename)
		{
			var psi = new ProcessStartInfo
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				FileName = filename,
			};

			using (var proc = Process.Start(psi))
			{
				proc.WaitForExit();
			}
		}
	}
}
