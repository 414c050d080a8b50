// Stand-in for the application that SmartShell starts, which is not part of this project:
// it prints the arguments it got and writes them to PeerOrganizer.args in its current folder.
using System;
using System.IO;

namespace PeerOrganizer
{
	/// <summary>
	/// Shows that SmartShell started the application, and how
	/// </summary>
	public abstract class PeerOrganizer
	{
		static void Main( string[] args)
		{
			string arguments = String.Join( " ", args);
			Console.WriteLine( "PeerOrganizer started with: " + arguments);
			File.WriteAllText( "PeerOrganizer.args", arguments);
		}
	}
}
