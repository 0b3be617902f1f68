using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FileSys32;
using FileSys32Def;
using BelneVel.KrcFileLib;

namespace BelneVel.FileSys
{
	/// <summary>
	///    Directory tree view for local, network and KRC folders.
	/// </summary>
	public class DirViewCtrl : UserControl
	{
		/// <summary>
		/// Read-only information about a tree node, passed on with path change events.
		/// </summary>
		public abstract class NodeInfo
		{
			protected bool		  propPlausible;
			protected bool		  propCommonRoot;
			protected string	  propPath;
			protected string	  propCommonPath;
			protected string	  propRelPath;
			protected string	  propZipPath;

			protected NodeInfo()
			{
			}

			public bool Plausible
			{
				get
				{
					return propPlausible;
				}
			}

			public bool CommonRoot
			{
				get
				{
					return propCommonRoot;
				}
			}

			public string Path
			{
				get
				{
					return propPath;
				}
			}

			public string CommonPath
			{
				get
				{
					return propCommonPath;
				}
			}

			public string RelPath
			{
				get
				{
					return propRelPath;
				}
			}

			public string ZipPath
			{
				get
				{
					return propZipPath;
				}
			}
		}

		/// <summary>
		/// Used to attach info to tagged tree nodes. 
		/// </summary>
		protected class NodeProp : NodeInfo
		{
			/// <summary>
			/// This stays 0 (ELNotExpaned) unless a constructor sets it, so nodes built from a path
			/// or network parameter start unexpanded.
			/// </summary>
			private short		  propExpLevel; // defined as enum EL

			private NetResParam	  propNetParam;

			public NodeProp( short expLevel )
			{
				propExpLevel		  = expLevel;
			}

			public NodeProp( string path )
			{
				propPath = path;
			}

			public NodeProp( string path, short expLevel )
			{
				propExpLevel		  = expLevel;
				propPath			  = path;
			}

			public NodeProp( NetResParam netParam )
			{
				propNetParam		  = netParam;
				// The node path of a network entry is its remote name.
				propPath			  = netParam.GetRemoteName();
			}
		    
			public short ExpLevel
			{
				get
				{
					return propExpLevel;
				}
				set
				{
					propExpLevel = value;
				}
			}

			public NetResParam NetParam
			{
				get
				{
					return propNetParam;
				}
			}

			/// <summary>
			/// These hide the read-only base properties with settable ones on the same fields.
			/// Readers holding a NodeInfo see the same values.
			/// </summary>
			public new bool Plausible
			{
				get
				{
					return propPlausible;
				}
				set
				{
					propPlausible = value;
				}
			}
				    
			public new bool CommonRoot
			{
				get
				{
					return propCommonRoot;
				}
				set
				{
					propCommonRoot = value;
				}
			}

			public new string CommonPath
			{
				get
				{
					return propCommonPath;
				}
				set
				{
					propCommonPath = value;
				}
			}
				    
			public new string RelPath
			{
				get
				{
					return propRelPath;
				}
				set
				{
					propRelPath = value;
				}
			}
				
			public new string ZipPath
			{
				get
				{
					return propZipPath;
				}
				set
				{
					propZipPath = value;
				}
			}
				
		}

		// Definition of plausibility level: on which levels is looked for KRC-plausibility (plausible folders are coloured)
		public enum PL : int
		{
			PLNoneCheck	 = 0, // no check at all (only used for the internal access test)
			PLDirCheck	 = 1  // the GUI gets a plausibility check for KRC-directories
		}

		// Definition of supporting level: which kind of devices are supported, e.g. a reduced view shows just the local
		// harddisks, a deeper view permits access to network devices, too.
		public enum SL : int
		{
			SLKrc		 = 0, // just the KRC-directory will can be shown
			SLLocalFixed = 1, // just the local root 'a-z:' shows fixed hard disk devices (root node is named 'local devices')
			SLLocalAll	 = 2, // the local root 'a-z:' shows all devices, hard disk, CD-ROM, removable, etc. (same root node)
			SLNetwork	 = 3, // in the local root are now shown the network devices in drive mode (+ entry 'network' -> network root)
			SLGlobalNet  = 4  // also the global network can be accessed (is very time-consuming!)
		}

		// Definition for the expansion level: defines the state of one single node. It is a measure for the number of subdirs displayed.
		// E.g. if the state is ELNotExpaned the node need an 'expand sign' in the GUI but no subnodes will be removed.
		public enum EL : short
		{
			ELNotExpaned = 0, // the folder was never expanded - maybe it has subdirs
			EL1stLevel	 = 1, // the folder is expanded only one level - e.g. a KRC folder is marked but no R1-folder is visible
			EL2ndLevel	 = 2  // the folder is expanded fully one level deeper - this level will be shown no matter what's in it
		}

		// Use the PathChangedEvent to get the new current selected path
		public class PathChangedEventArgs : System.EventArgs
		{
			public readonly NodeInfo Info;

			public PathChangedEventArgs( NodeInfo info )
			{
				Info = info;
			}
		}

		public delegate void PathChangedEventHandler( object sender, PathChangedEventArgs ea );

		// LOCAL_ROOT/NETWORK_ROOT are only alias names for the number/ICONS etc., therefore a user defined name is possible
		private string LOCAL_ROOT				= "local drives";
		private string NETWORK_ROOT				= "network";

		/// <summary>
		/// Text of the placeholder children that only provide an expand sign. These nodes carry no
		/// Tag.
		/// </summary>
		public static readonly string IGNORE	= "*";
		public static readonly string COMMON_DIR= "COMMON_FILES";
		public static readonly string R1_DIR	= "R1";
		public static readonly string STEU_DIR	= "STEU";
		public static readonly string SERVO_DIR = "SERVOFILES";
		public static readonly string MADA_DIR	= "MADA";
		public static readonly string CONFIG_DIR= "Config";

