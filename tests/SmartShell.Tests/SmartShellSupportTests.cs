/*
 * Tests the file describing and comparing rules of SmartShellSupport on real files in a temp
 * folder. Info writes one file into its own subfolder and reads it back through
 * GetDirectoryFilesInfo, so every compared description comes from the same hashing code the server
 * program uses.
 */
using System;
using System.IO;
using SmartShellSupport;
using Xunit;

namespace SmartShell.Tests
{
	/// <summary>
	/// The rules the update rests on: which file is outdated, and what is downloaded
	/// </summary>
	public class SmartShellSupportTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder,
		/// which Dispose deletes with everything in it.
		/// </summary>
		private readonly string _folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		public void Dispose()
		{
			Directory.Delete( _folder, true);
		}

		private SmartFileVersionInfo Info( string fileName, string content)
		{
			// A subfolder per name keeps this file alone in its folder, so the [0] entry of the
			// result is surely its description.
			Directory.CreateDirectory( Path.Combine( _folder, fileName));
			File.WriteAllText( Path.Combine( _folder, fileName, fileName), content);
			return SmartFileVersionInfo.GetDirectoryFilesInfo( Path.Combine( _folder, fileName))[0];
		}

		[Fact]
		public void GetDirectoryFilesInfo_DescribesEachFileOfTheFolder()
		{
			File.WriteAllText( Path.Combine( _folder, "a.txt"), "abc");
			File.WriteAllText( Path.Combine( _folder, "b.dll"), "abcdef");
			SmartFileVersionInfo[] infos = SmartFileVersionInfo.GetDirectoryFilesInfo( _folder);
			// Directory.GetFiles promises no order, so the infos are sorted by name before being
			// compared.
			Array.Sort( infos, ( x, y) => String.CompareOrdinal( x.FileName, y.FileName));

			Assert.Equal( new[] { "a.txt", "b.dll" }, Array.ConvertAll( infos, info => info.FileName));
			Assert.Equal( new long[] { 3, 6 }, Array.ConvertAll( infos, info => info.FileSize));
			Assert.NotEqual( infos[0].FileHash, infos[1].FileHash);
		}

		[Fact]
		public void IsLocalFileOutdated_WhenMissingOrDifferentInSizeOrContent()
		{
			SmartFileUpdater updater = new SmartFileUpdater();
			updater.FileInfo = Info( "server", "abc");

			// "abc" against "abc" has the same 3-byte size and the same hash, so it is current;
			// "abd" keeps the size and changes only the hash, while "abcd" changes the size to 4.
			Assert.False( updater.IsLocalFileOutdated( Info( "same", "abc")));
			Assert.True( updater.IsLocalFileOutdated( null));
			Assert.True( updater.IsLocalFileOutdated( Info( "content", "abd")));
			Assert.True( updater.IsLocalFileOutdated( Info( "size", "abcd")));
		}

		[Fact]
		public void UpdateLocalFile_DownloadsAnOutdatedFileAndLeavesACurrentOne()
		{
			SmartFileUpdater updater = new SmartFileUpdater();
			updater.FileInfo = Info( "data.bin", "new content");
			// A file URI of the described copy lets WebClient download it without any server.
			updater.DownloadUrl = new Uri( Path.Combine( _folder, "data.bin", "data.bin")).ToString();
			string localPath = Directory.CreateDirectory( Path.Combine( _folder, "local")).FullName;

			updater.UpdateLocalFile( null, localPath);
			Assert.Equal( "new content", File.ReadAllText( Path.Combine( localPath, "data.bin")));

			File.WriteAllText( Path.Combine( localPath, "data.bin"), "kept");
			// Passing the server's own info as the local one makes sizes and hashes equal, so
			// nothing is downloaded and "kept" survives although it differs from the source.
			updater.UpdateLocalFile( updater.FileInfo, localPath);
			Assert.Equal( "kept", File.ReadAllText( Path.Combine( localPath, "data.bin")));
		}
	}
}
