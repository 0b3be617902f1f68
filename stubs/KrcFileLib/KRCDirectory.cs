// Stand-in for the controller's BelneVel.KrcFileLib, which is not to be had here: serves the virtual
// KRC:\ drive from the folder named by the environment variable KRC_ROOT (unset: C:\KRC\ROBOTER\KRC,
// where a controller keeps KRC:\).
using System;
using System.IO;

namespace BelneVel.KrcFileLib
{
	public class KRCDirectory
	{
		/// <summary>
		/// Subfolders of a KRC path (KRC:\ or KRC:\A\B), each name followed by a backslash.
		/// </summary>
		public static string[] GetDirectories( string path )
		{
			string root		= Environment.GetEnvironmentVariable( "KRC_ROOT" );

			if( root == null || root.Length == 0 )
			{
				root		= @"C:\KRC\ROBOTER\KRC";
			}

			// KRC:\A\B => <root>/A/B
			string relPath	= path.Substring( "KRC:".Length ).Trim( '\\' ).Replace( '\\', Path.DirectorySeparatorChar );
			string[] dirs	= Directory.GetDirectories( Path.Combine( root, relPath ) );

			for( int i = 0; i < dirs.Length; i++ )
			{
				dirs[ i ]	= Path.GetFileName( dirs[ i ] ) + @"\";
			}

			return dirs;
		}
	}
}
