/*
 * Declares enumerations for command groups, command types, entity kinds and object subtypes.
 */
namespace galvoVan
{
	enum CommandGroup
	{
		PRJ,
		SEI,
		WLL,
		SFC,
		PTS,
		ALL,
		LIB
	}

	enum CommandType
	{
		INF,
        REA,
        WRI,
		ACT
	}

	enum EntityType
	{
		FOLDER,
		OBJECT
	}

	enum SubTypes
	{
        POLY, 
        GENBOUNDARYPOLY,
        POLYFSS,
        POINTS,
		TODO,
		NONE
	}		
}
