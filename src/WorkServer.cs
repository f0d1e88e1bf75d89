/*
 * Serves one TCP client. go() loops, sending queued outbound packets and reading inbound ones. A
 * begin packet is parsed into command type and group, turned into a work package by the matching
 * maker and queued. Later packets are routed to the package with the same request id.
 * doNextWorkBlock runs one queued package per call, round robin. The package list and the outbound
 * queue each have their own lock, and quitting_ is volatile so the loop sees a stop set elsewhere.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Data;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;


namespace galvoVan
{
internal class WorkServer
{
    internal PortManager		portmanager_;
    internal MessageHandler		logger_;
    internal bool			isui_;
    internal TcpClient			tcpclient_;
    internal Thread			thread_;
    /// <summary>
    /// Counts idle sleeps between disconnect checks.
    /// </summary>
    int					cycles_unchecked;
    List<WorkPackage>			workpkgs_ = new List<WorkPackage>();
    object 				workpkgslock_ = new object();
    /// <summary>
    /// Starts at -1, so the first increment in doNextWorkBlock picks package 0.
    /// </summary>
    int					curwpnr_ = -1;
    List<NetworkRequestPacket>		outboundpackets_ = new List<NetworkRequestPacket>();
    object 				outboundpacketslock_ = new object();
    volatile bool			quitting_;


    internal delegate void quitNotif( WorkServer ws );
    internal quitNotif			quitnotif_;


    // ---- start ----


    internal WorkServer( PortManager pm )
    {
	portmanager_ = pm;
	logger_ = pm.logger_;
	// A no-op default lets quit call the delegate without a null check.
	quitnotif_ = ( WorkServer ws ) => { return; };
    }


    internal bool isOK()
    {
	return !quitting_ && tcpclient_ != null && tcpclient_.Connected;
    }

    internal string name()
    {
	if ( thread_ != null )
	    return thread_.Name;
	return "<No thread>";
    }

    internal bool inMainThread()
    {
	// Also true when thread_ is null.
	return ! ( Thread.CurrentThread == thread_ );
    }

    internal bool inNetworkThread()
    {
	return Thread.CurrentThread == thread_;
    }

    /// <summary>
    /// Counts the UI servers listed up to and including this one and refuses when that count
    /// exceeds maxuiworkservers_. With a maximum of 1 and two UI servers, the second gets false. A
    /// server missing from the list gets true.
    /// </summary>
    internal bool canRun()
    {
	bool ret = true;
	lock ( portmanager_.petrelaccesser_.workserverslock_ )
	{
	    int nrws = portmanager_.petrelaccesser_.workservers_.Count;
	    int curuinr = 0;
	    for ( int i=0; i<nrws; i++ )
	    {
		WorkServer ws = portmanager_.petrelaccesser_.workservers_[i];
		if ( ws.isui_ )
		    curuinr++;

		if ( this != ws ) continue;

		if ( curuinr <= portmanager_.maxuiworkservers_ )
		    break; // ok
		ret = false;
	    }
	}

	if ( !ret )
	    logger_.info( true, "Cannot run workserver: too many UI workservers" );
	return ret;
    }


    /// <summary>
    /// Returns the number of remaining packages, and 0 after a disconnect has already quit. When
    /// canRun fails, the package is failed and its worker is skipped. A package whose init fails
    /// also doesn't run.
    /// </summary>
    internal int doNextWorkBlock()
    {
	if ( Utils.Network.isDisconnected( tcpclient_ ) )
	{
	    quit();
	    return 0;
	}

	bool canrun = canRun();

	WorkPackage wp;
	lock ( workpkgslock_ )
	{
	    curwpnr_++;
	    if ( curwpnr_ >= workpkgs_.Count )
		curwpnr_ = 0;

	    // This is reached only with an empty list, after wrapping to 0.
	    if ( curwpnr_ >= workpkgs_.Count )
		return 0;

	    wp = workpkgs_[curwpnr_];
	}

	if ( !canrun )
	    wp.workFailure( "Multiple connections not supported." );
	else if ( !wp.isinited_ )
	{
	    if ( wp.init() )
		wp.isinited_ = true;
	    else
		canrun = false;
	}

	if ( canrun )
	    wp.worker_();

	lock ( workpkgslock_ )
	{
	    return workpkgs_.Count;
	}
    }


    internal void disposeCurrentWP( string msg )
    {
	lock ( workpkgslock_ )
	{
	    if ( curwpnr_ >= 0 && curwpnr_ < workpkgs_.Count )
		workpkgs_[curwpnr_].workFailure( msg );
	}
    }


    /// <summary>
    /// When the current package is removed, curwpnr_ steps back so the next increment lands on the
    /// package that shifted into its slot. For example, removing index 2 sets it to 1, and the next
    /// call runs the former index 3.
    /// </summary>
    internal void packageFinished( WorkPackage wp )
    {
	lock ( workpkgslock_ )
	{
	    int wpidx = workpkgs_.IndexOf( wp );
	    if ( wpidx >= 0 )
	    {
		if ( wpidx == curwpnr_ )
		    curwpnr_--;

		workpkgs_.RemoveAt( wpidx );
	    }
	}
    }


    /// <summary>
    /// The join happens only from other threads, since the network thread would block forever
    /// joining itself. go() also ends by calling quit on its own thread.
    /// </summary>
    internal void quit()
    {
	quitting_ = true;	// the network thread leaves go() before the client goes
	if ( thread_ != null && inMainThread() )
	    thread_.Join();

	if ( tcpclient_ != null )
	{
	    tcpclient_.Close();
	    tcpclient_ = null;
	}

	quitnotif_( this );
    }


    internal void go()
    {
	if ( tcpclient_ == null )
	    return;

	// Each pass sends before receiving and rechecks isOK after each step.
	while ( isOK() )
	{
	    bool anyaction = false;
	    sendPackets( ref anyaction );
	    if ( !isOK() )
		break;

	    receivePackets( ref anyaction );
	    if ( !isOK() )
		break;

	    if ( !anyaction )
	    {
		// nothing done for a time, sleep for a bit
		Thread.Sleep( 5 );
		cycles_unchecked++;
		if ( cycles_unchecked == 1000 ) // approx 5s
		{
		    if ( Utils.Network.isDisconnected( tcpclient_ ) )
			break;
                    cycles_unchecked = 0;
                }
	    }
	}

	cycles_unchecked = 0;
	quit();
    }


    /// <summary>
    /// Reads while data is available. Begin packets start new requests. Other packets go to the
    /// incoming list of the package with the same reqid, under that package's lock. A failed read
    /// doesn't count as activity.
    /// </summary>
    internal void receivePackets( ref bool anyaction )
    {
	while ( isOK() && tcpclient_.Available > 0 )
	{
	    NetworkRequestPacket pkt = NetworkRequestPacket.createEmpty( NetworkRequestPacket.moretodo_subid );
	    if ( !pkt.read(tcpclient_,logger_) )
		continue;

	    anyaction = true;

	    int reqid = pkt.id_;

	    // handle type request
	    if ( pkt.subid_ == NetworkRequestPacket.begin_subid )
	    {
		handleNewRequest( reqid, pkt.getPayloadAsString() );
		continue;
	    }

	    // continue on established channel
	    WorkPackage wpkg = null;
	    lock ( workpkgslock_ )
	    {
		wpkg = workpkgs_.Find( ( WorkPackage wp ) => { return wp.reqid_ == reqid; } );
	    }
	    if ( wpkg == null )
	    {
		logger_.err( true, "Discarding packet with ID " + reqid
			     + ": no workpackage for it" );
		continue;
	    }

	    lock ( wpkg.incomingpacketslock_ )
	    {
		wpkg.incomingpackets_.Add( pkt );
	    }
	}
    }


    internal void addOutboundPacket( NetworkRequestPacket pkt )
    {
	lock ( outboundpacketslock_ )
	{
	    outboundpackets_.Add( pkt );
	}
    }


    void sendPackets( ref bool anyaction )
    {
	List<NetworkRequestPacket> allpkts;

	lock ( outboundpacketslock_ )
	{
	    // Copies and clears the queue under the lock, so writes happen without holding it.
	    allpkts = new List<NetworkRequestPacket>( outboundpackets_ );
	    outboundpackets_.Clear();
	}

	if ( allpkts.Count < 1 )
	    return;

	anyaction = true;
	foreach ( NetworkRequestPacket pkt in allpkts )
	{
	    if ( !isOK() || !pkt.write(tcpclient_,logger_) )
	    {
		// A packet that can't be written is queued again for a later pass.
		addOutboundPacket( pkt );
		logger_.info( true, "Packet re-entered in outbound queue, ID="
			     + pkt.id_ );
	    }
	}
    }


    internal void sendEndPacket( int reqid, string msg, bool iserr=true )
    {
	// The message is dropped when the connection is not usable.
	if ( !isOK() ) return;

	NetworkRequestPacket pkt = iserr ? NetworkRequestPacket.createErrorEndPacket( reqid, msg )
				: NetworkRequestPacket.createEndPacket( reqid, msg );
	addOutboundPacket( pkt );
    }



    // ---- action parts ----


    bool acceptWorkPackage( int pktid, WorkPackage wp )
    {
	// A null package means creation failed, and the logger's last error goes back as an error end
	// packet. Both paths return true.
	if ( wp == null )
	{
	    sendEndPacket( pktid, logger_.lastErrMsg(), true );
	    return true;
	}

	wp.reqid_ = pktid;
	lock ( workpkgslock_ )
	{
	    workpkgs_.Add( wp );
	}

	return true;
    }


    static string[] unpackFMS( string fms )
    {
	// Backslash-backtick is swapped for a placeholder before the split and restored afterwards as
	// a plain backtick. For example, a`b\`c splits into "a" and "b`c".
	string[] escsplit = fms.Replace("\\`","$#bq#$").Split( new Char [] {'`'} );

	int idx = 0;
	string[] allwords = new string[escsplit.GetLength(0)];
	foreach ( var str in escsplit )
	{
	    allwords[idx] = str.Replace("$#bq#$","`");
	    idx++;
	}

	return allwords;
    }

    /// <summary>
    /// Reverses unpackFMS by escaping each backtick with a backslash and joining with backticks.
    /// For example, {"a", "b`c"} gives a`b\`c.
    /// </summary>
    internal static string packFMS( string[] words )
    {
	System.Text.StringBuilder sb = new System.Text.StringBuilder();
	for ( int idx=0; idx<words.Length; idx++ )
	{
	    string newstr = string.Copy( words[idx] );
	    newstr = newstr.Replace("`","\\`");
	    if ( idx != 0 )
		sb.Append( '`' );
	    sb.Append( newstr );
	}

	return sb.ToString();
    }



    bool handleNewRequest( int pktid, string request )
    {
	// Layout: three letters of command type, one character, three letters of group, one character,
	// then the FMS payload from index 8.
	string commandtypestr = request.Substring( 0, 3 );
	CommandType commandtype;
	WorkPackageMaker wpmkr = null;

	// PRV is answered at once. Character 3 marks a UI client, and the reply is the protocol
	// version or a refusal.
	if ( commandtypestr == "PRV" )
	{
	    string uistr = request.Substring( 3, 1 );
	    isui_ = uistr == "1";
	    if ( canRun() )
		sendEndPacket( pktid, NetworkRequestPacket.protocol_version.ToString(), false );
	    else
		sendEndPacket( pktid,
			"Other connection(s) active.\nPlease close before retry.", true );
	    return true;
	}

	try
	{
	    commandtype = (CommandType)Enum.Parse(typeof(CommandType), commandtypestr);
	}

	catch ( ArgumentException )
	{
	    // A null package is still accepted, so the client gets an error end packet.
	    logger_.err( true, "Unsupported request type: " + commandtypestr );
	    return acceptWorkPackage( pktid, null );
	}

	string domtypestr = request.Substring( 4, 3 );
	string payload = request.Substring( 8 );

	// ACT requests skip group parsing.
	if ( commandtype == CommandType.ACT )
	    wpmkr = new ActWorkPackageMaker( this, logger_ );
	else
	{
	    CommandGroup cgrp;
	    try
	    {
		cgrp = (CommandGroup)Enum.Parse(typeof(CommandGroup), domtypestr);
	    }

	    catch ( ArgumentException )
	    {
		logger_.err( true, "Unsupported domain type in "
			 + commandtype.ToString() + ": " + domtypestr );
		return acceptWorkPackage( pktid, null );
	    }

	    // Each supported group gets its own maker. Any other enum value is reported and fails the
	    // request.
	    switch ( cgrp )
	    {
	    case CommandGroup.PRJ: wpmkr = new PrjWorkPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.SEI: wpmkr = new SeisWorkPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.WLL: wpmkr = new WellWorkPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.SFC: wpmkr = new SurfaceWorkPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.PTS: wpmkr = new PointSetsWorkPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.ALL: wpmkr = new PetrelProjectTreeWorkerPackageMaker( this, logger_, commandtype ); break;
	    case CommandGroup.LIB: wpmkr = new NetworkCommPackageMaker( this, logger_, commandtype ); break;
	    default:
		logger_.err( true, "Knurft: add case switch for DomainType " + cgrp.ToString() );
		return acceptWorkPackage( pktid, null );
	    }

	    if ( wpmkr == null )
		logger_.err( true, "No WorkPackageMaker for DomainType " + cgrp.ToString() );
	}

	WorkPackage wp = null;
	if ( wpmkr != null )
	{
	    string[] inargs = unpackFMS( payload );
	    wp = wpmkr.createWorkPackage( inargs );
	    if ( wp == null )
		logger_.err( true, "\tFull request was: " + request );
	}

	return acceptWorkPackage( pktid, wp );
    }


}

}; //namespace
