/*
 * Drives the directory tree control the way a program and its user would. Each test builds folders
 * under its own temp folder, points KRC_ROOT or MPR_ROOT at them, calls InitLevels, then expands
 * and selects nodes of the control's TreeView. It checks node texts, image indexes, the
 * PathChanged infos collected in changes and the SendInfo messages collected in infos. The
 * constructor hooks up both collectors before any test runs. Dispose deletes the temp folder and
 * clears both process-wide environment variables, so a root set by one test does not carry over
 * into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FileSys32Def;
using Xunit;

namespace BelneVel.FileSys.Tests
{
	/// <summary>
	///    The control hosted in a Form as a program does; nodes expanded and selected as a user would.
	/// </summary>
	public class DirViewCtrlTests : IDisposable
	{
		private Form			form;
		private DirViewCtrl		dirView;
		private TreeView		tree;
		private string			temp;
		/// <summary>
		/// Every PathChanged info in arrival order; LastChange reads the newest one.
		/// </summary>
		private List<DirViewCtrl.NodeInfo> changes = new List<DirViewCtrl.NodeInfo>();
		/// <summary>
		/// Each entry is the PathEvents name, a space, then the parameters joined by spaces, e.g.
		/// "DirCreated &lt;temp&gt;\new"; WaitForInfo builds the same text to find it.
		/// </summary>
		private List<string>	infos	= new List<string>();

		public DirViewCtrlTests()
		{
			// The GUID in "N" format (32 hex digits, no dashes) gives each test a folder of its
			// own.
			temp				= Path.Combine( Path.GetTempPath(), "DirViewCtrlTests" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( temp );

			form				= new Form();
			dirView				= new DirViewCtrl();
			form.Controls.Add( dirView );
			form.Show();
			// The TreeView is taken as the control's first child, so the tests can read and drive
			// its nodes directly.
			tree				= (TreeView) dirView.Controls[ 0 ];
			dirView.PathChanged	+= delegate( object sender, DirViewCtrl.PathChangedEventArgs ea ) { changes.Add( ea.Info ); };
			// Casting id to PathEvents turns the number into the enum name used in the text.
			dirView.SendInfo	= delegate( int id, string[] parameter ) { infos.Add( (PathEvents) id + " " + string.Join( " ", parameter ) ); };
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete( temp, true );
			Environment.SetEnvironmentVariable( "KRC_ROOT", null );
			Environment.SetEnvironmentVariable( "MPR_ROOT", null );
		}

		/// <summary>
		/// Creates each relative path together with any missing parent folders, and returns temp so
		/// a caller can assign it to KRC_ROOT or MPR_ROOT or combine it.
		/// </summary>
		private string MakeDirs( params string[] relPaths )
		{
			foreach( string relPath in relPaths )
			{
				Directory.CreateDirectory( Path.Combine( temp, relPath ) );
			}

			return temp;
		}

		/// <summary>
		/// Gives the first direct child whose text matches exactly, or null; a wrong name then
		/// fails as a NullReferenceException on the next call.
		/// </summary>
		private static TreeNode Child( TreeNode node, string text )
		{
			foreach( TreeNode child in node.Nodes )
			{
				if( child.Text == text )
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Sorting makes the result independent of node order: children "b" and "a" give "a,b".
		/// </summary>
		private static string Names( TreeNode node )
		{
			List<string> names = new List<string>();

			foreach( TreeNode child in node.Nodes )
			{
				names.Add( child.Text );
			}

			names.Sort();
			return string.Join( ",", names );
		}

		// expands the local drive "/" down to path
		private TreeNode ExpandLocal( string path )
		{
			TreeNode node = Child( tree.Nodes[ 0 ], "/" );
			node.Expand();

			// The path is split on '/' only, and empty parts are dropped. Each part must match a
			// node text, and each node is expanded before its children are searched: "/x/y"
			// expands "/", then "x", then "y".
			foreach( string part in path.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				node = Child( node, part );
				node.Expand();
			}

			return node;
		}

		// pumps the control's message loop until the watcher's event has come through SendInfo
		private void WaitForInfo( PathEvents id, params string[] parameter )
		{
			string info		= id + " " + string.Join( " ", parameter );
			// Waits at most 10 seconds. Application.DoEvents lets the control handle its queued
			// messages on this thread between checks.
			DateTime end	= DateTime.Now.AddSeconds( 10 );

			while( !infos.Contains( info ) && DateTime.Now < end )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep( 10 );
			}

			// If the wait ran out, this assertion fails with the list of messages that did arrive.
			Assert.Contains( info, infos );
		}

		private DirViewCtrl.NodeInfo LastChange
		{
			get
			{
				return changes[ changes.Count - 1 ];
			}
		}

		[Fact]
		public void LocalTreeListsVisibleFolders()
		{
			MakeDirs( "a", "b", ".c" );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLLocalAll, (int) DirViewCtrl.PL.PLNoneCheck );

			Assert.Equal( "local drives", tree.Nodes[ 0 ].Text );
			// ".c" is missing from the expected list, so folders whose names start with a dot are
			// expected to be hidden.
			Assert.Equal( "a,b", Names( ExpandLocal( temp ) ) );
		}

		[Fact]
		public void KrcViewShowsFoldersOfKrcRoot()
		{
			Environment.SetEnvironmentVariable( "KRC_ROOT", MakeDirs( "R1/Program", "STEU" ) );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLKrc, (int) DirViewCtrl.PL.PLDirCheck );

			TreeNode krcRoot = tree.Nodes[ 0 ];
			Assert.Equal( @"KRC:\", krcRoot.Text );
			Assert.Equal( "R1,STEU", Names( krcRoot ) );
			// R1's children are only checked after R1 has been expanded.
			Child( krcRoot, "R1" ).Expand();
			Assert.Equal( "Program", Names( Child( krcRoot, "R1" ) ) );
		}

		[Fact]
		public void KrcViewShowsErrorForMissingKrcRoot()
		{
			Environment.SetEnvironmentVariable( "KRC_ROOT", Path.Combine( temp, "missing" ) );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLKrc, (int) DirViewCtrl.PL.PLDirCheck );

			// A root text that starts with "(" is taken as the error node.
			Assert.StartsWith( "(", tree.Nodes[ 0 ].Text );
		}

		[Fact]
		public void NetworkTreeBrowsesSharesAndReportsNoRootAbove()
		{
			Environment.SetEnvironmentVariable( "MPR_ROOT", MakeDirs( "Net/DOM/SRV/share1/sub", "Net/DOM/SRV/share2" ) );
			// "printer" is a file, and the server is expected to list only the two share folders.
			File.WriteAllText( Path.Combine( temp, "Net/DOM/SRV/printer" ), "" );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLNetwork, (int) DirViewCtrl.PL.PLNoneCheck );

			// Nodes[1], because the local drives node stays at Nodes[0].
			TreeNode network = tree.Nodes[ 1 ];
			Assert.Equal( "network", network.Text );
			Assert.Equal( "Net", Names( network ) );
			TreeNode node = Child( network, "Net" );
			node.Expand();
			Assert.Equal( "DOM", Names( node ) );
			node = Child( node, "DOM" );
			node.Expand();
			Assert.Equal( "SRV", Names( node ) );
			TreeNode server = Child( node, "SRV" );
			server.Expand();
			Assert.Equal( "share1,share2", Names( server ) );
			TreeNode share = Child( server, "share1" );
			share.Expand();
			Assert.Equal( "sub", Names( share ) );

			tree.SelectedNode = share;
			Assert.Equal( Path.Combine( temp, "Net/DOM/SRV/share1" ), LastChange.Path );
			tree.SelectedNode = server;
			// Selecting the server node is expected to report an empty path.
			Assert.Equal( "", LastChange.Path );
		}

		[Fact]
		public void NetworkTreeShowsErrorWithoutNetwork()
		{
			dirView.InitLevels( (int) DirViewCtrl.SL.SLNetwork, (int) DirViewCtrl.PL.PLNoneCheck );

			Assert.Equal( "local drives", tree.Nodes[ 0 ].Text );
			Assert.StartsWith( "(", tree.Nodes[ 1 ].Text );
		}

		[Fact]
		public void PlausibleAndCommonFoldersAreMarkedAndReported()
		{
			string arch = Path.Combine( MakeDirs( "arch/ARCHIVE1/R1", "arch/COMMON_FILES/STEU", "arch/plain/x" ), "arch" );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLLocalAll, (int) DirViewCtrl.PL.PLDirCheck );

			TreeNode archNode	= ExpandLocal( arch );
			TreeNode common		= Child( archNode, "COMMON_FILES" );
			Assert.Equal( (int) RT.RTPlausible, Child( archNode, "ARCHIVE1" ).ImageIndex );
			Assert.Equal( (int) RT.RTCommonFolder, common.ImageIndex );
			Assert.Equal( (int) IN.O, Child( archNode, "plain" ).ImageIndex );

			tree.SelectedNode = Child( archNode, "ARCHIVE1" );
			Assert.True( LastChange.Plausible );
			tree.SelectedNode = common;
			Assert.True( LastChange.CommonRoot );
			// RelPath uses backslashes and starts at the "arch" folder, not at temp.
			Assert.Equal( @"arch\COMMON_FILES", LastChange.RelPath );
			common.Expand();
			tree.SelectedNode = Child( common, "STEU" );
			// For a folder below COMMON_FILES, CommonPath is expected to be the COMMON_FILES
			// folder itself.
			Assert.Equal( Path.Combine( arch, "COMMON_FILES" ), LastChange.CommonPath );
			Assert.Equal( @"arch\COMMON_FILES\STEU", LastChange.RelPath );
		}

		[Fact]
		public void WatcherSendsFolderChanges()
		{
			MakeDirs( "old" );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLLocalAll, (int) DirViewCtrl.PL.PLNoneCheck );
			dirView.FileSysWatcherActive = true;
			TreeNode folder = ExpandLocal( temp );
			tree.SelectedNode = folder;

			Directory.CreateDirectory( Path.Combine( temp, "new" ) );
			WaitForInfo( PathEvents.DirCreated, Path.Combine( temp, "new" ) );
			Directory.Move( Path.Combine( temp, "new" ), Path.Combine( temp, "new2" ) );
			// A rename is reported with the old full path and the new name only.
			WaitForInfo( PathEvents.DirOnOtherRenamed, Path.Combine( temp, "new" ), "new2" );
			tree.SelectedNode = Child( folder, "old" );
			Directory.Delete( Path.Combine( temp, "old" ) );
			WaitForInfo( PathEvents.DirDeleted, Path.Combine( temp, "old" ) );

			// events that come in while the local root, which has no path, is selected
			Directory.Move( Path.Combine( temp, "new2" ), Path.Combine( temp, "new3" ) );
			Directory.Delete( Path.Combine( temp, "new3" ) );
			// The sleep does not pump messages, so both events arrive while "old" is still
			// selected. After the root is selected they are expected as events on another folder.
			System.Threading.Thread.Sleep( 1000 );
			tree.SelectedNode = tree.Nodes[ 0 ];
			WaitForInfo( PathEvents.DirOnOtherRenamed, Path.Combine( temp, "new2" ), "new3" );
			WaitForInfo( PathEvents.DirOnOtherDeleted, Path.Combine( temp, "new3" ) );
		}

		[Fact]
		public void RemovedDeviceIsToldOnce()
		{
			// Bit 'C' - 'A' = 2, i.e. the value 4, marks drive C as removed.
			dirView.RemovedDevices = 1 << ( 'C' - 'A' );

			Assert.False( dirView.CheckDeviceRemoved( temp ) );
			Assert.True( dirView.CheckDeviceRemoved( @"C:\KRC" ) );
			// A second check of the same drive gives false, so the removal is reported once.
			Assert.False( dirView.CheckDeviceRemoved( @"C:\KRC" ) );
		}

		[Fact]
		public void PathSelectRebuildsKrcView()
		{
			Environment.SetEnvironmentVariable( "KRC_ROOT", MakeDirs( "R1" ) );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLKrc, (int) DirViewCtrl.PL.PLDirCheck );
			// R2 is created after the tree was built; setting PathSelect to KRC:\ is expected to
			// show it.
			MakeDirs( "R2" );

			dirView.PathSelect = @"KRC:\";
			Assert.Equal( "R1,R2", Names( tree.Nodes[ 0 ] ) );
		}

		[Fact]
		public void RootNameIsSetAndRemoveAllEmptiesTree()
		{
			dirView.InitLevels( (int) DirViewCtrl.SL.SLLocalAll, (int) DirViewCtrl.PL.PLNoneCheck );

			dirView.LocalRootName = "Lokal";
			// An empty name is expected to leave the previous name "Lokal" in place.
			dirView.LocalRootName = "";
			Assert.Equal( "Lokal", tree.Nodes[ 0 ].Text );
			dirView.RemoveAll();
			Assert.Empty( tree.Nodes );
			// RemoveAll is expected to raise PathChanged with an empty path.
			Assert.Equal( "", LastChange.Path );
		}
	}
}
