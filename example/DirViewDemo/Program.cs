/*
 * Parses optional support and plausibility levels from the command line and builds a form filled
 * by a DirViewCtrl. It wires the control's path-change event and info callback to console output,
 * applies the levels, optionally selects a starting path, and then runs the message loop.
 */
using System;
using System.Windows.Forms;
using BelneVel.FileSys;
using FileSys32Def;

namespace DirViewDemo
{
	/// <summary>
	///    Host of a DirViewCtrl: DirViewDemo.exe [supportLevel [plausibilityLevel [path]]]
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main( string[] args )
		{
			// Missing arguments fall back to the network support level and the directory-check
			// plausibility level; a non-numeric argument makes int.Parse throw before any window
			// appears.
			int supportLevel		= args.Length > 0 ? int.Parse( args[ 0 ] ) : (int) DirViewCtrl.SL.SLNetwork;
			int plausibilityLevel	= args.Length > 1 ? int.Parse( args[ 1 ] ) : (int) DirViewCtrl.PL.PLDirCheck;

			Form form				= new Form();
			DirViewCtrl dirView		= new DirViewCtrl();
			dirView.Dock			= DockStyle.Fill;
			form.Text				= "DirViewDemo";
			form.Controls.Add( dirView );

			dirView.PathChanged		+= new DirViewCtrl.PathChangedEventHandler( OnPathChanged );
			dirView.SendInfo		= new DirViewCtrl.SendInfoDelegate( OnSendInfo );
			dirView.InitLevels( supportLevel, plausibilityLevel );

			if( args.Length > 2 )
			{
				// The starting path is assigned only after InitLevels, so the levels are already
				// applied when it is selected.
				dirView.PathSelect	= args[ 2 ];
			}

			Application.Run( form );
		}

		private static void OnPathChanged( object sender, DirViewCtrl.PathChangedEventArgs ea )
		{
			Console.WriteLine( "PathChanged: Path={0} Plausible={1} CommonRoot={2} CommonPath={3} RelPath={4}",
				ea.Info.Path, ea.Info.Plausible, ea.Info.CommonRoot, ea.Info.CommonPath, ea.Info.RelPath );
		}

		private static void OnSendInfo( int id, params string[] parameter )
		{
			// The id is cast to PathEvents so it prints under its enum name where one matches.
			Console.WriteLine( "SendInfo: {0} {1}", (PathEvents) id, string.Join( " ", parameter ) );
		}
	}
}
