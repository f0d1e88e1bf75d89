/* Stand-in for OpendTect's ODBind.dll, the library of OpendTect's that SharedLib loads from the
 * installation's bin folder. It does on the file system what each call names: an OpendTect survey
 * folder holds a '.survey' file, a data root (the base folder of surveys) a '.omf' file.
 * Calls returning a string give "" on success and a message on failure, as SharedLib reads them.
 * Paths may be given the Windows way ('\' separators), as the plug-in builds them. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MSGSZ 4096
static char msg_[MSGSZ];
static int inited_ = 0;

static void toUnixPath( const char* in, char* out )
{
    size_t i = 0;
    for ( ; in && in[i] && i < MSGSZ-1; i++ )
	out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = '\0';
}

static int isDir( const char* path )
{
    struct stat st;
    return stat( path, &st ) == 0 && S_ISDIR( st.st_mode );
}

static int isFile( const char* path )
{
    struct stat st;
    return stat( path, &st ) == 0 && S_ISREG( st.st_mode );
}

static int hasFile( const char* dir, const char* fnm )
{
    char path[MSGSZ];
    snprintf( path, MSGSZ, "%s/%s", dir, fnm );
    return isFile( path );
}

static int writeFile( const char* dir, const char* fnm, const char* content )
{
    char path[MSGSZ];
    snprintf( path, MSGSZ, "%s/%s", dir, fnm );
    FILE* fp = fopen( path, "w" );
    if ( !fp ) return 0;
    fputs( content, fp );
    return fclose( fp ) == 0;
}

static int makeDirs( const char* path )
{
    char buf[MSGSZ];
    snprintf( buf, MSGSZ, "%s", path );
    for ( char* p = buf+1; *p; p++ )
    {
	if ( *p != '/' ) continue;
	*p = '\0';
	if ( !isDir(buf) && mkdir(buf,0755) != 0 && errno != EEXIST ) return 0;
	*p = '/';
    }
    return isDir(buf) || mkdir(buf,0755) == 0;
}

static const char* ret( const char* fmt, const char* arg )
{
    snprintf( msg_, MSGSZ, fmt, arg );
    return msg_;
}

static const char* notInited( void )
{
    return inited_ ? NULL : "ODBind is not initialised";
}

/* Initialises the module from the path of the library in OpendTect's bin folder */
unsigned char initModule( const char* libpath )
{
    char path[MSGSZ];
    toUnixPath( libpath, path );
    inited_ = isFile( path );
    return (unsigned char)inited_;
}

const char* isValidSurveyDir( const char* dirpath )
{
    char dir[MSGSZ];
    if ( notInited() ) return notInited();
    toUnixPath( dirpath, dir );
    if ( !isDir(dir) )
	return ret( "Survey folder '%s' does not exist", dir );
    if ( !hasFile(dir,".survey") )
	return ret( "'%s' is not an OpendTect survey folder: it has no .survey file", dir );
    return "";
}

const char* isValidDataRoot( const char* dirpath )
{
    char dir[MSGSZ];
    if ( notInited() ) return notInited();
    toUnixPath( dirpath, dir );
    if ( !isDir(dir) )
	return ret( "Data root '%s' does not exist", dir );
    if ( hasFile(dir,".survey") )
	return ret( "'%s' is a survey folder, not a data root", dir );
    if ( !hasFile(dir,".omf") )
	return ret( "'%s' is not an OpendTect data root: it has no .omf file", dir );
    return "";
}

/* Creates an empty survey 'surveynm' in the data root 'dbasedir' (made if needed) */
const char* survey_createtemp( const char* surveynm, const char* dbasedir )
{
    char dir[MSGSZ], survdir[MSGSZ], content[MSGSZ];
    if ( notInited() ) return notInited();
    if ( !surveynm || !*surveynm )
	return "No survey name given";
    toUnixPath( dbasedir, dir );
    if ( !*dir )
	return "No data root given";
    if ( !makeDirs(dir) )
	return ret( "Cannot create the data root '%s'", dir );
    if ( !hasFile(dir,".omf") && !writeFile(dir,".omf","dTect V6.0\nObject Management file\n!\n") )
	return ret( "Cannot write in the data root '%s'", dir );

    snprintf( survdir, MSGSZ, "%s/%s", dir, surveynm );
    if ( isDir(survdir) )
	return hasFile( survdir, ".survey" ) ? ""
	     : ret( "'%s' exists and is not an OpendTect survey folder", survdir );

    snprintf( content, MSGSZ, "dTect V6.0\nSurvey Info\n!\nName: %s\nSurvey Data Type: Both 2D and 3D\n!\n", surveynm );
    if ( mkdir(survdir,0755) != 0 || !writeFile(survdir,".survey",content) )
	return ret( "Cannot create the survey folder '%s'", survdir );
    return "";
}

/* Makes the survey the current one, in the user's OpendTect settings folder
   ($DTECT_PERSONAL_DIR, else $HOME/.od): its 'survey' file holds the survey folder */
void survey_new( const char* surveynm, const char* dbasedir )
{
    char dir[MSGSZ], setdir[MSGSZ], survdir[MSGSZ*2];
    if ( notInited() || !surveynm || !*surveynm ) return;
    toUnixPath( dbasedir, dir );
    snprintf( survdir, sizeof(survdir), "%s/%s\n", dir, surveynm );
    const char* persdir = getenv( "DTECT_PERSONAL_DIR" );
    if ( persdir && *persdir )
	snprintf( setdir, MSGSZ, "%s", persdir );
    else
	snprintf( setdir, MSGSZ, "%s/.od", getenv("HOME") ? getenv("HOME") : "." );
    if ( makeDirs(setdir) )
	writeFile( setdir, "survey", survdir );
}

void exitModule( void )
{
    inited_ = 0;
}
