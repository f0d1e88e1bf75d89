/* Stand-in for alroRioCommon.dll, the licence library in OpendTect's bin folder that SharedLib
 * asks which licensed features are installed. No licence exists here: isLicAvailable ALWAYS
 * refuses, with a message (SharedLib reads "" as success). */
#include <stdio.h>

static char msg_[512];

const char* isLicAvailable( const char* featurenm )
{
    snprintf( msg_, sizeof(msg_), "No licence available for feature '%s'", featurenm ? featurenm : "" );
    return msg_;
}

/* Re-reads the licences: there are none to read */
void reInitLic( void )
{
}
