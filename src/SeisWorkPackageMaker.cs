/*
 * Creates the seismic work package for an info, read or write command; any other command type logs
 * a not-implemented error and returns null. An empty argument list is reported as an initial
 * failure.
 */
using Slb.Ocean.Petrel;

namespace galvoVan
{
    internal class SeisWorkPackageMaker : DataAccessWorkPackageMaker
    {
    internal SeisWorkPackageMaker( WorkServer ws, MessageHandler logger, CommandType ct )
	: base( ws,logger, ct, CommandGroup.SEI )
    {}

    protected override DataAccessWorkPackage getWP()
    {
	switch ( ctxt_.commandtype_ )
	{
        case CommandType.INF:
		return new SeisInfoWorkPackage( ctxt_ );
        case CommandType.REA:
            	return new SeisReadWorkPackage( ctxt_ );
        case CommandType.WRI:
            	return new SeisWriteWorkPackage( ctxt_ );
        default: // Error
		ctxt_.logger_.err( true, ctxt_.getNotImplMsg( null ) );
	    	break;
	}

	return null;
    }

    protected override bool haveInitialFailure( string[] args )
    {
	return emptyArgumentsFailure( args );
    }
    } // class
} // namespace
