/*
 * Turns the unpacked arguments of a request into a work package. Each data-access maker builds a
 * context holding command type, group and logger. createWorkPackage gets a fresh package, attaches
 * the work server, runs the maker's argument check and then passes the arguments in, returning
 * null on any failure. The ACT maker only logs an error and returns null.
 */
using System.Net.Sockets;
using Slb.Ocean.Core;
using Slb.Ocean.Data;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;


namespace galvoVan
{
internal abstract class WorkPackageMaker
{
    internal WorkServer ws_;

    protected WorkPackageMaker( WorkServer ws )
	{ ws_ = ws; }

    internal abstract WorkPackage createWorkPackage( string[] request_args );
}


internal class ActWorkPackageMaker : WorkPackageMaker
{
    internal MessageHandler logger_;

    internal ActWorkPackageMaker( WorkServer ws, MessageHandler logger )
    	: base(ws)
    	{ logger_ = logger; }


    /// <summary>
    /// A null return makes the work server send the logged error as an error end packet.
    /// </summary>
    internal override WorkPackage createWorkPackage( string[] args )
    {
	logger_.err( true, "No ACT workpackages defined yet" );
	return null;
    }
}



//-----------------

internal class DataAccessContext
{
    internal CommandType	commandtype_;
    internal CommandGroup	commandgroup_;
    internal MessageHandler	logger_;
    internal Project		project_;

    internal string description()
    {
	// INF and REA get their own prefix, and every other type reads as "Write".
	string ret = commandtype_ == CommandType.INF ? "Info for "
		      : commandtype_ == CommandType.REA ? "Read " : "Write ";
	return ret + commandgroup_.ToString();
    }

    internal string getNotImplMsg( string subcmd = null )
    {
	// For example, REA on PRJ with subcmd "X" gives "Not impl: REA for PRJ (X)".
	string notimplmsg = "Not impl: " + commandtype_.ToString() + " for "
			  + commandgroup_.ToString();
	if ( subcmd != null )
	    notimplmsg += " (" + subcmd + ")";
	return notimplmsg;
    }
}



//-----------------

internal abstract class DataAccessWorkPackageMaker : WorkPackageMaker
{
    /// <summary>
    /// A single context is shared by every package this maker creates.
    /// </summary>
    internal DataAccessContext	ctxt_;

    protected abstract DataAccessWorkPackage getWP();

    internal DataAccessWorkPackageMaker( WorkServer ws, MessageHandler logger,
					  CommandType ct, CommandGroup cg )
	: base( ws )
    {
    	ctxt_ = new DataAccessContext();
 	ctxt_.logger_ = logger;
 	ctxt_.commandtype_ = ct;
 	ctxt_.commandgroup_ = cg;
    }


    protected virtual bool haveInitialFailure( string[] inpwords )
    {
	return false;
    }


    /// <summary>
    /// Logs an error and returns true when the argument array is empty.
    /// </summary>
    protected bool emptyArgumentsFailure( string[] inpwords )
    {
	if ( inpwords.GetLength(0) < 1 )
	{
	    ctxt_.logger_.err( true, "Invalid request for "
			    + ctxt_.commandgroup_.ToString() + ": no arguments" );
	    return true;
 	}

	return false;
    }


    /// <summary>
    /// Order matters: the package exists and has its server before the check and setArgs run. Any
    /// null return leaves the reason in the logger for the caller to report.
    /// </summary>
    internal override WorkPackage createWorkPackage( string[] request_args )
    {
    	DataAccessWorkPackage dawp = getWP();
	if ( dawp == null ) return dawp;

	dawp.setWS( ws_ );

	if ( haveInitialFailure( request_args ) )
	    return null;

	if ( !dawp.setArgs( request_args ) )
	    return null;

	return dawp;
    }

}


internal class PrjWorkPackageMaker : DataAccessWorkPackageMaker
{
    internal PrjWorkPackageMaker( WorkServer ws, MessageHandler logger, CommandType ct )
	: base( ws, logger, ct, CommandGroup.PRJ )
    {
    }


    /// <summary>
    /// Only INF is supported for PRJ. Other command types log the not-implemented message and
    /// return null.
    /// </summary>
    protected override DataAccessWorkPackage getWP()
    {
	if ( ctxt_.commandtype_ == CommandType.INF )
	    return new PrjInfoWorkPackage( ctxt_ );

	ctxt_.logger_.err( true, ctxt_.getNotImplMsg() );
	return null;
    }


    protected override bool haveInitialFailure( string[] args )
    {
	return emptyArgumentsFailure( args );
    }

}


}; //namespace
