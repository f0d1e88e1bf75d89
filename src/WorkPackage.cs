/*
 * Provides the base for units of work that answer a network request: a queue of incoming packets,
 * outbound packets tagged with the request id, failure reporting and droid resolution.
 * DataAccessWorkPackage adds project checks and an argument cursor. Its setArgs splits a request
 * into a request word, an object type and parameters, and the nextArg family then consumes those
 * parameters in order. Sending an end packet and failing both call workIsReady, which tells the
 * work server the package is finished.
 */
using System.Linq;
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;


namespace galvoVan
{
internal abstract class WorkPackage
{
    /// <summary>
    /// Every access to the incoming queue goes through incomingpacketslock_.
    /// </summary>
    internal List<NetworkRequestPacket>	incomingpackets_ = new List<NetworkRequestPacket>();
    internal object			incomingpacketslock_ = new object();

    internal int			reqid_;
    internal bool 			isinited_;

    protected WorkServer		ws_;

    /// <summary>
    /// The default worker does nothing until a subclass replaces it.
    /// </summary>
    internal Worker			worker_ = ()=>{};
    internal delegate void 		Worker();

    internal delegate bool ObjValidator( object obj );


    internal abstract string name();
    internal abstract bool init();
    internal abstract bool setArgs( string[] args );
    internal abstract string description();


    protected WorkPackage()
    {
    }


    internal void setWS( WorkServer ws )
    {
	ws_ = ws;
    }


    /// <summary>
    /// Removes and returns the oldest queued packet, giving first-in first-out order, or null when
    /// the queue is empty.
    /// </summary>
    internal NetworkRequestPacket getNextIncomingPacket()
    {
	lock ( incomingpacketslock_ )
	{
	    if ( incomingpackets_.Count < 1 )
		return null;

	    NetworkRequestPacket ret = incomingpackets_[0];
	    incomingpackets_.RemoveAt( 0 );
	    return ret;
	}
    }


    /// <summary>
    /// An end packet gets the success sub-id, overwriting any sub-id set earlier, and the package
    /// is reported finished before the packet is queued for sending.
    /// </summary>
    protected void putPacket( NetworkRequestPacket pkt, bool is_end=true )
    {
	if ( is_end )
	{
	    pkt.subid_ = NetworkRequestPacket.end_success_subid;
	    workIsReady();
	}

	ws_.addOutboundPacket( pkt );
    }


    protected void putEndPacket( NetworkRequestPacket pkt )
    {
        putPacket( pkt, true );
    }


    protected void putPacket( NetworkRequestPacket.Filler filler, bool is_end )
    {
        NetworkRequestPacket pkt = filler.get( reqid_ );
        putPacket( pkt, is_end );
    }


    protected void putEndPacket( NetworkRequestPacket.Filler filler )
    {
        putPacket( filler, true );
    }


    protected void putEndPacket( TreeInfo treeinfo )
    {
	putEndPacket( treeinfo.getNetworkPacket(reqid_) );
    }


    /// <summary>
    /// With islast false the packet keeps the more-to-do sub-id and acts as an acknowledgement;
    /// with islast true putPacket replaces it with the end success sub-id.
    /// </summary>
    protected void putAckPkt( bool islast=false, string msg=null )
    {
	NetworkRequestPacket pkt = NetworkRequestPacket.createEmpty( NetworkRequestPacket.moretodo_subid );
	pkt.id_ = reqid_;
	pkt.setPayload( msg );
	putPacket( pkt, islast );
    }


    /// <summary>
    /// Although built with the more-to-do sub-id, the packet is sent as the end packet, so its
    /// sub-id ends up as end success.
    /// </summary>
    protected void putStringPkt( string str )
    {
	NetworkRequestPacket pkt = NetworkRequestPacket.createStringPacket(
			reqid_, str, NetworkRequestPacket.moretodo_subid );
        putPacket( pkt, true );
    }


    protected void putStringListPkt( List<string> strs )
    {
        // A null list is sent as an empty list.
        if ( strs == null )
            strs = new List<string>();

	NetworkRequestPacket.SimpleFiller filling = new NetworkRequestPacket.SimpleFiller();
	filling.add( strs.ToArray() );
        NetworkRequestPacket pkt =  filling.get( reqid_ );
        putPacket( pkt, true );
    }


    protected void workIsReady()
    {
	ws_.packageFinished( this );
    }


    internal void putErrorMessageInLog( string errmsg )
    {
        ws_.logger_.err( false, errmsg, false );
    }

    internal void putMessageInLog( CubeSampling cs)
    {
        string message = String.Format("Sampling : Strart : {0}, Stop : {1}, Step : {2}", cs.zrg_.start_, cs.zrg_.stop_, cs.zrg_.step_ );
        putMessageInLog(message);
    }

