/*
 * Serves read requests for one well's data. doInit checks the well, reads its droid from the first
 * argument and runs an init step chosen by request type. That step validates what will be read and
 * sets worker_ to the matching reader: track, log, depth-time relation, checkshot or markers. The
 * reader gathers samples and converts them to floats: undefined values become 1e30, one-way times
 * are doubled and log values go to display units. It then sends them as the request's end packet.
 * Logs, depth-time relations and checkshots share sendLogData; track and markers build their own
 * packets.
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
    internal class WellReadWorkPackage : WellWorkPackage
    { 
	/// <summary>
	/// Depth-time logs whose template has this type hold one-way times; they are doubled when read
	/// for a depth-time transfer.
	/// </summary>
	private const Slb.Ocean.Petrel.DomainObject.Basics.TemplateType OwtTemplateType =
			Slb.Ocean.Petrel.DomainObject.Basics.TemplateType.TimeOneWay;

	/// <summary>
	/// Set by a 'NeedInfoOnly' argument: only the first and last samples are gathered, and ranges
	/// are sent instead of all samples.
	/// </summary>
	internal bool loginfoonly_;
	/// <summary>
	/// A depth-time read uses one of these two: d2t_ when the active relation has at least two
	/// samples, csmdl_ otherwise.
	/// </summary>
	internal Slb.Ocean.Petrel.DomainObject.Well.WellLog d2t_;
	internal Slb.Ocean.Petrel.DomainObject.Well.CheckShot csmdl_;
	internal List<Slb.Ocean.Petrel.DomainObject.Well.Marker> markers_;

        protected override CommandType commandType() { return CommandType.REA; }

	internal bool firstpkt_ = true;
	
	internal WellReadWorkPackage( DataAccessContext ct ) : base( ct )
	{}

	/// <summary>
	/// Argument order: the well's droid first, then whatever the chosen init step reads; an unknown
	/// request type fails as not implemented.
	/// </summary>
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

	/// <summary>
	/// Rejects NaN and anything below -1e-5; zero and tiny negatives become 0. Example: -3e-6 gives
	/// 0 and true, -0.01 gives false, and 123.4 gives 123.4.
	/// </summary>
	protected bool obtainMDVal( double mdin, out float md )
	{
	    md = 0;

	    if ( double.IsNaN(mdin) || mdin < -1e-5 )
		return false;

	    if ( mdin > 0 )
		md = (float)mdin;

	    return true;
	}

	/// <summary>
	/// Dispatches on the log type that getLogAndType found; any other type sends nothing.
	/// </summary>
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
	    // Fails only when the trajectory has fewer than two records and its polyline has no
	    // points.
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

	    // nextArg consumes the argument, so it is used up whether or not it is the info-only flag.
	    if ( nextArg().ToString() == "NeedInfoOnly" )
		loginfoonly_ = true;

	    // Empty logs are refused here, because the readers and sendLogData index the first and
	    // last samples.
	    if ( wllog_ != null && wllog_.SampleCount < 1 )
		return workFailure( wllog_.Name + " is empty." );

	    if ( dicwllog_ != null && dicwllog_.SampleCount < 1 )
		return workFailure( dicwllog_.Name + " is empty." );

	    worker_ = readLog;

	    return true;
	}

	internal bool initMarkerRead()
	{
	    // Arguments: the marker count, then one droid per marker; a droid that getDroid rejects is
	    // skipped, so the list can be shorter than the count.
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

	    // Prefers the borehole's active time-depth relation; one with fewer than two samples is
	    // dropped in favour of the active checkshot.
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
		// Without an active checkshot, falls back to the borehole's first checkshot, if it has
		// any.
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
	    // Aliases come from Petrel's channel codes for the template name; a blank name gives an
	    // empty set.
	    HashSet<string> aliases = string.IsNullOrWhiteSpace( templatenm )
				    ? new HashSet<string>()
				    : Utils.getPossibleAliases( templatenm );
	    NetworkRequestPacket.SimpleFiller stf = new NetworkRequestPacket.SimpleFiller();
	    int sz = mds.Count;
	    // Layout: either the MD range from the first to the last gathered sample plus the value
	    // range, or the count, all MDs and all values. Both then end with the unit symbol and the
	    // aliases.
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
	    // Undefined values stay 1e30 and are not doubled; dictionary values get no unit
	    // conversion.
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
	    // In info-only mode only the first and last samples are passed, so mds holds at most two
	    // entries for sendLogData's range.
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

	    // Dictionary logs go out with no unit symbol and no aliases.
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
	    // One-way times are doubled and not converted; other defined values go to the template's
	    // display unit. Example: a one-way time of 0.5 is sent as 1.0.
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
	    // The template type's name is what sendLogData looks aliases up by.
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
	    // Falls back to counting the polyline's points when the trajectory reports no records.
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
		// Indexes 0 to sz-1 along the borehole are transformed into X, Y, TVD_WRL and MD, each
		// into its own array; any exception ends the read with a failure and no data packet.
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

	    // Every MD is shifted by the same refLevel() value before sending.
	    float reflvl = refLevel();
	    for ( int idx=0; idx<sz; idx++ )
		mdvals[idx] += reflvl;

	    Converter<double,float> tofloat = ( x ) => (float)x;
	    float[] fzvals = Array.ConvertAll( zvals, tofloat );
	    float[] fmdvals = Array.ConvertAll( mdvals, tofloat );

	    // The raw buffer is sized from exactly what is written next: the count, X and Y as
	    // doubles, then Z and MD as floats; the putAt calls must follow that same order.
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
		// Per marker: name, MD as float, then RGB without transparency, taken from the marker's
		// surface when it has one, else from the marker itself.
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

	    // Passing ford2t as true makes relations with a one-way-time template be sent as two-way
	    // times.
	    convertNormalLogForTransfer( d2t_, true );
	}

	internal void readCSMdl()
	{
	    int sz = csmdl_.SampleCount;
	    List<float> mds = new List<float>( sz );
	    List<float> twts = new List<float>( sz );
	    // Samples come from SortedCheckShotSamples; a sample is kept only when both its MD and its
	    // TWT are defined. TWT values are sent with no unit conversion and no aliases.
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
}
