/*
 * Runs SmartShell's jobs end to end: a test starts the SmartShellServer program under mono on a
 * free loopback port, points the smartShellServer registry value at it, then either launches
 * SmartShell.exe as its own process or invokes its entry point on a thread here while a polling
 * loop answers its message boxes. The two registry values are read when each test instance is
 * built and written back in Dispose, after the server process is killed. Parallel runs are
 * disabled because all tests share one registry key and process-wide state such as PATH and the
 * open forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SmartShellSupport;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true)]

namespace SmartShell.Tests
{
	/// <summary>
	/// SmartShell's jobs, run as its users run it: against the update server stand-in, with its registry settings.
	/// Each test puts back the registry values it changes.
	/// </summary>
	public class SmartShellTests : IDisposable
	{
		/// <summary>
		/// SmartShell's own key, never closed: under Mono, closing a key closes SmartShell's handle of it too
		/// </summary>
		private static readonly RegistryKey Settings = Registry.CurrentUser.CreateSubKey( @"SOFTWARE\Northwind Tools\PeerOrganizer\");
		/// <summary>
		/// Read before the test changes anything; null when the value is absent, which
		/// WriteRegistry turns back into a deletion.
		/// </summary>
		private readonly string _savedServer = ReadRegistry( "smartShellServer");
		private readonly string _savedFiles = ReadRegistry( "smartShellFiles");
		private readonly string _folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		private Process _server;

		public void Dispose()
		{
			// Only StartServer sets _server; killing it and waiting for exit ends its endless
			// listening loop before the folder it publishes is deleted.
			if ( _server != null)
			{
				_server.Kill();
				_server.WaitForExit();
			}
			WriteRegistry( "smartShellServer", _savedServer);
			WriteRegistry( "smartShellFiles", _savedFiles);
			Directory.Delete( _folder, true);
		}

		private static string ReadRegistry( string name)
		{
			return (string)Settings.GetValue( name);
		}

		/// <summary>
		/// Sets a value, or deletes it when null, and writes it through for SmartShell's own process
		/// </summary>
		private static void WriteRegistry( string name, string value)
		{
			// With false, DeleteValue does not throw on an absent value, so restoring a value that
			// never existed does nothing.
			if ( value == null)
				Settings.DeleteValue( name, false);
			else
				Settings.SetValue( name, value);
			Settings.Flush();
		}

		private static int FreePort()
		{
			// Binding port 0 lets the system pick an unused loopback port, which is read and then
			// released for the caller to bind.
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Starts the update server stand-in and points smartShellServer at it
		/// </summary>
		private string StartServer( string publishedFolder, string arguments)
		{
			int port = FreePort();
			string server = "http://127.0.0.1:" + port + "/PeerOrganizer";
			_server = Process.Start( new ProcessStartInfo( "mono", String.Format( "\"{0}\" {1}/ \"{2}\" PeerOrganizer.exe {3}",
				Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "SmartShellServer.exe"), server, publishedFolder, arguments)) { UseShellExecute = false });
			// A GET of the folder path gives an empty file name, so reading it fails and the
			// server answers 500: a WebException with a response, which ends the wait; a refused
			// connection has no response and waits again, up to 100 times 100 ms.
			for ( int i=0; i<100 ; i++ ) // wait for any answer, an error too: the server listens
				try
				{
					WebRequest.Create( server + "/").GetResponse().Close();
				}
				catch ( WebException ex)
				{
					if ( ex.Response != null)
						break;
					Thread.Sleep( 100);
				}
			WriteRegistry( "smartShellServer", server);
			return server;
		}

		/// <summary>
		/// Runs SmartShell's Main in this process, answering every message box with the given answer
		/// and closing the splash screen if closeSplash is set. Returns the messages shown.
		/// </summary>
		private static List<string> RunMain( DialogResult answer, bool closeSplash)
		{
			List<string> messages = new List<string>();
			// Running the entry point on its own thread leaves this thread free to watch the forms
			// it opens; Main gets an empty argument array.
			Thread main = new Thread( () => typeof( SmartShell).Assembly.EntryPoint.Invoke( null, new object[] { new string[0] }));
			main.Start();
			while ( !main.Join( 100))
				try
				{
					foreach ( Form form in Application.OpenForms)
					{
						// Mono's message box keeps its text in msgbox_text
						FieldInfo text = form.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						// Only visible boxes still without a result are recorded, so a box
						// answered in an earlier pass but not yet closed is not counted twice.
						if ( text != null && form.Visible && form.DialogResult == DialogResult.None)
						{
							messages.Add( (string)text.GetValue( form));
							// Invoke makes the change on the thread that owns the form; setting
							// DialogResult closes the modal box with that answer.
							form.Invoke( new MethodInvoker( () => form.DialogResult = answer));
						}
						else if ( closeSplash && form is FormSplash && form.Visible)
							form.Invoke( new MethodInvoker( form.Close));
					}
				}
				catch ( InvalidOperationException )
				{} // the forms changed while they were looked at: look again
			return messages;
		}

		private static void WaitFor( string fileName)
		{
			// Gives up after about ten seconds without failing, leaving the assertions that follow
			// to read the file.
			for ( int i=0; i<100 && !File.Exists( fileName) ; i++ )
				Thread.Sleep( 100);
		}

		[Fact]
		public void UpdateRun_SynchronisesFilesForgetsRemovedOnesAndStartsTheApplication()
		{
			string published = Directory.CreateDirectory( Path.Combine( _folder, "published")).FullName;
			string install = Directory.CreateDirectory( Path.Combine( _folder, "install")).FullName;
			File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "PeerOrganizer.exe"), Path.Combine( published, "PeerOrganizer.exe"));
			File.WriteAllText( Path.Combine( published, "data.bin"), "server content");
			File.WriteAllText( Path.Combine( install, "data.bin"), "old content");
			File.WriteAllText( Path.Combine( install, "removed.bin"), "no longer published");
			// The list holds full paths, each ended by "|": removed.bin is listed but no longer
			// published, data.bin is listed and differs from the published copy.
			WriteRegistry( "smartShellFiles", install + "\\removed.bin|" + install + "\\data.bin|");
			foreach ( string fileName in Directory.GetFiles( AppDomain.CurrentDomain.BaseDirectory, "S*.*"))
				File.Copy( fileName, Path.Combine( install, Path.GetFileName( fileName))); // SmartShell.exe with what it loads
			string server = StartServer( published, "");

			// started as from a shortcut whose working folder is not the install folder
			ProcessStartInfo startInfo = new ProcessStartInfo( "mono", "\"" + Path.Combine( install, "SmartShell.exe") + "\"");
			startInfo.UseShellExecute = false;
			// PeerOrganizer writes PeerOrganizer.args into its current folder, which is why the
			// file is looked for in _folder and not in install.
			startInfo.WorkingDirectory = _folder;
			// MONO_IOMAP=all lets mono accept backslash separators, such as those in the
			// smartShellFiles list and in SmartFileUpdater's localPath + "\\" + name.
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			Assert.True( Process.Start( startInfo).WaitForExit( 60000));
			WaitFor( Path.Combine( _folder, "PeerOrganizer.args"));

			Assert.Equal( "server content", File.ReadAllText( Path.Combine( install, "data.bin")));
			Assert.True( File.Exists( Path.Combine( install, "PeerOrganizer.exe")));
			Assert.False( File.Exists( Path.Combine( install, "removed.bin")));
			// PeerOrganizer joins its arguments with spaces, so this text shows it got -run,
			// -server and the server address.
			Assert.Equal( "-run -server " + server, File.ReadAllText( Path.Combine( _folder, "PeerOrganizer.args")));
		}

		[Fact]
		public void Service_AnswersTheFileListAsynchronously()
		{
			File.WriteAllText( Path.Combine( _folder, "data.bin"), "server content");
			SmartShellService.SmartShellService service = new SmartShellService.SmartShellService();
			service.Url = StartServer( _folder, "") + "/SmartShellService.asmx";
			string setupFileDownloadLocation, startAssemblyName;

			// Begin with no callback or state, then End waits for the answer; the server got no
			// minimum version, so it sends no setup location.
			SmartFileUpdater[] updaters = service.EndRetrieveAssembliesInfo( service.BeginRetrieveAssembliesInfo( "1.0.0.0", null, null),
				out setupFileDownloadLocation, out startAssemblyName);

			Assert.Equal( "data.bin", updaters[0].FileInfo.FileName);
			// "server content" is 14 characters, 14 bytes.
			Assert.Equal( 14, updaters[0].FileInfo.FileSize);
			// DownloadUrl is built relative to the request URL, so
			// .../PeerOrganizer/SmartShellService.asmx leads to .../PeerOrganizer/data.bin on the
			// same server.
			Assert.Equal( "server content", new WebClient().DownloadString( updaters[0].DownloadUrl));
			Assert.Null( setupFileDownloadLocation);
			Assert.Equal( "PeerOrganizer.exe", startAssemblyName);
		}

		[Fact]
		public void Main_WithoutServerAddress_ReportsItAndExits()
		{
			WriteRegistry( "smartShellServer", null);
			Assert.Contains( "server address not found", Assert.Single( RunMain( DialogResult.OK, false)));
		}

		[Fact]
		public void Main_ForcedSetup_OpensTheBrowserOnTheSetupLocation()
		{
			string path = Environment.GetEnvironmentVariable( "PATH");
			// A shell script named iexplore, put first on PATH, records in iexplore.args the
			// arguments it is started with.
			File.WriteAllText( Path.Combine( _folder, "iexplore"), "#!/bin/sh\necho \"$*\" > \"" + _folder + "/iexplore.args\"\n");
			Process.Start( "chmod", "+x \"" + _folder + "/iexplore\"").WaitForExit();
			Environment.SetEnvironmentVariable( "PATH", _folder + ":" + path);
			// A client below version 99.0 gets the setup location in the answer, and the Yes
			// answer accepts the install.
			StartServer( _folder, "99.0 http://localhost/PeerOrganizerSetup.exe");
			try
			{
				Assert.Contains( "install the new version", Assert.Single( RunMain( DialogResult.Yes, false)));
			}
			finally
			{
				// PATH is process-wide and later tests start mono through it, so it is put back
				// even when the assertion fails.
				Environment.SetEnvironmentVariable( "PATH", path);
			}
			WaitFor( Path.Combine( _folder, "iexplore.args"));
			// echo "$*" writes the arguments joined by spaces plus a newline, so the one URL is
			// followed by "\n".
			Assert.Equal( "http://localhost/PeerOrganizerSetup.exe\n", File.ReadAllText( Path.Combine( _folder, "iexplore.args")));
		}

		[Fact]
		public void Main_ServerWithoutFileList_DeletesManagedFilesAndReportsIt()
		{
			File.WriteAllText( Path.Combine( _folder, "a.bin"), "");
			WriteRegistry( "smartShellFiles", Path.Combine( _folder, "a.bin") + "|");
			// The published folder does not exist, so the answer holds no file list, only the
			// start assembly name.
			StartServer( Path.Combine( _folder, "not published"), "");

			Assert.Contains( "Server didi not respond properly", Assert.Single( RunMain( DialogResult.OK, false)));
			Assert.False( File.Exists( Path.Combine( _folder, "a.bin")));
			// The list is emptied to "", not deleted.
			Assert.Equal( "", ReadRegistry( "smartShellFiles"));
		}

		[Fact]
		public void Main_ServerUnreachable_ReportsTheError()
		{
			// FreePort released the port, so nothing listens there and the connection is refused.
			WriteRegistry( "smartShellServer", "http://127.0.0.1:" + FreePort());
			Assert.Contains( "Error occured during loading the application", Assert.Single( RunMain( DialogResult.OK, false)));
		}

		[Fact]
		public void Main_ClosingTheSplashScreen_AbortsTheUpdate()
		{
			// This listener accepts connections but never answers, so the update hangs until the
			// splash screen is closed.
			TcpListener silentServer = new TcpListener( IPAddress.Loopback, 0);
			silentServer.Start();
			WriteRegistry( "smartShellServer", "http://127.0.0.1:" + ((IPEndPoint)silentServer.LocalEndpoint).Port);
			try
			{
				// Closing the splash brings up no message box.
				Assert.Empty( RunMain( DialogResult.OK, true));
				// The private static _updaterThread is read through reflection; its ending within
				// ten seconds shows the update itself stopped, not only its window.
				Thread updater = (Thread)typeof( SmartShell).GetField( "_updaterThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue( null);
				Assert.True( updater.Join( 10000));
			}
			finally
			{
				silentServer.Stop();
			}
		}

		[Fact]
		public void Uninstall_DeletesEveryManagedFileAndEmptiesTheList()
		{
			File.WriteAllText( Path.Combine( _folder, "a.bin"), "");
			File.WriteAllText( Path.Combine( _folder, "b.bin"), "");
			WriteRegistry( "smartShellFiles", Path.Combine( _folder, "a.bin") + "|" + Path.Combine( _folder, "b.bin") + "|");

			// Runs the uninstall with an empty saved state.
			new SmartShellInstaller().Uninstall( new Hashtable());

			Assert.False( File.Exists( Path.Combine( _folder, "a.bin")));
			Assert.False( File.Exists( Path.Combine( _folder, "b.bin")));
			Assert.Equal( "", ReadRegistry( "smartShellFiles"));
		}
	}
}
