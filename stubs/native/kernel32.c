/* Stand-in for the two Windows calls that SharedLib imports from kernel32.dll.
 * SetDllDirectory: Windows adds the folder to the search path of later library loads; here the
 * libraries are found by Mono (see galvoVan.dll.config), so it only checks and keeps the folder.
 * FreeLibrary: nothing is loaded the Windows way here, so there is nothing to free. */
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

static char dlldir_[4096];

/* lpPathName comes as UTF-16 (CharSet.Unicode); NULL restores the default search path */
int SetDllDirectory( const uint16_t* lpPathName )
{
    size_t i = 0;
    struct stat st;
    if ( !lpPathName )
    {
	dlldir_[0] = '\0';
	return 1;
    }
    for ( size_t j = 0; lpPathName[j] && i < sizeof(dlldir_)-5; j++ )
    {
	uint32_t c = lpPathName[j];
	if ( c >= 0xD800 && c < 0xDC00 && lpPathName[j+1] >= 0xDC00 && lpPathName[j+1] < 0xE000 )
	    c = 0x10000 + ((c - 0xD800) << 10) + (lpPathName[++j] - 0xDC00);
	if ( c == '\\' )
	    dlldir_[i++] = '/';
	else if ( c < 0x80 )
	    dlldir_[i++] = (char)c;
	else if ( c < 0x800 )
	{ dlldir_[i++] = (char)(0xC0 | c >> 6); dlldir_[i++] = (char)(0x80 | (c & 0x3F)); }
	else if ( c < 0x10000 )
	{ dlldir_[i++] = (char)(0xE0 | c >> 12); dlldir_[i++] = (char)(0x80 | (c >> 6 & 0x3F)); dlldir_[i++] = (char)(0x80 | (c & 0x3F)); }
	else
	{ dlldir_[i++] = (char)(0xF0 | c >> 18); dlldir_[i++] = (char)(0x80 | (c >> 12 & 0x3F)); dlldir_[i++] = (char)(0x80 | (c >> 6 & 0x3F)); dlldir_[i++] = (char)(0x80 | (c & 0x3F)); }
    }
    dlldir_[i] = '\0';
    return stat( dlldir_, &st ) == 0 && S_ISDIR( st.st_mode );
}

int FreeLibrary( void* hLibModule )
{
    return hLibModule != 0;
}