    internal void putMessageInLog( string msg )
    {
        ws_.logger_.info(false, msg, false);
    }

    /// <summary>
    /// Logs msg prefixed with the package name, sends an end packet carrying the logger's last
    /// error and marks the work finished. It returns false so callers can write return
    /// workFailure(...). With msg null, the end packet carries whatever error was logged last.
    /// </summary>
    internal bool workFailure( string msg=null )
    {
        if ( msg!=null )
        	ws_.logger_.err( false, name() + ": " + msg, false );
	ws_.sendEndPacket( reqid_, ws_.logger_.lastErrMsg() );
	workIsReady();
	return false;
    }


    internal bool getDroid( string droidstr, out Droid droid,
					bool mandatory=true )
    {
	droid = null;

	// An empty ID ends the work only when it is mandatory; otherwise the caller just gets false
	// and droid stays null.
	if ( Utils.isEmpty(droidstr) )
	{
	    if ( mandatory )
		return workFailure( "Mandatory object ID not provided" );
	    else
	    {
		    return false;
	    }
	}

	try
	{
	    droid = new Droid( droidstr );
	}
	catch (Exception e)
	{
	    // A string the Droid constructor rejects ends the work, and the exception text becomes the
	    // message.
	    return workFailure( e.ToString() );
	}

	return true;
    }


    protected IIdentifiable getIIdentifiable( Droid droid )
    {
	// Resolution is refused off the main thread, and refusing it ends the work.
	if ( !ws_.inMainThread() )
	{
	    workFailure( "Internal: getIIdentifiable called in network thread" );
	    return null;
	}

	IIdentifiable idbl = DataManager.Resolve( droid ) as IIdentifiable;
	if ( idbl == null )
	{
	    workFailure( "Cannot find droid " + droid.ToString() );
	    return null;
	}

	return idbl;
    }


    protected T getObjForDroid<T>( Droid droid )
							where T : class
    {
	IIdentifiable idbl = getIIdentifiable( droid );
	if ( idbl == null )
	    return null;

	T ret = idbl as T;
	if ( ret == null )
	{
	    workFailure( "Droid for wrong type passed - not a " + typeof(T).Name
							+ ": " + droid.ToString() );
	    return null;
	}

	return ret;
    }


    /// <summary>
    /// Unlike getObjForDroid, a wrong type returns null without ending the work; an unresolved
    /// droid still ends it.
    /// </summary>
    protected T getObjForDroidNoError<T>( Droid droid ) where T : class
    {
	IIdentifiable idbl = getIIdentifiable( droid );
	if ( idbl == null )
	    return null;

	return idbl as T;
    }

}



internal abstract class DataAccessWorkPackage : WorkPackage
{
    internal DataAccessContext	ctxt_;
    internal string		req_;
    internal string		objtyp_;

    protected string[]		pars_;
    protected int		curparnr_ = -1;

    internal const string	list_arg = "List";
    internal const string	info_arg = "Info";
    internal const string	data_arg = "Data";
    internal const string	cube_data = "Cubedata";
    internal const string	geometry_arg = "Geometry";
    internal const string	overwrite_arg = "Overwrite";
    internal const string	type_present = "TypePresent";


    internal const string standard_comment = "Added by alroRio's Petrel/OpendTect connection";

    protected abstract CommandGroup commandGroup();
    protected abstract CommandType commandType();
    protected abstract bool doInit();


    internal override string name()
    { return Utils.nameOf(commandGroup()) + "[" + commandType().ToString() + "]"; }


    internal DataAccessWorkPackage( DataAccessContext ct )
    {
	ctxt_		= ct;
    }


    /// <summary>
    /// The project is stored in ctxt_ before doInit, so subclasses may rely on ctxt_.project_
    /// there; isinited_ is set only when doInit succeeds.
    /// </summary>
    internal override bool init()
    {
	if ( !PetrelProject.IsPrimaryProjectOpen )
	    return workFailure( "No data access: No open project" );
	if ( PetrelProject.PrimaryProject == null )
	    return workFailure( "No data access: Project is not open" );
	ctxt_.project_ = PetrelProject.PrimaryProject;
	if ( !doInit() )
	    return false;

	isinited_ = true;
	return true;
    }


    protected void noWork()
    {}


    internal override string description()
    {
	return ctxt_.description();
    }

    protected bool notImplWorkFailure( string subcmd=null )
    { return workFailure(ctxt_.getNotImplMsg(subcmd)); }

    protected bool notImplWorkFailure( string req, string objtyp )
    { return workFailure(ctxt_.getNotImplMsg(req+"/"+objtyp)); }


