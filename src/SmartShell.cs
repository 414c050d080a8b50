using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Collections.Specialized;
using Microsoft.Win32;

using SmartShellSupport;

namespace SmartShell
{
	/// <summary>
	/// PeerOrganizer launcher app. 
	/// First, it takes care of updating eventually modified files
	/// Then, it launches the real application
	/// </summary>
	public abstract class SmartShell
	{
		// Path holding SmartShell installation. This variable is initialized in the static contructor below
		private static readonly String LocalPath; 

		// Registry settings variable
		private static readonly RegistryKey RegistryKeyValue;
		private static readonly string RegistryValueServer = "smartShellServer";

		private static readonly String RegistryValueSmartShellFiles = "smartShellFiles"; // the variable represents a relative path and filename. Paths are separated by RegistryFileSplitterSymbol
		private const char RegistryFileSplitterSymbol = '|';

		/// <summary>
		/// The application's main window. A splash screen is displayed during the upgrade process.
		/// </summary>
		private static FormSplash _mainForm;
		private static Thread _updaterThread;

		// This variable represents the network connection to the update web service.
		static readonly SmartShellService.SmartShellService Service = new SmartShellService.SmartShellService() ;

		/// <summary>
		/// Main application entry point
		/// </summary>
		[STAThread]
		static void Main( string[] args)
		{
			if ( RegistryKeyValue.GetValue( RegistryValueServer) == null ||
				((string)RegistryKeyValue.GetValue( RegistryValueServer) ).Length == 0)
			{
				MessageBox.Show("Error - server address not found. Application can not continue. Reinstall may be needed.");
				return ;
			}

			// change the service URL to the server base dir.
			Service.Url = (string)RegistryKeyValue.GetValue( RegistryValueServer ) + "/SmartShellService.asmx";

			// set up the splash screen. This screen is displayed as long as we check if there is an 
			// update existing on the server
			_mainForm = new FormSplash();
			_mainForm.Load += new EventHandler(_mainForm_Load);
			_mainForm.Closing += new CancelEventHandler(_mainForm_Closing);
			
			// create and start a thread that is used to check udpates.
			_updaterThread = new Thread(new ThreadStart(RunSmartShell));
			_updaterThread.Name = "StartSmartShell Thread";
			_updaterThread.Start();
			
			// wait for a moment before displaying the splash screen. This prevents a fast flickering window
			Thread.Sleep(1500);

			// if no update is needed anymore, do not show the splash screen.			
			if ( _updaterThread.IsAlive )
				Application.Run( _mainForm);
		}

		///<summary>
		/// called when the splashscreen is loaded; exits if the updater thread is already finished
		/// </summary>
		static void _mainForm_Load(object sender, System.EventArgs e)
		{
			// in case the updater thread has been finished and the main form
			// is still not closed, close it.
			if ( !_updaterThread.IsAlive )
				Application.Exit();
		}
	
		static void _mainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// the updater thread is still running, because the user manually closed
			// the progress bar while the updater was still working. 
			// => we need to kill the thread and close the application.
			// Application.Exit raises Closing too: once when called below, and on the updater thread when it is done.
			_mainForm.Closing -= new CancelEventHandler(_mainForm_Closing);
			if ( Thread.CurrentThread != _updaterThread )
				_updaterThread.Abort();
			Application.Exit();
		}
		
