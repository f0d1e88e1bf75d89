/*
 * Receives well data as network packets and writes it into the primary Petrel project. It can
 * build a new borehole with an XYZ trajectory, logs, a checkshot, a time-depth log and markers, or
 * it can add logs to a borehole that already exists. doInit reads the request kind and, on the
 * first packet, stores the target names and points worker_ at writeTrack or updateBoreHole. Each
 * later worker call takes one packet and acknowledges it. For a new borehole, bh_ is created by
 * action 0 and reused by actions 1 to 4, and checkshot_ from action 2 is needed by action 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using Slb.Ocean.Units;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;

namespace galvoVan
{
    internal class WellWriteWorkPackage : WellWorkPackage
    {
	/// <summary>
	/// Calculation algorithm applied to every XYZ trajectory that CreateXyzTrajectory creates.
	/// </summary>
	private const Slb.Ocean.Petrel.DomainObject.Well.CalculationAlgorithmType TrajectoryAlgorithm =
			Slb.Ocean.Petrel.DomainObject.Well.CalculationAlgorithmType.Linearization;

        /// <summary>
        /// Trajectory points from action 0, built from the x, y and third received arrays;
        /// CreateXyzTrajectory reads the first tracksize_ entries.
        /// </summary>
        protected List<Slb.Ocean.Geometry.Point3> ptset_;
        /// <summary>
        /// Sample pairs for createLogs or createCSMdl: the first coordinate becomes the sample
        /// position and the second becomes the value.
        /// </summary>
        protected List<Slb.Ocean.Geometry.Point2> logvals_;
        protected string lognm_;
        /// <summary>
        /// Stays null until action 2 runs createCSMdl; createD2T does nothing while it is null.
        /// </summary>
        private Slb.Ocean.Petrel.DomainObject.Well.CheckShot checkshot_;
	protected string newfoldernm_;
	protected int logsz_;

	internal int tracksize_;
	internal int actnr_;
	internal string newname_;
	internal string mnemnm_;

        protected override CommandType commandType() { return CommandType.WRI; }

	internal bool firstpkt_ = true;
	internal bool firstpacket_ = true;
	/// <summary>
	/// Aliases that Utils.getLogTemplate uses to pick a log template; cleared and refilled by each
	/// action 1 packet, but updateBoreHole never fills it.
	/// </summary>
	internal List<string> mnemalias_ = new List<string>();

	internal WellWriteWorkPackage( DataAccessContext ct ) : base( ct )
	{}

	/// <summary>
	/// Order matters: wellInit first, then the droid from the next argument, then dispatch on req_.
	/// Only Track needs the borehole collection, because it creates a new borehole; unknown
	/// requests fail as not implemented.
	/// </summary>
	protected override bool doInit()
	{
	    if ( !wellInit() )
		return false;

	    if ( !getDroid( nextArg(), out welldroid_, true ) )
		return false;

	    if ( req_ == "Track" )
	    {
		if ( !getBoreholeCollection() )
		    return false;

		return initTrackWrite();
	    }

	    if ( req_ == "AddLogsToBoreHole" )
		return initBoreholeUpdate();

	    return notImplWorkFailure( req_, objtyp_ );
	}

	protected void check()
	{
	}

	/// <summary>
	/// True when count is non-negative and every array is non-null and holds at least count items;
	/// extra items are ignored. Example: count 3 passes with arrays of length 5 and 3, but fails if
	/// one has length 2.
	/// </summary>
	private static bool fitsArrays( int count, params Array[] arrs )
	{
	    return count >= 0 && arrs.All( arr => arr != null && count <= arr.Length );
	}

	/// <summary>
	/// Runs its body only on the first packet, reading the new borehole name and then the folder
	/// name. The ack is not marked last, because data packets follow.
	/// </summary>
	protected bool initTrackWrite()
	{
	    if ( firstpacket_ )
	    {
		newname_ = nextArg();
		newfoldernm_ = nextArg();
		worker_ = writeTrack;
		firstpacket_ = false;
		putAckPkt(false, null);
	    }

	    return true;
	}

	protected bool initBoreholeUpdate()
	{
	    if ( firstpacket_ )
	    {
		newname_ = nextArg();
		worker_ = updateBoreHole;
		firstpacket_ = false;
		putAckPkt(false, null);
	    }

	    return true;
	}

	/// <summary>
	/// An empty folder name means bhcoll_ itself. Otherwise the first direct child with exactly
	/// that name is used, or a new one is created, so the caller must already hold a lock on
	/// bhcoll_.
	/// </summary>
	private BoreholeCollection getBHCollectionForStorage()
	{
	    if ( string.IsNullOrEmpty( newfoldernm_ ) )
		return bhcoll_;

	    foreach ( BoreholeCollection coll in bhcoll_.BoreholeCollections )
	    {
		if ( coll.Name == newfoldernm_ )
		    return coll;
	    }

	    return bhcoll_.CreateBoreholeCollection( newfoldernm_ );
	}

	protected void writeTrack()
	{
	    NetworkRequestPacket pdat = getNextIncomingPacket();
	    
	    if ( pdat==null )
		return;

	    NetworkRequestPacket.Interpreter interpreter = new NetworkRequestPacket.Interpreter( pdat );

	    // Action number: 0 is track, 1 is log, 2 is checkshot, 3 is time-depth log, 4 is markers.
	    // Any other value reads nothing more and is only acknowledged.
	    actnr_ = interpreter.getInt();

	    if ( actnr_ == 0 )
	    {//add trace
		tracksize_ = interpreter.getInt();

		float refelev = interpreter.getFloat();
		float elev_refpos = interpreter.getFloat(); 
		float start_md = interpreter.getFloat();
		float stop_md = interpreter.getFloat(); 

		double[] xvals = interpreter.getDoubleArr();
		double[] yvals = interpreter.getDoubleArr();
		double[] dahvals = interpreter.getDoubleArr();
		// The extra length checks keep xvals[0] and yvals[0] valid for the well head even when
		// tracksize_ is 0.
		if ( !fitsArrays( tracksize_, xvals, yvals, dahvals ) ||
		     xvals.Length < 1 || yvals.Length < 1 )
		{
		    workFailure( "Track size does not match the received coordinates" );
		    return;
		}

		ptset_ = new List<Slb.Ocean.Geometry.Point3>();

		for ( int idx=0; idx<tracksize_; idx++ )
		    ptset_.Add(new Slb.Ocean.Geometry.Point3(xvals[idx],yvals[idx],dahvals[idx]));

		using ( ITransaction tr = DataManager.NewTransaction() )
		{
		    tr.Lock( bhcoll_ );
		    BoreholeCollection coll = getBHCollectionForStorage();
		    tr.Lock( coll );
		    bh_ = coll.CreateBorehole( newname_ );
		    // The well head is the first received point.
		    bh_.WellHead = new Slb.Ocean.Geometry.Point2( xvals[0], yvals[0] );
		    IList<ReferenceLevel> reflvls = new List<ReferenceLevel>()
			    { new ReferenceLevel( "KB", refelev, "Kelly bushing" ) };
		    using ( ITransaction kbtr = DataManager.NewTransaction() )
		    {
			kbtr.Lock( bh_ );
			bh_.WorkingReferenceLevel = new ReferenceLevel( "KB", refelev, "Kelly bushing" );
			kbtr.Commit();
		    }

		    bh_.ReferenceLevels = reflvls;
		    // Runs its own transaction and reads ptset_ and tracksize_, so it must come after they
		    // are filled above.
		    CreateXyzTrajectory( bh_ );
		    tr.Commit();
		}
	    }
	    else if ( actnr_ == 1 )
	    {
		logvals_ = new List<Slb.Ocean.Geometry.Point2>();

		//log only
		logsz_ = interpreter.getInt();
		// Reads must follow the sender's order: size, x array, y array, log name, mnemonic, alias
		// count, aliases.
		float[] xvals = interpreter.getFloatArr();
		float[] yvals = interpreter.getFloatArr();

		lognm_ = interpreter.getString();
		mnemnm_ = interpreter.getString();

		int nraliases = interpreter.getInt();
		mnemalias_.Clear();
		for ( int idx=0; idx<nraliases; idx++ )
		    mnemalias_.Add( interpreter.getString() );

		if (string.IsNullOrEmpty(lognm_)) lognm_ = "Log";

		if ( !fitsArrays( logsz_, xvals, yvals ) )
		{
		    workFailure( "Log size does not match the received samples" );
		    return;
		}

		for ( int idx=0; idx<logsz_; idx++ )
		{
		    logvals_.Add(new Slb.Ocean.Geometry.Point2(xvals[idx],yvals[idx]));
		}

		// Attaches the log to bh_, so action 0 must come earlier in the same stream.
		createLogs();
	    }
	    else if ( actnr_ == 2 )
	    {
		logvals_ = new List<Slb.Ocean.Geometry.Point2>();

		//log only
		logsz_ = interpreter.getInt();
		float[] xvals = interpreter.getFloatArr();
		float[] yvals = interpreter.getFloatArr();

		lognm_ = interpreter.getString();
		
		if (string.IsNullOrEmpty(lognm_)) lognm_ = "CheckShotLog";

		if ( !fitsArrays( logsz_, xvals, yvals ) )
		{
		    workFailure( "CheckShot size does not match the received samples" );
		    return;
		}
		
		for ( int idx=0; idx<logsz_; idx++ )
		    logvals_.Add(new Slb.Ocean.Geometry.Point2(xvals[idx],yvals[idx]));

		// Also stores checkshot_, which a later action 3 needs.
		createCSMdl();
	    }
	    else if ( actnr_ == 3 )
	    {
		//log only
		
		lognm_ = interpreter.getString();
		if (string.IsNullOrEmpty(lognm_)) lognm_ = "D2TModel";
		
		// Returns without writing anything if no checkshot was created earlier in this package.
		createD2T();
	    }
	    else if ( actnr_ == 4 )
	    {
		int szmrkrs = interpreter.getInt();
		float[] mrkpos = interpreter.getFloatArr();
		// Marker names are read only after the depth array passes the check, one string per
		// marker.
		if ( !fitsArrays( szmrkrs, mrkpos ) )
		{
		    workFailure( "Number of markers does not match the received depths" );
		    return;
		}

		List<string> mrkrnms = new List<string>();
		for (int im=0; im<szmrkrs;im++)
		    mrkrnms.Add(interpreter.getString());
		writeMarker(mrkrnms, mrkpos);
	    }
	    // The last flag copies the incoming packet's, so the exchange ends on the packet the
	    // sender marked last. The failure returns above skip this ack.
	    putAckPkt(pdat.isLast(), null);
	}

	/// <summary>
	/// Adds one log to an existing borehole found by getBorehole; it returns with no ack if none is
	/// found. This packet layout has no mnemonic or aliases.
	/// </summary>
	protected void updateBoreHole()
	{
	    NetworkRequestPacket pdat = getNextIncomingPacket();

	    if ( pdat==null )
		return;

	    NetworkRequestPacket.Interpreter interpreter = new NetworkRequestPacket.Interpreter( pdat );

	    getBorehole();
	    if ( bh_ == null )
		return;

	    logvals_ = new List<Slb.Ocean.Geometry.Point2>();
	    logsz_ = interpreter.getInt();
	    float[] xvals = interpreter.getFloatArr();
	    float[] yvals = interpreter.getFloatArr();

	    lognm_ = interpreter.getString();
	    if (string.IsNullOrEmpty(lognm_)) lognm_ = "Log";

	    if ( !fitsArrays( logsz_, xvals, yvals ) )
	    {
		workFailure( "Log size does not match the received samples" );
		return;
	    }

	    for ( int idx=0; idx<logsz_; idx++ )
		logvals_.Add(new Slb.Ocean.Geometry.Point2(xvals[idx],yvals[idx]));

	    createLogs();
	    putAckPkt(pdat.isLast(), null);
	}

	/// <summary>
	/// Creates one trajectory under a fixed name from the first tracksize_ points of ptset_ and
	/// makes it the definitive survey.
	/// </summary>
	protected void CreateXyzTrajectory( Borehole borehole )
	{
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( borehole.Trajectory.TrajectoryCollection );
		XyzTrajectory trajectory = borehole.Trajectory.TrajectoryCollection.CreateTrajectory<XyzTrajectory>( "Explicit survey 1" );
		trajectory.Settings = new XyzTrajectorySettings( TrajectoryAlgorithm );
		XyzTrajectoryRecord[] records = new XyzTrajectoryRecord[tracksize_];
		for ( int idx=0; idx<tracksize_; idx++ )
		    records[idx] = new XyzTrajectoryRecord( ptset_[idx] );

		trajectory.Records = records;
		borehole.Trajectory.TrajectoryCollection.DefinitiveSurvey = trajectory;
		tr.Commit();
	    }
	}

	/// <summary>
	/// Uses two transactions. The first creates a project-wide log version under the well root,
	/// using the template chosen from mnemalias_. The second locks that version and bh_, then
	/// creates the log with logsz_ samples.
	/// </summary>
	protected void createLogs()
	{
	    WellRoot wellroot = WellRoot.Get( PetrelProject.PrimaryProject );
	    Template templ = Utils.getLogTemplate( mnemalias_ );
	    WellLogVersion logversion = null;
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( wellroot );
		wellroot.GetOrCreateBoreholeCollection();
		LogVersionCollection versions = wellroot.LogVersionCollection;
		tr.Lock( versions );
		logversion = versions.CreateWellLogVersion( lognm_, templ );
		tr.Commit();
	    }

	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( logversion );
		tr.Lock( bh_ );
		Slb.Ocean.Petrel.DomainObject.Well.WellLog log = bh_.Logs.CreateWellLog( logversion );
		Slb.Ocean.Petrel.DomainObject.Well.WellLogSample[] samples = new Slb.Ocean.Petrel.DomainObject.Well.WellLogSample[logsz_];
		for ( int idx=0; idx<logsz_; idx++ )
		{
		    Slb.Ocean.Geometry.Point2 pt = logvals_[idx];
		    // The position stays double, while the value is narrowed to float.
		    samples[idx] = new Slb.Ocean.Petrel.DomainObject.Well.WellLogSample( pt.X, (float)pt.Y );
		}

		log.Samples = samples;
		tr.Commit();
	    }
	}

	/// <summary>
	/// Creates one new marker collection, named after the borehole, on every call. Each name gets
	/// its own interface, renamed through a Surface cast, and one marker at the matching depth. It
	/// always returns true.
	/// </summary>
	protected bool writeMarker( List<string> nms, float[] dahs )
	{
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		WellRoot wellroot = WellRoot.Get( PetrelProject.PrimaryProject );
		tr.Lock( wellroot );
		MarkerCollection mrkcoll = wellroot.CreateMarkerCollection( bh_.Name );
		// Loops over nms.Count; the caller checked that dahs holds at least that many depths.
		for ( int idx=0; idx<nms.Count; idx++ )
		{
		    Slb.Ocean.Petrel.DomainObject.Well.Interface intf = mrkcoll.CreateInterface();
		    ((Slb.Ocean.Petrel.DomainObject.Well.Surface)intf).Name = nms[idx];
		    mrkcoll.CreateMarker( bh_, (Slb.Ocean.Petrel.DomainObject.Well.Surface)intf, dahs[idx] );
		}

		tr.Commit();
	    }

	    return true;
	}

	/// <summary>
	/// Works like createLogs, but creates a checkshot version and a checkshot on bh_, keeping it in
	/// checkshot_.
	/// </summary>
	protected void createCSMdl()
	{
	    WellRoot wellroot = WellRoot.Get( PetrelProject.PrimaryProject );
	    CheckShotVersion csversion = null;
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( wellroot );
		wellroot.GetOrCreateBoreholeCollection();
		LogVersionCollection versions = wellroot.LogVersionCollection;
		tr.Lock( versions );
		csversion = versions.CreateCheckShotVersion( lognm_ );
		tr.Commit();
	    }

	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( csversion );
		tr.Lock( bh_ );
		checkshot_ = bh_.Logs.CreateCheckShot( csversion );
		Slb.Ocean.Petrel.DomainObject.Well.CheckShotSample[] samples = new Slb.Ocean.Petrel.DomainObject.Well.CheckShotSample[logsz_];
		for ( int idx=0; idx<logsz_; idx++ )
		{
		    Slb.Ocean.Geometry.Point2 pt = logvals_[idx];
		    // The value goes through float and back to double, which leaves values that came from
		    // the float arrays unchanged.
		    samples[idx] = new Slb.Ocean.Petrel.DomainObject.Well.CheckShotSample( pt.X, (double)(float)pt.Y );
		}

		checkshot_.CheckShotSamples = samples;
		tr.Commit();
	    }
	}

	/// <summary>
	/// Makes a one-way-time log version named lognm_, then asks bh_ for a time-depth relation log
	/// built from checkshot_.
	/// </summary>
	protected void createD2T()
	{
	    if ( checkshot_ == null )
		return;

	    WellRoot wellroot = WellRoot.Get( PetrelProject.PrimaryProject );
	    Template templ = PetrelProject.WellKnownTemplates.GeometricalGroup.TimeOneWay;
	    WellLogVersion logversion = null;
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( wellroot );
		LogVersionCollection versions = wellroot.LogVersionCollection;
		tr.Lock( versions );
		logversion = versions.CreateWellLogVersion( lognm_, templ );
		tr.Commit();
	    }

	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		tr.Lock( bh_ );
		tr.Lock( checkshot_ );
		Slb.Ocean.Petrel.DomainObject.Well.WellLog d2tlog = bh_.CreateTimeDepthRelationLog( logversion, checkshot_ );
		tr.Lock( d2tlog );
		tr.Commit();
	    }
	}

	protected bool initLogWrite()
    	{
	    return true;
    	}
    }
}