    /// <summary>
    /// For args {"Read","Borehole","a","b"}, req_ is "Read", objtyp_ is "Borehole" and pars_ is
    /// {"a","b"}; fewer than two items end the work. Until this runs the cursor is -1, and here it
    /// moves to the first parameter.
    /// </summary>
    internal override bool setArgs( string[] args )
    {
	if ( args.Length < 2 )
	    return workFailure( "Invalid incomplete request received" );

	req_ = args[0]; objtyp_ = args[1];
	int nrpars = args.Length - 2;
	pars_ = new string[nrpars];
	if ( nrpars > 0 )
	    Array.Copy( args, 2, pars_, 0, nrpars );
	if ( NetworkRequestPacket.dbglogging_ )
	{
	    string msg = "\t=> new request: " + req_ + " " + objtyp_;
	    if ( pars_.Length > 0 )
	    {
		msg += " args: ";
		msg += string.Join( " ", pars_, 0, pars_.Length );
	    }
	    ctxt_.logger_.info(true,msg);
	}

	curparnr_ = 0;
	return true;
    }


    /// <summary>
    /// Counts the parameters left from the cursor: with 5 parameters and curparnr_ at 3, asking for
    /// 3 fails because only 2 are left. Only a mandatory check ends the work.
    /// </summary>
    protected bool haveParsLeft( int nrpars, bool mandatory=true )
    {
	if ( pars_.Length - curparnr_ >= nrpars )
	    return true;

	if ( mandatory )
	    workFailure( "Internal: Missing arguments to request.\n"
		     + "Needed " + nrpars + " more, only "
		     + (pars_.Length-curparnr_) + " left.");
	 return false;
    }


    protected bool hasNextArg()
    {
	return curparnr_ < pars_.Length;
    }


    protected string peekNextArg()
    {
	// Past the end this returns an empty string instead of throwing, and nextArg still advances
	// the cursor.
	return (curparnr_ < pars_.Length ? pars_[curparnr_] : "");
    }


    protected string nextArg()
    {
	string rv = peekNextArg();
	curparnr_ ++;
	return rv;
    }


    /// <summary>
    /// A missing argument gives 0 without moving the cursor; an unparsable one also gives 0 but is
    /// consumed, since nextArg advances before the conversion.
    /// </summary>
    protected int nextArgAsInt()
    {
	if ( !hasNextArg() )
	    return 0;

	try
	{
	    return System.Convert.ToInt32(nextArg());
	}
	catch (Exception)
	{
	    return 0;
	}
    }

    protected float nextArgAsFloat()
    {
	if ( !hasNextArg() )
	    return 0;

	try
	{
	    // The invariant culture makes a dot the decimal separator whatever the machine's locale.
	    return System.Convert.ToSingle(nextArg(), System.Globalization.CultureInfo.InvariantCulture);
	}
	catch (Exception)
	{
	    return 0;
	}
    }

    protected double nextArgAsDouble()
    {
	if ( !hasNextArg() )
	    return 0;

	try
	{
	    return System.Convert.ToDouble(nextArg(), System.Globalization.CultureInfo.InvariantCulture);
	}
	catch (Exception)
	{
	    return 0;
	}
    }

    /// <summary>
    /// This count must match the number of nextArg calls in getLatticeDataFromArgs.
    /// </summary>
    protected int nrLattArgs() { return 12; }
    /// <summary>
    /// Reads inline start, stop and step, then crossline start, stop and step, then three x/y
    /// coordinate pairs, in that order; missing or unparsable values become 0.
    /// </summary>
    protected Utils.Lattice.ODStdPoints getLatticeDataFromArgs()
    {
	Utils.Lattice.ODStdPoints ret = new Utils.Lattice.ODStdPoints();
	ret.inlrg_.start_	= nextArgAsInt();
	ret.inlrg_.stop_	= nextArgAsInt();
	ret.inlrg_.step_	= nextArgAsInt();
	ret.crlrg_.start_	= nextArgAsInt();
	ret.crlrg_.stop_	= nextArgAsInt();
	ret.crlrg_.step_	= nextArgAsInt();
	ret.x_[0]		= nextArgAsDouble();
	ret.y_[0] 		= nextArgAsDouble();
	ret.x_[1]		= nextArgAsDouble();
	ret.y_[1] 		= nextArgAsDouble();
	ret.x_[2]		= nextArgAsDouble();
	ret.y_[2] 		= nextArgAsDouble();
	return ret;
    }

    /// <summary>
    /// Returns true when the points fit the target lattice; otherwise it ends the work with a
    /// message naming objnm.
    /// </summary>
    protected bool lattOK( Utils.Lattice.ODStdPoints pts, LatticeInfo latt, string objnm )
    {
	if ( pts.areCompatibleWith(latt) )
	    return true;

	return workFailure("The spatial setup (Lattice) of the " + objnm + " does not match the destination.\nPlease select a valid target collection for your data.");
    }
}

} // namespace
