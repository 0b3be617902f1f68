/*
 * Stand-in for Windows' mpr.dll (the WNet network enumeration API), which Linux lacks.
 * Serves the folder named by the environment variable MPR_ROOT as the network: its subfolders
 * are networks, theirs domains, theirs servers, theirs shares (a subfolder is a disk share, a
 * plain file a print share). Names starting with a dot are left out. Each entry's lpRemoteName
 * is the full path of its folder or file on this machine. Built into libmpr.so, which Mono
 * loads for [DllImport( "mpr.dll" )].
 */
#include <dirent.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define NO_ERROR					0
#define ERROR_MORE_DATA				234
#define ERROR_NO_MORE_ITEMS			259
#define ERROR_NO_NETWORK			1222

#define RESOURCE_GLOBALNET			2
#define RESOURCETYPE_DISK			1
#define RESOURCETYPE_PRINT			2
#define RESOURCEUSAGE_CONNECTABLE	1
#define RESOURCEUSAGE_CONTAINER		2

#define RESOURCEDISPLAYTYPE_DOMAIN	1
#define RESOURCEDISPLAYTYPE_SERVER	2
#define RESOURCEDISPLAYTYPE_SHARE	3
#define RESOURCEDISPLAYTYPE_NETWORK	6

typedef struct
{
	int		dwScope;
	int		dwType;
	int		dwDisplayType;
	int		dwUsage;
	char	*lpLocalName;
	char	*lpRemoteName;
	char	*lpComment;
	char	*lpProvider;
} NETRESOURCE;

typedef struct
{
	int		displayType;	/* display type of all entries */
	int		count;
	int		next;			/* first entry not yet handed out */
	char	**paths;
	int		*types;			/* RESOURCETYPE_DISK or RESOURCETYPE_PRINT */
} ENUMERATION;

int WNetOpenEnum( int dwScope, int dwType, int dwUsage, NETRESOURCE *lpNetResource, void **lphEnum )
{
	const char *folder	= lpNetResource ? lpNetResource->lpRemoteName : getenv( "MPR_ROOT" );
	int displayType		= RESOURCEDISPLAYTYPE_NETWORK;
	DIR *dir;
	struct dirent *entry;
	struct stat info;
	ENUMERATION *e;

	if( lpNetResource )
	{
		/* the next one down from the container's */
		switch( lpNetResource->dwDisplayType )
		{
			case RESOURCEDISPLAYTYPE_NETWORK:	displayType = RESOURCEDISPLAYTYPE_DOMAIN; break;
			case RESOURCEDISPLAYTYPE_DOMAIN:	displayType = RESOURCEDISPLAYTYPE_SERVER; break;
			default:							displayType = RESOURCEDISPLAYTYPE_SHARE; break;
		}
	}

	if( folder == NULL || ( dir = opendir( folder ) ) == NULL )
	{
		return ERROR_NO_NETWORK;
	}

	e				= calloc( 1, sizeof( ENUMERATION ) );
	e->displayType	= displayType;

	while( ( entry = readdir( dir ) ) != NULL )
	{
		char *path;

		if( entry->d_name[ 0 ] == '.' )
		{
			continue;
		}

		path	= malloc( strlen( folder ) + strlen( entry->d_name ) + 2 );
		strcpy( path, folder );
		strcat( strcat( path, "/" ), entry->d_name );

		if( stat( path, &info ) == 0 && ( S_ISDIR( info.st_mode ) || ( displayType == RESOURCEDISPLAYTYPE_SHARE && S_ISREG( info.st_mode ) ) ) )
		{
			e->paths				= realloc( e->paths, ( e->count + 1 ) * sizeof( char * ) );
			e->types				= realloc( e->types, ( e->count + 1 ) * sizeof( int ) );
			e->paths[ e->count ]	= path;
			e->types[ e->count ]	= S_ISDIR( info.st_mode ) ? RESOURCETYPE_DISK : RESOURCETYPE_PRINT;
			e->count++;
		}
		else
		{
			free( path );
		}
	}

	closedir( dir );
	*lphEnum	= e;
	return NO_ERROR;
}

int WNetEnumResource( void *hEnum, unsigned int *lpcCount, void *lpBuffer, unsigned int *lpBufferSize )
{
	ENUMERATION *e		= hEnum;
	NETRESOURCE *res	= lpBuffer;
	char *end			= (char *) lpBuffer + *lpBufferSize;	/* strings are placed from the end of the buffer */
	unsigned int n		= 0;

	if( e->next >= e->count )
	{
		return ERROR_NO_MORE_ITEMS;
	}

	while( n < *lpcCount && e->next < e->count )
	{
		size_t length	= strlen( e->paths[ e->next ] ) + 1;

		if( (char *) ( res + n + 1 ) + length > end )
		{
			break;
		}

		end		-= length;
		memcpy( end, e->paths[ e->next ], length );
		memset( &res[ n ], 0, sizeof( NETRESOURCE ) );
		res[ n ].dwScope		= RESOURCE_GLOBALNET;
		res[ n ].dwType			= e->types[ e->next ];
		res[ n ].dwDisplayType	= e->displayType;
		res[ n ].dwUsage		= e->displayType == RESOURCEDISPLAYTYPE_SHARE ? RESOURCEUSAGE_CONNECTABLE : RESOURCEUSAGE_CONTAINER;
		res[ n ].lpRemoteName	= end;
		n++;
		e->next++;
	}

	if( n == 0 )
	{
		*lpBufferSize	= sizeof( NETRESOURCE ) + strlen( e->paths[ e->next ] ) + 1;
		return ERROR_MORE_DATA;
	}

	*lpcCount	= n;
	return NO_ERROR;
}

int WNetCloseEnum( void *hEnum )
{
	ENUMERATION *e	= hEnum;
	int i;

	for( i = 0; i < e->count; i++ )
	{
		free( e->paths[ i ] );
	}

	free( e->paths );
	free( e->types );
	free( e );
	return NO_ERROR;
}
