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
    internal class WellReadWorkPackage : WellWorkPackage
    { 
	private const Slb.Ocean.Petrel.DomainObject.Basics.TemplateType OwtTemplateType =
			(Slb.Ocean.Petrel.DomainObject.Basics.TemplateType)8;

	internal bool loginfoonly_;
	internal Slb.Ocean.Petrel.DomainObject.Well.WellLog d2t_;
	internal Slb.Ocean.Petrel.DomainObject.Well.CheckShot csmdl_;
	internal List<Slb.Ocean.Petrel.DomainObject.Well.Marker> markers_;

        protected override CommandType commandType() { return CommandType.REA; }

	internal bool firstpkt_ = true;
	
	internal WellReadWorkPackage( DataAccessContext ct ) : base( ct )
	{}

	protected override bool doInit()
	{
	    if ( !wellInit() )
		return false;

	    if ( !getDroid( nextArg(), out welldroid_, true ) )
		return false;

	    switch ( req_ )
	    {
	    case "Track": return initTrackRead();
	    case "D2T": return initD2TRead();
	    case "CSModel": return initCSMdlRead();
	    case "Log": return initLogRead();
	    case marker_type_str: return initMarkerRead();
	    default: return notImplWorkFailure( req_, objtyp_ );
	    }
	}

	protected bool obtainMDVal( double mdin, out float md )
	{
	    md = 0;

	    if ( double.IsNaN(mdin) || mdin < -1e-5 )
		return false;

	    if ( mdin > 0 )
		md = (float)mdin;

	    return true;
	}

	internal void readLog()
	{
	    switch ( logtype_ )
	    {
		case WellWorkPackage.LogType.NormalWellLog:
		convertNormalLogForTransfer( wllog_ );
		break;
		case WellWorkPackage.LogType.DictionaryWellLog:
		convertDicLogForTransfer( dicwllog_ );
		break;
	    default : break;
	    }
	}

	internal bool initTrackRead()
	{
	    if ( !getBorehole() )
		return false;

	    IPolyline3 polyline = trajectory_.TrajectoryPolyline;
	    if ( trajectory_.TrajectoryPolylineRecordCount < 2 &&
		 ((IEnumerable<Slb.Ocean.Geometry.Point3>)polyline).ToList().Count < 1 )
		return workFailure( "Track is empty or a single point" );

	    worker_ = readTrack;

	    return true;
	}

	internal bool initLogRead()
	{
	    if ( !getDroid( nextArg(), out subdroid_, true ) )
		return false;

	    if ( !getLogAndType() )
		return false;

	    if ( nextArg().ToString() == "NeedInfoOnly" )
		loginfoonly_ = true;

	    if ( wllog_ != null && wllog_.SampleCount < 1 )
		return workFailure( wllog_.Name + " is empty." );

	    if ( dicwllog_ != null && dicwllog_.SampleCount < 1 )
		return workFailure( dicwllog_.Name + " is empty." );

	    worker_ = readLog;

	    return true;
	}

	internal bool initMarkerRead()
	{
	    int nrmarkers = nextArgAsInt();

	    markers_ = new List<Slb.Ocean.Petrel.DomainObject.Well.Marker>( nrmarkers );

	    for ( int idx=0; idx<nrmarkers; idx++ )
	    {
		Droid mrkdroid;
		if ( !getDroid( nextArg(), out mrkdroid, true ) )
		    continue;

		Slb.Ocean.Petrel.DomainObject.Well.Marker mrk;
		getMarker( mrkdroid, out mrk );
		markers_.Add( mrk );
	    }

	    worker_ = readMarkers;

	    return true;
	}

	internal bool initD2TRead()
	{
	    if ( !getBorehole() )
		return false;

	    d2t_ = bh_.GetActiveTimeDepthRelation();
	    if ( d2t_ == null || d2t_.SampleCount < 2 )
	    {
		d2t_ = null;
		csmdl_ = bh_.GetActiveCheckShot();
		if ( csmdl_ == null )
		    return workFailure( "No usable active Depth/Time relation or active checkshot found" );
	    }

	    worker_ = readD2T;
	    if ( d2t_ == null )
		worker_ = readCSMdl;

	    return true;
	}

	internal bool initCSMdlRead()
	{
	    if ( !getBorehole() )
		return false;

	    csmdl_ = bh_.GetActiveCheckShot();
	    if ( csmdl_ == null )
	    {
		Slb.Ocean.Petrel.DomainObject.Well.Logs logs = bh_.Logs;
		if ( ( logs == null ? 0 : logs.CheckShotCount ) > 0 )
		{
		    IEnumerator<Slb.Ocean.Petrel.DomainObject.Well.CheckShot> csenum = logs.CheckShots.GetEnumerator();
		    csmdl_ = Utils.getFirst<Slb.Ocean.Petrel.DomainObject.Well.CheckShot>( csenum );
		}
	    }

	    if ( csmdl_ == null || csmdl_.SampleCount < 1 )
		return workFailure( "CheckShot has no samples" );

	    worker_ = readCSMdl;

	    return true;
	}

	internal void sendLogData( List<float> mds, List<float> vals, string unsymb, string templatenm )
	{
	    HashSet<string> aliases = string.IsNullOrWhiteSpace( templatenm )
				    ? new HashSet<string>()
				    : Utils.getPossibleAliases( templatenm );
	    NetworkRequestPacket.SimpleFiller stf = new NetworkRequestPacket.SimpleFiller();
	    int sz = mds.Count;
	    if ( loginfoonly_ )
	    {
		FloatInterval mdrg = new FloatInterval( mds[0], mds[sz-1] );
		FloatInterval valrg = new FloatInterval( vals.Min(), vals.Max() );
		mdrg.putTo( stf );
		valrg.putTo( stf );
	    }
	    else
	    {
		stf.add( sz );
		stf.add( mds.ToArray() );
		stf.add( vals.ToArray() );
	    }

	    stf.add( unsymb, true );
	    stf.add( aliases.ToArray() );

	    NetworkRequestPacket pkt = stf.get( reqid_ );
	    putEndPacket( pkt );
	}

	private void fillMDsAndVals( Slb.Ocean.Petrel.DomainObject.Well.DictionaryWellLogSample sample,
				     DictionaryTemplate templ, bool isowt,
				     ref List<float> mds, ref List<float> vals )
	{
	    float md;
	    if ( !obtainMDVal( sample.MD, out md ) )
		return;

	    float val;
	    bool isdefined = Utils.Num.getPropVal( sample.Value, out val );
	    if ( isowt && isdefined )
		val *= 2f;

	    mds.Add( md );
	    vals.Add( val );
	}

	internal void convertDicLogForTransfer( Slb.Ocean.Petrel.DomainObject.Well.DictionaryWellLog log, bool ford2t=false )
	{
	    DictionaryTemplate templ = log.DictionaryWellLogVersion.DictionaryTemplate;
	    bool isowt = ford2t && templ != null && templ.TemplateType == OwtTemplateType;
	    int sz = log.SampleCount;
	    List<float> mds = new List<float>( sz );
	    List<float> vals = new List<float>( sz );
	    if ( loginfoonly_ )
	    {
		Slb.Ocean.Petrel.DomainObject.Well.DictionaryWellLogSample first = log.Samples.First();
		fillMDsAndVals( first, templ, isowt, ref mds, ref vals );
		Slb.Ocean.Petrel.DomainObject.Well.DictionaryWellLogSample last = log.Samples.Last();
		fillMDsAndVals( last, templ, isowt, ref mds, ref vals );
	    }
	    else
	    {
		foreach ( Slb.Ocean.Petrel.DomainObject.Well.DictionaryWellLogSample sample in log.Samples )
		{
		    float md;
		    if ( !obtainMDVal( sample.MD, out md ) )
			continue;

		    float val;
		    bool isdefined = Utils.Num.getPropVal( sample.Value, out val );
		    if ( isowt && isdefined )
			val *= 2f;

		    mds.Add( md );
		    vals.Add( val );
		}
	    }

	    sendLogData( mds, vals, "", "" );
	}

	private void fillMDsAndVals( Slb.Ocean.Petrel.DomainObject.Well.WellLogSample sample,
				     Template templ, bool isowt,
				     ref List<float> mds, ref List<float> vals )
	{
	    float md;
	    if ( !obtainMDVal( sample.MD, out md ) )
		return;

	    float val;
	    bool isdefined = Utils.Num.getPropVal( sample.Value, out val );
	    if ( isowt && isdefined )
		val *= 2f;
	    else if ( isdefined )
		Utils.convertToUI( templ, ref val );

	    mds.Add( md );
	    vals.Add( val );
	}

	internal void convertNormalLogForTransfer( Slb.Ocean.Petrel.DomainObject.Well.WellLog log, bool ford2t=false )
	{
	    Template templ = log.WellLogVersion.Template;
	    bool isowt = ford2t && templ != null && templ.TemplateType == OwtTemplateType;
	    int sz = log.SampleCount;
	    List<float> mds = new List<float>( sz );
	    List<float> vals = new List<float>( sz );
	    string templatenm = templ.TemplateType.ToString();
	    string unsymb = Utils.getUnitSymbol( templ );
	    if ( loginfoonly_ )
	    {
		Slb.Ocean.Petrel.DomainObject.Well.WellLogSample first = log.Samples.First();
		fillMDsAndVals( first, templ, isowt, ref mds, ref vals );
		Slb.Ocean.Petrel.DomainObject.Well.WellLogSample last = log.Samples.Last();
		fillMDsAndVals( last, templ, isowt, ref mds, ref vals );
	    }
	    else
	    {
		foreach ( Slb.Ocean.Petrel.DomainObject.Well.WellLogSample sample in log.Samples )
		    fillMDsAndVals( sample, templ, isowt, ref mds, ref vals );
	    }

	    sendLogData( mds, vals, unsymb, templatenm );
	}

	internal void readTrack()
	{
	    int sz = trajectory_.TrajectoryPolylineRecordCount;
	    if ( sz == 0 )
		sz = ((IEnumerable<Slb.Ocean.Geometry.Point3>)trajectory_.TrajectoryPolyline).ToList().Count;

	    double[] idxs = new double[sz];
	    for ( int idx=0; idx<sz; idx++ )
		idxs[idx] = idx;

	    double[] xvals = new double[sz];
	    double[] yvals = new double[sz];
	    double[] zvals = new double[sz];
	    double[] mdvals = new double[sz];
	    try
	    {
		bh_.Transform( Slb.Ocean.Petrel.DomainObject.Domain.INDEX, idxs, xvals, Slb.Ocean.Petrel.DomainObject.Domain.X );
		bh_.Transform( Slb.Ocean.Petrel.DomainObject.Domain.INDEX, idxs, yvals, Slb.Ocean.Petrel.DomainObject.Domain.Y );
		bh_.Transform( Slb.Ocean.Petrel.DomainObject.Domain.INDEX, idxs, zvals, Slb.Ocean.Petrel.DomainObject.Domain.TVD_WRL );
		bh_.Transform( Slb.Ocean.Petrel.DomainObject.Domain.INDEX, idxs, mdvals, Slb.Ocean.Petrel.DomainObject.Domain.MD );
	    }
	    catch( Exception ex )
	    {
		workFailure( "Problem retrieving well track: " + ex.ToString() );
		return;
	    }

	    float reflvl = refLevel();
	    for ( int idx=0; idx<sz; idx++ )
		mdvals[idx] += reflvl;

	    Converter<double,float> tofloat = ( x ) => (float)x;
	    float[] fzvals = Array.ConvertAll( zvals, tofloat );
	    float[] fmdvals = Array.ConvertAll( mdvals, tofloat );

	    NetworkRequestPacket.RawFiller fltf = new NetworkRequestPacket.RawFiller(
			NetworkRequestPacket.RawFiller.sizeFor( sz )
		      + NetworkRequestPacket.RawFiller.sizeFor( xvals )
		      + NetworkRequestPacket.RawFiller.sizeFor( yvals )
		      + NetworkRequestPacket.RawFiller.sizeFor( fzvals )
		      + NetworkRequestPacket.RawFiller.sizeFor( fmdvals ) );
	    int pos = fltf.startPos();
	    fltf.putAt( ref pos, sz );
	    fltf.putAt( ref pos, xvals );
	    fltf.putAt( ref pos, yvals );
	    fltf.putAt( ref pos, fzvals );
	    fltf.putAt( ref pos, fmdvals );
	    fltf.get( reqid_ );

	    putEndPacket( fltf );
	}

	internal void readMarkers()
	{
	    NetworkRequestPacket.SimpleFiller stf = new NetworkRequestPacket.SimpleFiller();
	    int nrmarkers = markers_.Count;
	    for ( int idx=0; idx<nrmarkers; idx++ )
	    {
		Slb.Ocean.Petrel.DomainObject.Well.Marker mrk = markers_[idx];
		stf.add( markerName( mrk ), true );
		stf.add( (float)mrk.MD );
		Utils.Network.add( mrk.Surface == null ? Utils.getColorFor( mrk )
						       : Utils.getColorFor( mrk.Surface ), stf, false );
	    }

	    putEndPacket( stf );
	}

	internal void readD2T()
	{
	    if ( d2t_ == null )
	    {
		readCSMdl();
		return;
	    }

	    convertNormalLogForTransfer( d2t_, true );
	}

	internal void readCSMdl()
	{
	    int sz = csmdl_.SampleCount;
	    List<float> mds = new List<float>( sz );
	    List<float> twts = new List<float>( sz );
	    foreach ( Slb.Ocean.Petrel.DomainObject.Well.CheckShotSample sample in csmdl_.SortedCheckShotSamples )
	    {
		float md, twt;
		if ( obtainMDVal( sample.MD, out md ) && Utils.Num.getPropVal( (float)sample.TWT, out twt ) )
		{
		    mds.Add( md );
		    twts.Add( twt );
		}
	    }

	    sendLogData( mds, twts, "", "" );
	}
    }

    internal class WellWriteWorkPackage : WellWorkPackage
    {
	private const Slb.Ocean.Petrel.DomainObject.Well.CalculationAlgorithmType TrajectoryAlgorithm =
			(Slb.Ocean.Petrel.DomainObject.Well.CalculationAlgorithmType)2;

        protected List<Slb.Ocean.Geometry.Point3> ptset_;
        protected List<Slb.Ocean.Geometry.Point2> logvals_;
        protected string lognm_;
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
	internal List<string> mnemalias_ = new List<string>();

	internal WellWriteWorkPackage( DataAccessContext ct ) : base( ct )
	{}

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

	private static bool fitsArrays( int count, params Array[] arrs )
	{
	    return count >= 0 && arrs.All( arr => arr != null && count <= arr.Length );
	}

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
		    CreateXyzTrajectory( bh_ );
		    tr.Commit();
		}
	    }
	    else if ( actnr_ == 1 )
	    {
		logvals_ = new List<Slb.Ocean.Geometry.Point2>();

		//log only
		logsz_ = interpreter.getInt();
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

		createCSMdl();
	    }
	    else if ( actnr_ == 3 )
	    {
		//log only
		
		lognm_ = interpreter.getString();
		if (string.IsNullOrEmpty(lognm_)) lognm_ = "D2TModel";
		
		createD2T();
	    }
	    else if ( actnr_ == 4 )
	    {
		int szmrkrs = interpreter.getInt();
		float[] mrkpos = interpreter.getFloatArr();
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
	    putAckPkt(pdat.isLast(), null);
	}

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
		    samples[idx] = new Slb.Ocean.Petrel.DomainObject.Well.WellLogSample( pt.X, (float)pt.Y );
		}

		log.Samples = samples;
		tr.Commit();
	    }
	}

	protected bool writeMarker( List<string> nms, float[] dahs )
	{
	    using ( ITransaction tr = DataManager.NewTransaction() )
	    {
		WellRoot wellroot = WellRoot.Get( PetrelProject.PrimaryProject );
		tr.Lock( wellroot );
		MarkerCollection mrkcoll = wellroot.CreateMarkerCollection( bh_.Name );
		for ( int idx=0; idx<nms.Count; idx++ )
		{
		    mrkcoll.CreateFault();
		    Slb.Ocean.Petrel.DomainObject.Well.Interface intf = mrkcoll.CreateInterface();
		    ((Slb.Ocean.Petrel.DomainObject.Well.Surface)intf).Name = nms[idx];
		    mrkcoll.CreateMarker( bh_, (Slb.Ocean.Petrel.DomainObject.Well.Surface)intf, dahs[idx] );
		}

		tr.Commit();
	    }

	    return true;
	}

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
		    samples[idx] = new Slb.Ocean.Petrel.DomainObject.Well.CheckShotSample( pt.X, (double)(float)pt.Y );
		}

		checkshot_.CheckShotSamples = samples;
		tr.Commit();
	    }
	}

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
