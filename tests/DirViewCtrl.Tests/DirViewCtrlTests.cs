using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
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
		private List<DirViewCtrl.NodeInfo> changes = new List<DirViewCtrl.NodeInfo>();

		public DirViewCtrlTests()
		{
			temp				= Path.Combine( Path.GetTempPath(), "DirViewCtrlTests" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( temp );

			form				= new Form();
			dirView				= new DirViewCtrl();
			form.Controls.Add( dirView );
			form.Show();
			tree				= (TreeView) dirView.Controls[ 0 ];
			dirView.PathChanged	+= delegate( object sender, DirViewCtrl.PathChangedEventArgs ea ) { changes.Add( ea.Info ); };
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete( temp, true );
			Environment.SetEnvironmentVariable( "KRC_ROOT", null );
			Environment.SetEnvironmentVariable( "MPR_ROOT", null );
		}

		private string MakeDirs( params string[] relPaths )
		{
			foreach( string relPath in relPaths )
			{
				Directory.CreateDirectory( Path.Combine( temp, relPath ) );
			}

			return temp;
		}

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

			foreach( string part in path.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				node = Child( node, part );
				node.Expand();
			}

			return node;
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
			Child( krcRoot, "R1" ).Expand();
			Assert.Equal( "Program", Names( Child( krcRoot, "R1" ) ) );
		}

		[Fact]
		public void KrcViewShowsErrorForMissingKrcRoot()
		{
			Environment.SetEnvironmentVariable( "KRC_ROOT", Path.Combine( temp, "missing" ) );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLKrc, (int) DirViewCtrl.PL.PLDirCheck );

			Assert.StartsWith( "(", tree.Nodes[ 0 ].Text );
		}

		[Fact]
		public void NetworkTreeBrowsesSharesAndReportsNoRootAbove()
		{
			Environment.SetEnvironmentVariable( "MPR_ROOT", MakeDirs( "Net/DOM/SRV/share1/sub", "Net/DOM/SRV/share2" ) );
			File.WriteAllText( Path.Combine( temp, "Net/DOM/SRV/printer" ), "" );
			dirView.InitLevels( (int) DirViewCtrl.SL.SLNetwork, (int) DirViewCtrl.PL.PLNoneCheck );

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
			Assert.Equal( "", LastChange.Path );
		}

		[Fact]
		public void NetworkTreeShowsErrorWithoutNetwork()
		{
			dirView.InitLevels( (int) DirViewCtrl.SL.SLNetwork, (int) DirViewCtrl.PL.PLNoneCheck );

			Assert.Equal( "local drives", tree.Nodes[ 0 ].Text );
			Assert.StartsWith( "(", tree.Nodes[ 1 ].Text );
		}
	}
}