		public static readonly string VIRT_KRC_ROOT = "KRC:\\";
		public static readonly string REAL_KRC_PATH = "C:\\KRC\\ROBOTER\\KRC";

		/// <summary>
		/// This must not exceed DEFAULT_SELECT.Length, since the default walk indexes
		/// DEFAULT_SELECT up to this count.
		/// </summary>
		public static readonly int DEFAULT_SEL_COUNT = 3;
		public static readonly string[] DEFAULT_SELECT = {"C:\\","KRC","ALLMADA"};

		private int				SupportLevel;
		private int				PlausibilityLevel;
		private bool			propFileSysWatcherActive;
		private bool			EnumNetworkActive;
		private TreeNode		KrcRootNode;
		private TreeNode		LocalRootNode;
		private TreeNode		NetworkRootNode;
		private string[]		UserPath;
		private TreeView		treeViewFact;
		private System.Windows.Forms.ImageList DirIcons;
		private System.IO.FileSystemWatcher FileSysWatcher;

		/// <summary>
		///    Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		public bool FileSysWatcherActive
		{
			get
			{
				return propFileSysWatcherActive;
			}

			set
			{
				propFileSysWatcherActive = value;

				if( !value )
				{
					// Switching off stops events immediately. Switching on waits for the next
					// selection.
					FileSysWatcher.EnableRaisingEvents = false;
				}
			}
		}
		
		public string LocalRootName
		{
			get
			{
				return LOCAL_ROOT;
			}

			set
			{
				// Null or empty names are ignored. An existing root node is renamed at once.
				if( value != null && value.Length > 0 )
				{
					LOCAL_ROOT = value;

					if( LocalRootNode != null )
					{
						LocalRootNode.Text = value;
					}
				}
			}
		}
		
		public string NetworkRootName
		{
			get
			{
				return NETWORK_ROOT;
			}

			set
			{
				if( value != null && value.Length > 0 )
				{
					NETWORK_ROOT = value;

					if( NetworkRootNode != null )
					{
						NetworkRootNode.Text = value;
					}
				}
			}
		}
		
		public TreeNode SelectedNode
		{
			get
			{
				return treeViewFact.SelectedNode;
			}
		}

