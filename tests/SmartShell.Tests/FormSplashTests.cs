/*
 * Checks the splash screen's status text for two files of 2048 and 3072 bytes, from the first file
 * step to one past the last file.
 */
using SmartShellSupport;
using Xunit;

namespace SmartShell.Tests
{
	/// <summary>
	/// The progress that the splash screen shows during the update
	/// </summary>
	public class FormSplashTests
	{
		[Fact]
		public void SetFileStep_ShowsFilesAndKBLeftAndNothingPastTheLastFile()
		{
			SmartFileUpdater[] updaters = new SmartFileUpdater[] { new SmartFileUpdater(), new SmartFileUpdater() };
			updaters[0].FileInfo = new SmartFileVersionInfo();
			updaters[0].FileInfo.FileSize = 2048;
			updaters[1].FileInfo = new SmartFileVersionInfo();
			updaters[1].FileInfo.FileSize = 3072;
			using ( FormSplash form = new FormSplash())
			{
				form.SetFileInfos( updaters);

				form.SetFileStep( 0);
				Assert.Equal( "File(s) left : 2 of 2 (5 KB of 5 KB)", form.Controls["_labelStatus"].Text);
				form.SetFileStep( 1);
				// At step 1 only the second file is left, so 3072 of 5120 bytes read as 3 KB of 5
				// KB.
				Assert.Equal( "File(s) left : 1 of 2 (3 KB of 5 KB)", form.Controls["_labelStatus"].Text);
				form.SetFileStep( 2);
				Assert.Equal( "", form.Controls["_labelStatus"].Text);
			}
		}
	}
}
