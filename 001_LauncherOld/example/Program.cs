/*
 * Shows the update dialog for the version and changelog file given on the command line, then
 * prints the resulting DownloadUpdate choice.
 */
using System;
using System.IO;
using LauncherLib.Old;
using LauncherOld;

namespace LauncherOldExample
{
	static class Program
	{
		// LauncherOldExample.exe <version> <changelog file (RTF or text)>
		[STAThread]
		static void Main(string[] args)
		{
			UpdateAvailableCB cb = new UpdateAvailableCB
			{
				AvailableVersion = args[0],
				ChangeLog = new MemoryStream(File.ReadAllBytes(args[1]))
			};
			new UpdateAvailable(ref cb).ShowDialog();
			// ShowDialog blocks until the dialog closes, so the choice is read only afterwards.
			Console.WriteLine("DownloadUpdate=" + cb.DownloadUpdate);
		}
	}
}