		/// <summary>
		/// Checks updates and launches the real application when done
		/// </summary>
		static void RunSmartShell()
		{
			try
			{
				// perform update
				PerformSmartShellUpdate();
			}
			catch ( System.Threading.ThreadAbortException )
			{
				// during Thread.Abort(), this exception is thrown. We do not need
				// to handle it. Instead, we immediately leave this method and close the application.
				return;
			}
			catch ( Exception ex)
			{
				// Under Mono, an abort during a web request arrives as a WebException: leave as above.
				if ( ( Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested ) != 0 )
					return;

				// Oups, an error with the application update. Just inform the client.	
				// he may have to call support for installing a new release.
				MessageBox.Show( "Error occured during loading the application :\n" + ex.Message +
					"\n\nApplication will now close.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			// leave the application as all updates are done and the application launched.
			Application.Exit();
		}
	
		/// <summary>
		/// std function: Clean unimportant PeerOrganizer files from the local harddrive
		/// </summary>
		/// <param name="currentlyManagedFilesUpdaters">files to keep. can be null, in that case, all managed files are deleted</param>
		public static void CleanLocalManagedFiles( SmartFileUpdater[] currentlyManagedFilesUpdaters)
		{
			lock ( RegistryKeyValue )
			{
				// retrieve the list of files that are registered as managed by SmartShell.
				string[] oldManagedFiles = new string[]{};
				if ( RegistryKeyValue.GetValue( RegistryValueSmartShellFiles ) != null &&
					RegistryKeyValue.GetValue( RegistryValueSmartShellFiles ).ToString().Length > 0)
					oldManagedFiles = RegistryKeyValue.GetValue( RegistryValueSmartShellFiles ).ToString().Split( RegistryFileSplitterSymbol);

				// create a list of all those file that are still managed
				StringCollection currentlyManagedFiles = new StringCollection();
				if ( currentlyManagedFilesUpdaters != null )
				{
					foreach ( SmartFileUpdater updater in currentlyManagedFilesUpdaters)
						currentlyManagedFiles.Add( LocalPath + "\\" + updater.FileInfo.FileName);			
				}
				
				// delete all those file that were managed, but are not anymore 
				foreach ( string fileName in oldManagedFiles)
				{
					if ( !currentlyManagedFiles.Contains( fileName) && fileName.Length > 0)
						try
						{
							File.Delete( fileName);
						}
						catch ( System.Exception )
						{
							currentlyManagedFiles.Add( fileName); // do not worry, if this does not work this time, we get a next chance at the next startup.
						}
				}
			
				// save registry entry to contain the list of those files that are currently managed.
				string newManagedFileTokenizedString="";
				foreach ( string fileName in currentlyManagedFiles)
					newManagedFileTokenizedString += fileName + RegistryFileSplitterSymbol;
				RegistryKeyValue.SetValue( RegistryValueSmartShellFiles, newManagedFileTokenizedString);
			}
		}

		/// <summary>
		/// Std function: Retrieve information from local files that match the information returned by the server
		/// </summary>
		private static SmartFileVersionInfo[] RetrieveMatchingLocalInfos( SmartFileUpdater[] smartFileUpdaters )
		{
			SmartFileVersionInfo[] matchingLocalInfos = new SmartFileVersionInfo[ smartFileUpdaters.Length];
			SmartFileVersionInfo[] allLocalInfos = SmartFileVersionInfo.GetDirectoryFilesInfo( LocalPath );
			for ( int i=0; i<smartFileUpdaters.Length ; i++ )
			{
				SmartFileUpdater updater = smartFileUpdaters[i];
				foreach ( SmartFileVersionInfo localInfo in allLocalInfos)
					if ( localInfo.FileName == updater.FileInfo.FileName)
					{
						matchingLocalInfos[i] = localInfo;
						break;
					}
			}
			return matchingLocalInfos;
		}

		/// <summary>
		/// std function: Calls the server to check which files are outdated + launch the real application
		/// </summary>
		private static void PerformSmartShellUpdate()
		{
			string startAssemblyName;
			string forcedSetupFileDownloadLocation;
			string smartShellVersion = SmartFileVersionInfo.GetCurrentAssemblyVersion();	
			
			// retrieve application information fromt he server
			SmartFileUpdater[] smartFileUpdaters = Service.RetrieveAssembliesInfo( smartShellVersion,
				out forcedSetupFileDownloadLocation, out startAssemblyName );
			
			// if the setup file download location is not empty, it means that we have to download a new version
			// of SmartShell that is not down compatible => view this in a different method
			if ( forcedSetupFileDownloadLocation != null && forcedSetupFileDownloadLocation.Length > 0)
			{
				PerformForcedSetupFileDownload( forcedSetupFileDownloadLocation);
				return ;
			}
			
			// some problem with the server connection.
			if ( smartFileUpdaters == null)
			{
				CleanLocalManagedFiles( null);
				MessageBox.Show("Server didi not respond properly. Please try again or contact the support.", "Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);				
				return;
			}

			// delete all unmanaged or removed files - they got a new name with the changes
			CleanLocalManagedFiles( smartFileUpdaters);

			// retrieve local info for those files
			SmartFileVersionInfo[] matchingLocalInfos = RetrieveMatchingLocalInfos( smartFileUpdaters);
		
			// if any files needs changes, do it.
			if ( UpdateNeeded( smartFileUpdaters, matchingLocalInfos) )
				for( int i=0; i<smartFileUpdaters.Length ; i++ )
				{
					SmartFileUpdater fileUpdater = smartFileUpdaters[i];
					if ( _mainForm.IsHandleCreated)
					{
						_mainForm.Invoke( new FormSplash.SetFileInfosDelegate( _mainForm.SetFileInfos), new object[] { smartFileUpdaters} );
						_mainForm.Invoke( new FormSplash.SetFileStepDelegate( _mainForm.SetFileStep), new object[] { i} );
					}
					fileUpdater.UpdateLocalFile( matchingLocalInfos[i], LocalPath);
					Thread.Sleep( 200); // give other processes a chance to catch any CPU time
				}

			// everything is updated, now run the application.
			LaunchApplication( startAssemblyName);
		}

		/// <summary>
		/// Checks if any server-side files are different from their local counterpart.
		/// </summary>
		private static bool UpdateNeeded( SmartFileUpdater[] smartFileUpdaters, SmartFileVersionInfo[] matchingLocalInfos)
		{
			for ( int i=0; i<smartFileUpdaters.Length ; i++ )
				if ( smartFileUpdaters[i].IsLocalFileOutdated( matchingLocalInfos[i] ))
					return true;
			return false;
		}

		/// <summary>
		/// Launches the real application
		/// </summary>
		private static void LaunchApplication( string startAssemblyName)
		{
			Process process = new Process();
			process.StartInfo.FileName = LocalPath+"\\"+startAssemblyName;
			process.StartInfo.Arguments = "-run -server " + RegistryKeyValue.GetValue( RegistryValueServer);
			process.Start(); 
		}
		
		/// <summary>
		/// std function: starts a PeerOrganizer setup that needs to be downloaded first from the server
		/// </summary>
		private static void PerformForcedSetupFileDownload( string  forcedSetupFileDownloadLocation)
		{
			if ( MessageBox.Show("Your application module is too old. You need to install the new version. \n",
				"Error - application needs manual update.", MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes)
			{
				Process process = new Process();
				process.StartInfo.FileName = "iexplore";
				process.StartInfo.Arguments = forcedSetupFileDownloadLocation;
				process.Start(); 
			}
		}

		///<summary>
		/// Static contructor of the class SmartShell
		/// Basically has to initialize all those variables that need static constructor: the executing path, and the registry key.
		///</summary>
		static SmartShell() 
		{
			LocalPath = Path.GetDirectoryName( typeof( SmartShell).Assembly.Location); // Set the path in which SmartShell.exe is currently located
			RegistryKeyValue = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Northwind Tools\PeerOrganizer\");
		}
	}
}