		public string PathSelect
		{
			set
			{
				// Only UNC paths, or paths with ":\" after at least one character, are accepted.
				// Anything else is ignored without refreshing.
				if( value != null && value != "" && ( value.StartsWith( @"\\" ) || value.IndexOf( @":\" ) > 0 ) )
				{
					RefreshPath( value );
				}
			}
		}

		private event PathChangedEventHandler PathChangedHandler;

		public event PathChangedEventHandler PathChanged
		{
			add
			{
				PathChangedHandler += value;
			}

			remove
			{
				PathChangedHandler -= value;
			}
		}

		protected void RaisePathChanged()
		{
			if( PathChangedHandler != null )
			{
				PathChangedHandler( this, new PathChangedEventArgs( new NodeProp( string.Empty ) ) );
			}
		}

		protected void RaisePathChanged( NodeInfo info )
		{
			if( PathChangedHandler != null )
			{
				PathChangedHandler( this, new PathChangedEventArgs( info ) );
			}
		}

		public delegate void SendInfoDelegate( int id, params string[] parameter );
		
		private SendInfoDelegate SendInfoHandler;

		// Register your file handler to get access to change of locked files etc. 
		public SendInfoDelegate SendInfo
		{
			set
			{
				SendInfoHandler = value;
			}
		}

		protected void CallSendInfo( int id, params string[] parameter )
		{
			if( SendInfoHandler != null )
			{
				SendInfoHandler( id, parameter );
			}
		}

		private void ResizeHandler( object sender, System.EventArgs ea )
		{
			// expand the internal control ...
			treeViewFact.Size				= new Size( this.Size.Width, this.Size.Height );
		}

		public DirViewCtrl()
		{
			// init the gui
			InitializeComponent();

			// The default shows local drives and the network without plausibility colouring.
			SupportLevel					= (int) SL.SLNetwork;
			PlausibilityLevel				= (int) PL.PLNoneCheck;

			// install directory icons
			treeViewFact.ImageList			= DirIcons;
			
			// install handlers
			treeViewFact.BeforeExpand		+= new TreeViewCancelEventHandler( BeforeExpandHandler );
			treeViewFact.BeforeSelect		+= new TreeViewCancelEventHandler( BeforeSelectHandler );

			// extend events from UserControl
			this.Resize						+= new System.EventHandler( ResizeHandler );
		}

		public void InitLevels( int supportLevel, int plausibilityLevel )
		{
			SupportLevel		= supportLevel;
			PlausibilityLevel	= plausibilityLevel;

			// The tree is rebuilt at once with the new levels.
			RefreshAll();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		// External invalidation of a certain path e.g. if removed by the system file watcher.
		// NOTE: Postponed until next changing of root device [WM_DEVICECHANGE] exact path in debug mode possible!
		private int propRemovedDevices;

		public int RemovedDevices
		{
			set
			{
				// Flags are ORed in and never dropped here. Bits are cleared only by
				// CheckDeviceRemoved or RemoveAll.
				propRemovedDevices |= value;
			}
		}

		public bool CheckDeviceRemoved( string path )
		{
			if( SupportLevel == (int) SL.SLKrc )
			{
				// nothing to do with virtual path
				return false;
			}

			// Only "X:..." paths pass. UNC paths fail, and so does "KRC:\...", because its colon
			// is at index 3, not 1.
			if( path == null || path.IndexOf( ":" ) != 1 )
			{
				// no valid root name (network ...)
				return false;
			}

			// +++ map a:\-z:\ to 0-25
			int iDrive	= 1 << ( path.ToUpper()[ 0 ] - 'A' );
			bool bRet	= ( propRemovedDevices & iDrive ) > 0;

			if( bRet )
			{
				// The bit is cleared once it is reported, so a removed drive is handled on the
				// first expand or select only. Later calls return false until the drive is flagged
				// again.
				propRemovedDevices ^= iDrive;
			}

			return bRet;
		}

		/// <summary>
		/// Remove subtree starting with the node to the bottom
		/// </summary>
		protected void RemoveSubTree( TreeNode node )
		{
			if( node != null )
			{
				while( node.Nodes.Count > 0 )
				{
					RemoveSubTree( node.Nodes[ 0 ] );
					// The recursion empties the grandchildren before each child is removed. A null
					// or leaf node is left as it is.
					node.Nodes.Remove( node.Nodes[ 0 ] );
				}
			}
		}

		/// <summary>
		/// Remove the root item of the subtree corresponding the node. It's necessary to collapse the branch and
		/// update root nodes. The last will be done by the node traversal up the parents.
		/// </summary>
		protected void RemoveRootTree( TreeNode node )
		{
			RemoveRootTree( node, null );
		}

		/// <summary>
		/// Remove the root item of the subtree corresponding the node. It's necessary to collapse the branch and
		/// update root nodes. The last will be done by the node traversal up the parents.
		/// This overload includes Root checking: if newRoot != null and not equal the root of the path, all is to be removed.
		/// </summary>
		protected void RemoveRootTree( TreeNode node, string newRoot )
		{
			if( node != null && node.Tag != null )
			{
				// get path, remove revealed directories
				string path		= ((NodeProp) node.Tag).Path; 
				
				try
				{
					// back to root - OK extracted path => convert to root
					path		= Path.GetPathRoot( path );

					// If the root stays the same, as when selecting within one drive, the tree
					// keeps its expanded state.
					if( ( newRoot == null || path != newRoot ) && path != null )
					{
						// find root by traversing
						while( node != null && !path.Equals( ((NodeProp) node.Tag).Path ) )
						{
							node	= node.Parent;
						}

						if( node != null )
						{
							node.Collapse();
							// node far back to zero expansion level
							if( node.Tag != null )
							{
								((NodeProp) node.Tag).ExpLevel = (short) EL.ELNotExpaned; // do not Plausible = false, for better handling if re-appearing
							}
							RemoveSubTree( node );
							// without this the node will not accept expansion again!
							node.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
						}
					}
				}
				catch( ArgumentException ) // != KukRoot - network
				{
					// do nothing, keep old GUI
				}
			}
		}

		public void RemoveAll()
		{
			if( treeViewFact.Nodes.Count > 0 )
			{
				while( treeViewFact.Nodes.Count > 0 )
				{
					// This resets the removed-drive bits and raises an empty-path event, but only
					// if the tree held nodes.
					treeViewFact.Nodes.Remove( treeViewFact.Nodes[ 0 ] );
				}

				propRemovedDevices	= 0;
				RaisePathChanged( new NodeProp( string.Empty ) );
			}
		}

		// Please specify a local or KRC path!!
		public void RefreshAll()
		{
			// Local
			try
			{
				// clear all existing data in case of re-initialization
				RemoveAll();

				if( SupportLevel == (int) SL.SLKrc )
				{
					string[] strKRCDirs	= KRCDirectory.GetDirectories( VIRT_KRC_ROOT );
					
					// set up an additional KRC:\ view
					KrcRootNode						= new TreeNode( VIRT_KRC_ROOT );
					KrcRootNode.ImageIndex			= (int) IN.KRC;
					KrcRootNode.SelectedImageIndex	= (int) IN.KRC;
					KrcRootNode.Tag					= new NodeProp( KrcRootNode.Text, (short) EL.EL2ndLevel );
					
					foreach( string strKRCDir in strKRCDirs )
					{
						// cut backslash
						string strTreeKRCDir	= strKRCDir.Remove( strKRCDir.Length - 1, 1);
						TreeNode KRCNode		= new TreeNode( strTreeKRCDir, (int) IN.O, (int) IN.C ); 
						string fullKRCPath		= VIRT_KRC_ROOT + strTreeKRCDir;
						
						KRCNode.Tag				= new NodeProp( fullKRCPath ); 
						KRCNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
						KrcRootNode.Nodes.Add( KRCNode );
					}
					
					treeViewFact.Nodes.Add( KrcRootNode );
					// The KRC root is tagged EL2ndLevel, so this call leaves the children built
					// above untouched.
					BeforeExpandTodo( KrcRootNode );
					KrcRootNode.Expand();
					treeViewFact.SelectedNode	= KrcRootNode;
				}
				else
				{
					// set up administrative root node ('local devices' is default)
					LocalRootNode					= new TreeNode( LOCAL_ROOT );
					LocalRootNode.ImageIndex		= (int) IN.L;
					LocalRootNode.SelectedImageIndex= (int) IN.L;
					LocalRootNode.Tag				= new NodeProp( (short) EL.EL2ndLevel );

					// first all locals are shown and initial path is expanded
					string[] strLocalDirs			= Directory.GetLogicalDrives();

					TreeNode def	= null;
					
					foreach( string strLocalDir in strLocalDirs )
					{
						// if not disk - skip quickly 
						// index 0 - "root path is undefined" ; 1 - "no rootdir" ; 12 - 'fixed root image'
						int iResource	= Network32.GetDrvType( strLocalDir, SupportLevel <= (int) SL.SLLocalFixed );

						if( iResource != (int) RT.RTIgnore )
						{
							TreeNode DirNode = new TreeNode( strLocalDir, iResource, iResource ); 
							DirNode.Tag		 = new NodeProp( strLocalDir ); 
							// enable +/- - sign in tree
							DirNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
							LocalRootNode.Nodes.Add( DirNode );

							// is <driveselect> given?
							if( strLocalDir.ToUpper().Equals( DEFAULT_SELECT[ 0 ] ) )
							{
								// if sucessive no hit: KRC !
								def	= DirNode;
							}
						}
					}
						
					// after filling of subnodes show and extend initial 
					treeViewFact.Nodes.Add( LocalRootNode );
					// The local root is already EL2ndLevel, so its drive nodes built above are
					// kept.
					BeforeExpandTodo( LocalRootNode );
					LocalRootNode.Expand();

					if( def != null )
					{
						// Children must exist before the matching loop reads def.Nodes, so they
						// are built explicitly. The expansion event then finds EL2ndLevel and does
						// nothing more.
						BeforeExpandTodo( def );
						// before expand <default>
						def.Expand();
	
						int i = 1;
						bool match = true;
						// This walks C:\ → KRC → ALLMADA and stops at the first missing level,
						// leaving def on the deepest match. DEFAULT_SEL_COUNT must not exceed
						// DEFAULT_SELECT.Length. The entries are upper case to match the ToUpper()
						// comparison.
						while( i < DEFAULT_SEL_COUNT && match )
						{
							match = false;
						
							foreach ( TreeNode tn in def.Nodes )
							{
								if ( tn.Text.ToUpper().Equals( DEFAULT_SELECT[ i ] ) )
								{
									def = tn;
									BeforeExpandTodo( def );
									// before expand path
									def.Expand();
									match = true;
									break;
								}
							}

							i++;
						}
					}
						
					if( def != null )
					{
						treeViewFact.SelectedNode	= def;
					}
					else
					{
						treeViewFact.SelectedNode	= LocalRootNode;
					}

					// raise an event if you got a valid location
					RaisePathChanged( (NodeProp) treeViewFact.SelectedNode.Tag );
				}
			}
			catch( IOException e )
			{
				// Error nodes have no Tag, so the select and expand handlers cancel on them.
				treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
			}
			catch( System.Security.SecurityException e )
			{
				treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
			}

			// Global
			if( SupportLevel >= (int) SL.SLNetwork && !EnumNetworkActive )
			{
				// cycle through the locals and enumerate and select the default path
				try
				{
					// make a reentrance and looper
					EnumNetworkActive = true;
					Cursor			  = Cursors.WaitCursor;
		
					// set up administrative root node 'network'
					NetworkRootNode					= new TreeNode( NETWORK_ROOT );
					NetworkRootNode.ImageIndex		= (int) IN.G;
					NetworkRootNode.SelectedImageIndex= (int) IN.G;
					NetworkRootNode.Tag				= new NodeProp( (short) EL.EL2ndLevel ); 

					// shows the whole network on bottom of the tree (list of drives, all servers etc.)
					ArrayList resList	= Network32.EnumNetwork( null );
					foreach( NetResParam res in resList )
					{
						// for dial-up or network services skip external domains!! (e.g. \\203.0.113.xx)
						if( res.GetResType() != (int) RT.RTDomain || SupportLevel >= (int) SL.SLGlobalNet )
						{
							TreeNode resNode = new TreeNode( res.GetDisplayName(), res.GetResType(), res.GetResType() );
							resNode.Tag		 = new NodeProp( res ); 
							resNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
							NetworkRootNode.Nodes.Add( resNode );
						}
					}	

					treeViewFact.Nodes.Add( NetworkRootNode );
				}
				catch( IOException e )
				{
					treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
				catch( System.Security.SecurityException e )
				{
					treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
				finally
				{
					Cursor			  = Cursors.Default;
					EnumNetworkActive = false;
				}
			}
		}

		/// <summary>
		/// Refresh to a user defined path, disregard defaults except network ones.
		/// </summary>
		private void RefreshPath( string newPath )	
		{
			// Local
			try
			{
				// clear all existing data in case of re-initialization
				RemoveAll();

				// split into directory string e.g. d:\\EBNL => d:\, EBNL\\...
				UserPath		= newPath.Split( '\\' );

				// pathsplit does not yield a drive colon ...
				if( !UserPath[ 0 ].StartsWith( @"\\" ) )
				{
					// GetLogicalDrives returns roots such as "D:\", so "D:" needs the backslash to
					// match at the drive comparison.
					UserPath[ 0 ]  += @"\";
				}
				else
				{
					// Network - we can do nothing - show all stuff
					return;
				}

				if( SupportLevel == (int) SL.SLKrc )
				{
					string[] strKRCDirs	= KRCDirectory.GetDirectories( VIRT_KRC_ROOT );
					
					// set up an additional KRC:\ view
					KrcRootNode						= new TreeNode( VIRT_KRC_ROOT );
					KrcRootNode.ImageIndex			= (int) IN.KRC;
					KrcRootNode.SelectedImageIndex	= (int) IN.KRC;
					KrcRootNode.Tag					= new NodeProp( KrcRootNode.Text, (short) EL.EL2ndLevel );
					
					foreach( string strKRCDir in strKRCDirs )
					{
						// cut backslash
						string strTreeKRCDir	= strKRCDir.Remove( strKRCDir.Length - 1, 1);
						TreeNode KRCNode		= new TreeNode( strTreeKRCDir, (int) IN.O, (int) IN.C ); 
						string fullKRCPath		= VIRT_KRC_ROOT + strTreeKRCDir;
						
						KRCNode.Tag				= new NodeProp( fullKRCPath ); 
						KRCNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
						KrcRootNode.Nodes.Add( KRCNode );
					}
					
					treeViewFact.Nodes.Add( KrcRootNode );
					BeforeExpandTodo( KrcRootNode );
					KrcRootNode.Expand();
					treeViewFact.SelectedNode	= KrcRootNode;
				}
				else
				{
					// set up administrative root node ('local devices' is default)
					LocalRootNode					= new TreeNode( LOCAL_ROOT );
					LocalRootNode.ImageIndex		= (int) IN.L;
					LocalRootNode.SelectedImageIndex= (int) IN.L;
					LocalRootNode.Tag				= new NodeProp( (short) EL.EL2ndLevel );

					// first all locals are shown and initial path is expanded
					string[] strLocalDirs			= Directory.GetLogicalDrives();

					TreeNode sel	= null;
					
					foreach( string strLocalDir in strLocalDirs )
					{
						// if not disk - skip quickly 
						// index 0 - "root path is undefined" ; 1 - "no rootdir" ; 12 - 'fixed root image'
						int iResource	= Network32.GetDrvType( strLocalDir, SupportLevel <= (int) SL.SLLocalFixed );

						if( iResource != (int) RT.RTIgnore )
						{
							TreeNode DirNode = new TreeNode( strLocalDir, iResource, iResource ); 
							DirNode.Tag		 = new NodeProp( strLocalDir ); 
							// enable +/- - sign in tree
							DirNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
							LocalRootNode.Nodes.Add( DirNode );

							// is <driveselect> given?
							if( strLocalDir.ToUpper().Equals( UserPath[ 0 ].ToUpper() ) )
							{
								// if sucessive no hit: KRC !
								sel	= DirNode;
							}
						}
					}
						
					// after filling of subnodes show and extend initial 
					treeViewFact.Nodes.Add( LocalRootNode );
					BeforeExpandTodo( LocalRootNode );
					LocalRootNode.Expand();

					if( sel != null )
					{
						BeforeExpandTodo( sel );
						// before expand <default>
						sel.Expand();
	
						int i = 1;
						bool match = true;
						// This follows the user path one segment at a time, ignoring case. For
						// example, "C:\KRC\ROBOTER" selects C:\, then KRC, then ROBOTER. The walk
						// stops at the first segment with no matching child, including the empty
						// one left by a trailing backslash.
						while( i < UserPath.Length && match )
						{
							match = false;
						
							foreach ( TreeNode tn in sel.Nodes )
							{
								if ( tn.Text.ToUpper().Equals( UserPath[ i ].ToUpper() ) )
								{
									sel = tn;
									BeforeExpandTodo( sel );
									// before expand path
									sel.Expand();
									match = true;
									break;
								}
							}

							i++;
						}
					}
						
					if( sel != null )
					{
						treeViewFact.SelectedNode	= sel;
					}
					else
					{
						treeViewFact.SelectedNode	= LocalRootNode;
					}

					// raise an event if you got a valid location
					RaisePathChanged( (NodeProp) treeViewFact.SelectedNode.Tag );
				}
			}
			catch( IOException e )
			{
				treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
			}
			catch( System.Security.SecurityException e )
			{
				treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
			}

			// Global
			if( SupportLevel >= (int) SL.SLNetwork && !EnumNetworkActive )
			{
				// cycle through the locals and enumerate and select the default path
				try
				{
					// make a reentrance and looper
					EnumNetworkActive = true;
					Cursor			  = Cursors.WaitCursor;
		
					// set up administrative root node 'network'
					NetworkRootNode					= new TreeNode( NETWORK_ROOT );
					NetworkRootNode.ImageIndex		= (int) IN.G;
					NetworkRootNode.SelectedImageIndex= (int) IN.G;
					NetworkRootNode.Tag				= new NodeProp( (short) EL.EL2ndLevel ); 

					// shows the whole network on bottom of the tree (list of drives, all servers etc.)
					ArrayList resList	= Network32.EnumNetwork( null );
					foreach( NetResParam res in resList )
					{
						// for dial-up or network services skip external domains!! (e.g. \\203.0.113.xx)
						if( res.GetResType() != (int) RT.RTDomain || SupportLevel >= (int) SL.SLGlobalNet )
						{
							TreeNode resNode = new TreeNode( res.GetDisplayName(), res.GetResType(), res.GetResType() );
							resNode.Tag		 = new NodeProp( res ); 
							resNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
							NetworkRootNode.Nodes.Add( resNode );
						}
					}	

					treeViewFact.Nodes.Add( NetworkRootNode );
				}
				catch( IOException e )
				{
					treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
				catch( System.Security.SecurityException e )
				{
					treeViewFact.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
				finally
				{
					Cursor			  = Cursors.Default;
					EnumNetworkActive = false;
				}
			}
		}
		
		// Probe if the subdirectories are plausible (one of them OR n of them check for KRC structure)
		protected bool CheckPlausibility( TreeNode folder, TreeNode parent )
		{
			NodeProp prop	= (NodeProp) folder.Tag;

			if( prop == null )
			{
				return false;
			}

			NodeProp parentProp		= (NodeProp) parent.Tag;
			bool	 isCommon		= folder.Text.ToUpper().Equals( COMMON_DIR );
			string   path			= prop.Path.ToUpper();

			// Level 1 get subdirectories with plausibility of common root or KRC
			if( PlausibilityLevel == (int) PL.PLDirCheck )
			{
				// Comparisons run on the upper-cased path, so the constants must be upper case.
				// COMMON_DIR and REAL_KRC_PATH are. The check runs on COMMON_FILES itself or on
				// paths outside it, and never inside REAL_KRC_PATH.
				if( ( isCommon || path.IndexOf( COMMON_DIR ) < 0 ) && ( path.IndexOf( REAL_KRC_PATH ) < 0 ) )
				{
					// EL1stLevel means the children are listed but not yet checked. The next
					// expansion takes the EL1stLevel branch in BeforeExpandTodo, which checks each
					// child.
					prop.ExpLevel		= (short) EL.EL1stLevel;

					RemoveSubTree( folder );
					int Count			= 0;
					int Steu			= 0;
					int Servo			= 0;
					int Config			= 0;

					try
					{
						string[] subDirs	= Directory.GetDirectories( prop.Path );

						foreach( string subDir in subDirs )
						{
							if( ( File.GetAttributes( subDir ) & FileAttributes.Hidden ) == 0 ) // not hidden (eMedia...)
							{
								string filename		= Path.GetFileName( subDir );
								string upperName	= filename.ToUpper();

								if( upperName.Equals( R1_DIR ) )
								{
									Count++;
								}

								// CONFIG_DIR is mixed case, unlike the other names, so it is
								// upper-cased before comparing.
								if( upperName.Equals( CONFIG_DIR.ToUpper() ) )
								{
									Config++;
								}

								if( isCommon )
								{
									if( upperName.Equals( STEU_DIR ) )
									{
										Steu++;
									}
						
									if( upperName.Equals( SERVO_DIR ) )
									{
										Servo++;
									}
								}

								TreeNode subNode	= new TreeNode( filename, (int) IN.O, (int) IN.C );
								subNode.Tag			= new NodeProp( subDir );
								subNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
								folder.Nodes.Add( subNode );
							}
						}

						// A hit needs exactly one matching subfolder of any kind. Only non-hidden
						// folders count, and STEU and SERVOFILES count only under COMMON_FILES.
						if( Count == 1 || Config == 1 || Servo == 1 || Steu == 1 )
						{
							if( isCommon )
							{
								// This marks the parent, not the folder. Its CommonPath points at
								// this COMMON_FILES folder, and RelPath starts at the parent's own
								// name. Later siblings inherit these through the copy below.
								parentProp.CommonPath	= prop.Path;
								parentProp.RelPath		= parent.Text;
								prop.CommonRoot			= true;
								folder.ImageIndex			= (int) RT.RTCommonFolder;
								folder.SelectedImageIndex	= (int) RT.RTCommonOpen; // expand because of *
							}
							else
							{
								prop.Plausible		= true;
								folder.ImageIndex		= (int) RT.RTPlausible;
								folder.SelectedImageIndex	= (int) RT.RTReadyToCopy; // expand because of *
							}
						}
					}
					catch( IOException e )
					{
						// Only an IOException resets the level so the next expansion retries the
						// listing. Security and access errors keep EL1stLevel with the message
						// node.
						prop.ExpLevel		= (short) EL.ELNotExpaned;
						RemoveSubTree( folder );
						folder.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
					catch( System.Security.SecurityException e )
					{
						RemoveSubTree( folder );
						folder.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
					catch( UnauthorizedAccessException e )
					{
						RemoveSubTree( folder );
						folder.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
				}
				else
				{
					// The folder still needs one child to show an expand sign. Its ExpLevel stays
					// ELNotExpaned, so the first expansion lists it.
					folder.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) ); // [Common]
				}
			}
			else
			{
				folder.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) ); // [PLNoneCheck]
			}

			// set new path - reference automatically set
			prop.CommonPath		= parentProp.CommonPath;

			if( parentProp.RelPath != null )
			{
				// RelPath only grows beneath a folder that already has one. For example, parent
				// RelPath "X" plus folder "R1" gives "X\R1".
				prop.RelPath	= parentProp.RelPath + @"\" + folder.Text;
			}

			// This is true only for a COMMON_FILES folder that passed the check. Plausible
			// non-common folders return false.
			return prop.CommonRoot;
		}

		public void BeforeExpandTodo( TreeNode Node )
		{
			NodeProp prop = (NodeProp) Node.Tag;

			if( prop == null )
			{
				return;
			}

			// preexpand dot-directory ... skip network domains and aux for current directory
			if( prop.ExpLevel == (short) EL.ELNotExpaned )
			{
				RemoveSubTree( Node );
				prop.ExpLevel	= (short) EL.EL2ndLevel;

				RT resource = RT.RTIgnore;
				if( prop.NetParam != null )
				{
					resource = (RT)prop.NetParam.GetResType();
					// Folders, remote entries and type 0 are listed as plain directories from
					// their path, not enumerated as network resources.
					if( resource == 0 || resource == RT.RTFolder || resource == RT.RTRemote )
					{
						resource = RT.RTIgnore;
					}
				}

				// cycle through the network ...
				if( resource != RT.RTIgnore )
				{
					if( !EnumNetworkActive )
					{
						// make a reentrance and looper
						EnumNetworkActive = true;
						Cursor			  = Cursors.WaitCursor;
						try
						{
							ArrayList resList	= Network32.EnumNetwork( prop.NetParam );
							foreach( NetResParam res in resList )
							{
								// Resources of type RTAux are never shown.
								if( res.GetResType() != (int) RT.RTAux )
								{
									TreeNode resNode = new TreeNode( res.GetDisplayName(), res.GetResType(), res.GetResType() );
									resNode.Tag		 = new NodeProp( res ); 
									resNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
									Node.Nodes.Add( resNode );
								}
							}
						}
						catch( IOException e )
						{
							RemoveSubTree( Node );
							Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
						}
						catch( System.Security.SecurityException e )
						{
							RemoveSubTree( Node );
							Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
						}
						finally
						{
							Cursor			  = Cursors.Default;
							EnumNetworkActive = false;
						}
					}
				}
				else // Path-dependant Directories
				{
					try
					{
						string [] subDirs	= null;
							
						if( SupportLevel == (int) SL.SLKrc )
						{
							subDirs	= KRCDirectory.GetDirectories( prop.Path );

							foreach( string subDir in subDirs )
							{
								// cut backslash
								string fileName			= subDir.Remove( subDir.Length - 1, 1);
								// construct path
								TreeNode subNode	= new TreeNode( fileName, (int) IN.O, (int) IN.C );
								// For example, "KRC:\R1" plus "MADA" gives "KRC:\R1\MADA".
								string fullPath			= prop.Path + @"\" + fileName;
								// create node
								subNode.Tag				= new NodeProp( fullPath );
								subNode.Nodes.Add( new TreeNode( IGNORE, (int) RT.RTIgnore, (int) RT.RTIgnore ) );
								Node.Nodes.Add( subNode );
							}
						}
						else
						{
							subDirs	= Directory.GetDirectories( prop.Path );
							
							int Selected	= 0;
							int Count		= 0;

							foreach( string subDir in subDirs )
							{
								if( ( File.GetAttributes( subDir ) & FileAttributes.Hidden ) == 0 ) // not hidden
								{
									Count++;

									TreeNode subNode	= new TreeNode( Path.GetFileName( subDir ), (int) IN.O, (int) IN.C );
									subNode.Tag			= new NodeProp( subDir );
						
									// The child is checked before it is added, so the parent is
									// passed explicitly because subNode.Parent is still null.
									// CheckPlausibility fills the child's own subnodes and may set
									// this node's CommonPath and RelPath.
									if( CheckPlausibility( subNode, Node ) )
									{
										// Selected holds the 1-based position of the last child
										// that returned CommonRoot. Count and Node.Nodes both skip
										// hidden folders, so the positions line up.
										Selected		= Count;
									}
						
									Node.Nodes.Add( subNode );
								}
							}

							// if a plausible subnode is possible mark the folder under expansion plausible (only necessary for network access ...)
							for( int i = 0; i < Selected; i++ )
							{
								if( Node.Nodes[ i ].Tag != null )
								{
									((NodeProp)Node.Nodes[ i ].Tag).CommonPath	= prop.CommonPath;
								}
							}
						}
					}
					catch( IOException e )
					{
						prop.ExpLevel				= (short) EL.ELNotExpaned;
						
						RemoveSubTree( Node );
						Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
					catch( System.Security.SecurityException e )
					{
						RemoveSubTree( Node );
						Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
					catch( UnauthorizedAccessException e )
					{
						RemoveSubTree( Node );
						Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
					}
				}
			}
			// preexpand 1st level root and check subtree
			else if( prop.ExpLevel == (short) EL.EL1stLevel )
			{
				// The children already exist here, so only the plausibility check runs for each of
				// them.
				prop.ExpLevel   = (short) EL.EL2ndLevel;

				try
				{
					int Selected = 0;
					int Count	 = 0;

					foreach( TreeNode subNode in Node.Nodes )
					{
						Count++;
				
						if( CheckPlausibility( subNode, Node ) )
						{
							Selected		= Count;
						}
					}

					// if a plausible subnode is possible mark the folder under expansion plausible (only necessary for network access ...)
					for( int i = 0; i < Selected; i++ )
					{
						if( Node.Nodes[ i ].Tag != null )
						{
							((NodeProp)Node.Nodes[ i ].Tag).CommonPath	= prop.CommonPath;
						}
					}
				}
				catch( IOException e )
				{
					prop.ExpLevel				= (short) EL.ELNotExpaned;
							
					RemoveSubTree( Node );
					Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
				catch( System.Security.SecurityException e )
				{
					RemoveSubTree( Node );
					Node.Nodes.Add( new TreeNode( "(" + e.Message + ")", (int) RT.RTIgnore, (int) RT.RTIgnore ) );
				}
			}
		}

		public void BeforeExpandHandler( object sender, TreeViewCancelEventArgs ea )
		{
			// Nodes without a Tag are "*" placeholders or error messages and must not expand.
			if( ea.Node.Tag == null ) // trash in =>skip
			{
				ea.Cancel = true;
				return;
			}
			// you have to skip this node
			if( CheckDeviceRemoved( ((NodeProp) ea.Node.Tag).Path ) )
			{
				// skip
				ea.Cancel			= true;
				RemoveRootTree( ea.Node );
				CallSendInfo( (int) PathEvents.PathHidden, Path.GetPathRoot( ((NodeProp) ea.Node.Tag).Path ) );
				return;
			}

			BeforeExpandTodo( ea.Node );
		}

		public void BeforeSelectHandler( object sender, TreeViewCancelEventArgs ea )
		{
			NodeProp prop	= (NodeProp) ea.Node.Tag;

			if( prop == null )
			{
				// skip
				if( ea.Node.Parent != null)
				{
					ea.Node.Parent.Collapse();
				}
				ea.Cancel			= true;
				return;
			}

			if( CheckDeviceRemoved( prop.Path ) )
			{
				ea.Cancel			= true;

				// skip !permanent! node
				RemoveRootTree( ea.Node );
				CallSendInfo( (int) PathEvents.PathHidden, Path.GetPathRoot( prop.Path ) );
				return;
			}

			// Network drives or entries => no filewatch
			if( prop.NetParam == null || prop.NetParam.GetResType() < (int) RT.RTUniversal )
			{
				if( SupportLevel > (int) SL.SLKrc )
				{
					// Filewatch
					string newRootpath	= Path.GetPathRoot( prop.Path );
					string oldRootpath	= FileSysWatcher.Path;
					
					try
					{
						// Network virtual nodes
						if( ea.Node.ImageIndex < (int) IN.Q1 || ea.Node.ImageIndex > (int) IN.QK )
						{
							// The watcher always covers the whole root of the selected path,
							// including subdirectories.
							FileSysWatcher.Path = newRootpath;

							// Turning FileSysWatcherActive on takes effect only here, on the next
							// selection. Turning it off stops events at once.
							if( FileSysWatcherActive )
							{
				     			FileSysWatcher.EnableRaisingEvents = true;
							}
						}
						else
						{
							FileSysWatcher.EnableRaisingEvents = false;
						}
					}
					catch( ArgumentException )
					{           
						// Even changes are expected, we can do nothing
						if( ea.Node.ImageIndex < (int) IN.P || ea.Node.ImageIndex > (int) RT.RTDomain )
						{
							ea.Cancel	= true;
						}
					}
					// Try: WinComp, since root does not allow a filewatch message
					catch( FileNotFoundException )            
					{
						// The previous root is restored and events stay off until a later
						// selection succeeds.
						FileSysWatcher.Path				= oldRootpath;
						FileSysWatcher.EnableRaisingEvents = false;
						// try again ! ,somethings wrong => switch off viewer
					}

					// During BeforeSelect, SelectedNode is still the old node. Its drive tree is
					// collapsed only when the new selection lies on another root.
					RemoveRootTree( treeViewFact.SelectedNode, newRootpath );
				}

				RaisePathChanged( prop );
			}
			else
			{
				// show event handler, that there is no valid root		
				RemoveRootTree( treeViewFact.SelectedNode, null );
				// Listeners get an empty path when a network entry is selected.
				RaisePathChanged();
			}
		}

		// How to set-up control from the outside (deny sets to invisible)
		protected override void Select( bool directed, bool forward )
		{
			// standard behaviour
			treeViewFact.Select();
		}

		// FileSystem event handlers
		private void OnDirChanged( object sender, FileSystemEventArgs ea )
		{
			CallSendInfo( (int) PathEvents.DirChanged, ea.FullPath );
		}

		private void OnDirCreated( object sender, FileSystemEventArgs ea )
		{
			CallSendInfo( (int) PathEvents.DirCreated, ea.FullPath );
		}

		private void OnDirDeleted( object sender, FileSystemEventArgs ea )
		{
			if( treeViewFact.SelectedNode != null && treeViewFact.SelectedNode.Tag != null && ((NodeProp) treeViewFact.SelectedNode.Tag).Path != null )
			{
				// The match is a case-insensitive substring test. Deleting "D:\A" collapses a
				// selection at "D:\A\B".
				if( ((NodeProp) treeViewFact.SelectedNode.Tag).Path.ToUpper().IndexOf( ea.FullPath.ToUpper() ) >= 0 )
				{
					RemoveRootTree( treeViewFact.SelectedNode );
					CallSendInfo( (int) PathEvents.DirDeleted, ea.FullPath );

				}
				else
				{
					CallSendInfo( (int) PathEvents.DirOnOtherDeleted, ea.FullPath );
				}
			}
			else
			{
				CallSendInfo( (int) PathEvents.DirOnOtherDeleted, ea.FullPath );
			}
		}

		private void OnDirRenamed( object sender, RenamedEventArgs ea )
		{
			if( treeViewFact.SelectedNode != null && treeViewFact.SelectedNode.Tag != null && ((NodeProp) treeViewFact.SelectedNode.Tag).Path != null )
			{
				if( ((NodeProp) treeViewFact.SelectedNode.Tag).Path.ToUpper().IndexOf( ea.OldFullPath.ToUpper() ) >= 0 )
				{
					RemoveRootTree( treeViewFact.SelectedNode );
					// ea.Name is relative to the watched root. GetFileName gives only the new last
					// segment.
					CallSendInfo( (int) PathEvents.DirRenamed, ea.OldFullPath, Path.GetFileName( ea.Name ) );
				}
				else
				{
					CallSendInfo( (int) PathEvents.DirOnOtherRenamed, ea.OldFullPath, Path.GetFileName( ea.Name ) );
				}
			}
			else
			{
				CallSendInfo( (int) PathEvents.DirOnOtherRenamed, ea.OldFullPath, Path.GetFileName( ea.Name ) );
			}
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DirViewCtrl));
			this.treeViewFact = new System.Windows.Forms.TreeView();
			this.DirIcons = new System.Windows.Forms.ImageList(this.components);
			this.FileSysWatcher = new System.IO.FileSystemWatcher();
			((System.ComponentModel.ISupportInitialize)(this.FileSysWatcher)).BeginInit();
			this.SuspendLayout();
			// 
			// treeViewFact
			// 
			this.treeViewFact.BackColor = System.Drawing.Color.White;
			this.treeViewFact.ImageIndex = -1;
			this.treeViewFact.Name = "treeViewFact";
			this.treeViewFact.SelectedImageIndex = -1;
			this.treeViewFact.Size = new System.Drawing.Size(240, 360);
			this.treeViewFact.TabIndex = 0;
			// 
			// DirIcons
			// 
			this.DirIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.DirIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.DirIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("DirIcons.ImageStream")));
			this.DirIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// FileSysWatcher
			// 
			this.FileSysWatcher.EnableRaisingEvents = true;
			this.FileSysWatcher.IncludeSubdirectories = true;
			this.FileSysWatcher.NotifyFilter = System.IO.NotifyFilters.DirectoryName;
			this.FileSysWatcher.SynchronizingObject = this;
			this.FileSysWatcher.Deleted += new System.IO.FileSystemEventHandler(this.OnDirDeleted);
			this.FileSysWatcher.Renamed += new System.IO.RenamedEventHandler(this.OnDirRenamed);
			this.FileSysWatcher.Changed += new System.IO.FileSystemEventHandler(this.OnDirChanged);
			this.FileSysWatcher.Created += new System.IO.FileSystemEventHandler(this.OnDirCreated);
			// 
			// DirViewCtrl
			// 
			this.BackColor = System.Drawing.Color.DarkOrange;
			this.Controls.Add(this.treeViewFact);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Name = "DirViewCtrl";
			this.Size = new System.Drawing.Size(240, 360);
			((System.ComponentModel.ISupportInitialize)(this.FileSysWatcher)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
