using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace SmartShell
{
	/// <summary>
	/// This installer automatically called by the installer when the package is being uninstalled.
	/// The idea is to perform a cleanup and delete all the managed files.
	/// </summary>
	[RunInstaller(true)]
	public class SmartShellInstaller : Installer
	{		
		/// <summary>
		///  Overriden install function. No extra code needed.
		/// </summary>
		public override void Install( IDictionary stateSaver)
		{
			base.Install (stateSaver);
		}

		/// <summary>
		///  Overriden uninstall function. This function is being called by the installer when
		///  packod should be removed. We just want to delete all files owned by SmartShell. Otherwise
		///  the directory could stay partially filled.
		/// </summary>
		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);
			SmartShell.CleanLocalManagedFiles( null);		
		}


		/// <summary>
		/// Overriden commit function. No extra code needed.
		/// </summary>
		public override void Commit(IDictionary savedState)
		{
			base.Commit (savedState);
		}

		/// <summary>
		/// Overriden rollback function. No extra code needed.
		/// </summary>
		public override void Rollback(IDictionary savedState)
		{
			base.Rollback (savedState);
		}
	}
}
