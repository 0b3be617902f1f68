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

		public DirViewCtrlTests()
		{
			temp				= Path.Combine( Path.GetTempPath(), "DirViewCtrlTests" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( temp );

			form				= new Form();
			dirView				= new DirViewCtrl();
			form.Controls.Add( dirView );
			form.Show();
			tree				= (TreeView) dirView.Controls[ 0 ];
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
	}
}
