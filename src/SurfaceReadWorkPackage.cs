/*
 * Serves read requests for surface objects over the network. doInit resolves the target droid and
 * installs a worker delegate for horizon, fault stick set, regular height field or structured
 * surface geometry, or for horizon property data. Most readers answer their first call with an
 * acknowledgement and clear firstpacket_, and only then consume incoming request packets. The two
 * horizon entry points use their second call to swap worker_ for a 3D or 2D reader chosen by the
 * type argument read earlier. Each data reply is built with RawFiller as a count followed by
 * arrays, and is flagged last exactly when the request packet was last.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Data;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;


namespace galvoVan
{
internal class SurfaceReadWorkPackage : SurfaceWorkPackage
{
    protected override CommandType commandType() { return CommandType.REA; }

    /// <summary>
    /// Set on the first packet from the optional type argument: true only when it equals hor3dstr_,
    /// so a missing or different argument selects the 2D path.
    /// </summary>
    protected bool			is3d_;
    protected int			curgeomidx_ = 0;
    /// <summary>
    /// Index of the next polyline to send in the fault stick readers; each request consumes one,
    /// and a request past the end sends no reply.
    /// </summary>
    protected int			curplindex_ = 0;
    protected List<FaultInterpretationPolyline>		faultsspolylines_;
    protected List<IPolyline3>		polylines_;

    /// <summary>
    /// readHorizonGeometry and readHorizonPropertyData clear this before swapping worker_, so the
    /// readers they install never see it true.
    /// </summary>
    protected bool			firstpacket_ = true;

    internal SurfaceReadWorkPackage( DataAccessContext ct )
	: base( ct )
    {}

    /// <summary>
    /// Order matters: surfaceInit sets surfacetype_ and, for fault interpretations, consumes the
    /// subtype argument before the droid argument is read here. The worker is chosen by req_ and,
    /// for geometry, by surfacetype_; any other combination fails through notImplWorkFailure.
    /// </summary>
    protected override bool doInit()
    {
	if ( !surfaceInit() )
	    return false;

	if ( !getDroid(nextArg(),out droid_,true) )
	    return false;

	switch ( req_ )
	{
	case geometry_arg:
	    switch ( surfacetype_ )
	    {
	    case SurfaceType.HORIZON:
		worker_ = new Worker( readHorizonGeometry );
		break;
	    case SurfaceType.FLTSS:
		// The fault object is loaded here without checking the result; fsstype_, set by
		// surfaceInit, decides which reader is installed.
		getFaultStickSetInterpretation();
		if ( isFaultStickStoredAsPoly() )
		    worker_ = new Worker( readPolylineSetFSS );
		else
		    worker_ = new Worker( readFaultStickSetGeometry );
		break;
	    case SurfaceType.RHFS:
		worker_ = new Worker( readRHFSGeometry );
		break;
	    case SurfaceType.STRSUR:
		worker_ = new Worker( readStructuredSurface );
		break;
	    default:
		return notImplWorkFailure( objtyp_ );
	    }
	    break;
	case data_arg:
	    worker_ = new Worker( readHorizonPropertyData );
	    break;
	default:
	    return notImplWorkFailure( objtyp_ );
	}

	return true;
    }

    /// <summary>
    /// Two-step entry: the first call reads the optional horizon type argument and acknowledges;
    /// the next call only replaces worker_ with the 3D or 2D reader and sends nothing itself.
    /// </summary>
    internal void readHorizonGeometry()
    {
	if ( firstpacket_ )
	{
	    string hortype = haveParsLeft(1,true) ? nextArg() : "";
	    is3d_ = hortype == hor3dstr_;
	    firstpacket_ = false;
	    putAckPkt( false, null );
	    return;
	}

	if ( is3d_ ) worker_ = new Worker( readHor3DGeometry );
	else	     worker_ = new Worker( readHor2DGeometry );
    }

    internal void readHor3DGeometry()
    {
	// The interpretation is resolved again for every request packet.
	if ( !getHorizonInterpretation3D() )
	{
	    workFailure( "Could not obtain 3D Horizon from Droid" );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	if ( req == null ) return;

	NetworkRequestPacket.Interpreter intpr
			    = new NetworkRequestPacket.Interpreter( req );
	// The request carries two parallel int arrays, inline numbers first and then crossline
	// numbers.
	int[] inls = intpr.getIntArr();
	int[] crls = intpr.getIntArr();

	SpatialLatticeInfo lattice = horinterp3d_.SpatialLattice;
	if ( lattice == null )
	{
	    workFailure( "No valid lattice available" );
	    return;
	}

	int[] inlidxs; int[] crlidxs;
	// Converts inline/crossline numbers to I/J indices of the original lattice; a non-null string
	// is an error message and aborts the request.
	string errmsg = Utils.Lattice.getIJFromInlCrl( lattice.OriginalLattice,
			    inls, crls, out inlidxs, out crlidxs );
	if ( errmsg != null )
	{
	    workFailure( errmsg );
	    return;
	}

	int sz = inlidxs.Length;
	float[] zs = new float[sz];

	IRegularHeightField field = horinterp3d_.RegularHeightField;
	if ( field == null )
	{
	    workFailure( "No valid HeightField present" );
	    return;
	}

	for ( int idx=0; idx<sz; idx++ )
	{
	    int inl = inlidxs[idx];
	    int crl = crlidxs[idx];
	    float z = (float)field[inl,crl];
	    Utils.Num.getPropVal( z, out z );
	    // Undefined values pass through unchanged, defined ones are negated, e.g. 1250 becomes
	    // -1250.
	    zs[idx] = Utils.Num.isUdf(z) ? z : -z;
	}

	NetworkRequestPacket.RawFiller filler
		= new NetworkRequestPacket.RawFiller( 4+4*sz );
	int pos = filler.startPos();
	filler.putAt( ref pos, sz );
	filler.putAt( ref pos, zs );
	putPacket( filler, req.isLast() );
    }

    internal void readRHFSGeometry()
    {
	if ( !getRegularHeightFieldSurface() )
	    return;

	if ( firstpacket_ )
	{
	    firstpacket_ = false;
	    putAckPkt( false, null );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	if ( req == null ) return;

	NetworkRequestPacket.Interpreter intpr
			    = new NetworkRequestPacket.Interpreter( req );
	int[] inls = intpr.getIntArr();
	int[] crls = intpr.getIntArr();

	int sz = inls.Length;
	double[] xs = new double[sz];
	double[] ys = new double[sz];
	float[] zs = new float[sz];

	for ( int idx=0; idx<sz; idx++ )
	{
	    IndexDouble2 idx2 = new IndexDouble2( inls[idx], crls[idx] );
	    Point2 pt = rhfsurface_.PositionAtIndex( idx2 );
	    xs[idx] = pt.X;
	    ys[idx] = pt.Y;
	    float z = (float)rhfsurface_[(int)idx2.I,(int)idx2.J];
	    Utils.Num.getPropVal( z, out z );
	    zs[idx] = Utils.Num.isUdf(z) ? z : -z;
	}

	NetworkRequestPacket.RawFiller filler
		= new NetworkRequestPacket.RawFiller( 4+2*8*sz+4*sz );
	int pos = filler.startPos();
	filler.putAt( ref pos, sz );
	filler.putAt( ref pos, xs );
	filler.putAt( ref pos, ys );
	filler.putAt( ref pos, zs );
	putPacket( filler, req.isLast() );
    }

    /// <summary>
    /// Serves points by index range: each request gives a start index and an exclusive end index.
    /// </summary>
    internal void readStructuredSurface()
    {
	if ( !getStructuredSurface() )
	    return;

	if ( firstpacket_ )
	{
	    firstpacket_ = false;
	    putAckPkt( false, null );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	if ( req == null ) return;

	NetworkRequestPacket.Interpreter intpr
			    = new NetworkRequestPacket.Interpreter( req );
	int startid = intpr.getInt();
	int endid = intpr.getInt();

    // The point collection is copied into a list on every request so it can be indexed.
    var surfacepoint = structuredsurface_.Points.ToList();

	// An end past the available points is clamped: with 300 points and a request for 100..500,
	// endid becomes 300 and 200 points are sent.
	if ( surfacepoint.Count < endid )
	    endid = surfacepoint.Count;

	int sz = endid - startid;
	double[] xs = new double[sz];
	double[] ys = new double[sz];
	float[] zs = new float[sz];

	int j = 0;
	for ( int idx=startid; idx<endid; idx++ )
	{
        var pt = surfacepoint[idx];
	    xs[j] = pt.X;
	    ys[j] = pt.Y;
	    float z = (float) pt.Z;
	    Utils.Num.getPropVal( z, out z );
	    zs[j] = Utils.Num.isUdf(z) ? z : -z;
	    j++;
	}

	NetworkRequestPacket.RawFiller filler
		= new NetworkRequestPacket.RawFiller( 4+2*8*sz+4*sz );
	int pos = filler.startPos();
	filler.putAt( ref pos, sz );
	filler.putAt( ref pos, xs );
	filler.putAt( ref pos, ys );
	filler.putAt( ref pos, zs );
	putPacket( filler, req.isLast() );
    }

    /// <summary>
    /// Each request names one 2D line. If the line or its horizon piece cannot be resolved, a plain
    /// acknowledgement is sent instead of data.
    /// </summary>
    internal void readHor2DGeometry()
    {
	if ( !getHorizonInterpretations2D() )
	{
	    workFailure( "Could not obtain 2D Horizon from Droid" );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	if ( req == null ) return;

	NetworkRequestPacket.Interpreter intpr
			    = new NetworkRequestPacket.Interpreter( req );
	string lnm = intpr.getString();


	Droid line2ddroid;
	if ( !getDroid( lnm, out line2ddroid,false ) )
	{
	    putErrorMessageInLog( "Failed to get droid" );
	    putAckPkt( false, null );
	    return;
	}

	SeismicLine2D line2d = getObjForDroid<SeismicLine2D>( line2ddroid );
	if ( line2d == null )
	{
	    putAckPkt( false, null );
	    return;
	}

	HorizonInterpretation2D horinterp = getHorizon2DFromInterpretation( line2d );
	if ( horinterp == null )
	{
	    putAckPkt( false, null );
	    return;
	}

	IEnumerable<HorizonInterpretation2DSample> allsamples = horinterp[line2d];


	int sz = allsamples.Count();
	int[] trcnrs = new int[sz];
	double[] zvals = new double[sz];

	int idx = 0;
	foreach ( HorizonInterpretation2DSample sample in allsamples )
	{
	    // Trace indices are converted to the line's CDP numbers before sending.
	    trcnrs[idx] = (int) line2d.GetCDP( sample.TraceIndex );
	    // Negated without the undefined-value check and getPropVal step used by the other readers.
	    zvals[idx] = -sample.Value;
	    idx++;
	}

	NetworkRequestPacket.RawFiller filler
		= new NetworkRequestPacket.RawFiller( 4+3*8*sz );
	int pos = filler.startPos();
	filler.putAt( ref pos, sz );
	filler.putAt( ref pos, trcnrs );
	filler.putAt( ref pos, zvals );
	putPacket( filler, req.isLast() );
    }

    /// <summary>
    /// Drains the point enumerator into x, y and z lists and sends them as one packet: a count,
    /// then the x, y and z arrays. Z is negated unless undefined; no getPropVal conversion is
    /// applied here.
    /// </summary>
    internal void putFSSPolyData( IEnumerator<Point3> line3pts, bool islast )
    {
	List<double> dipscalcxs = new List<double>();
	List<double> dipscalcys = new List<double>();
	List<double> dipscalczs = new List<double>();
	while ( line3pts.MoveNext() )
	{
	    Point3 pos = line3pts.Current;
	    dipscalcxs.Add( pos.X );
	    dipscalcys.Add( pos.Y );
	    float z = (float)pos.Z;
	    z = Utils.Num.isUdf(z) ? z : -z;
	    dipscalczs.Add( z );
	}

	int sz = dipscalcxs.Count;

	// Each part's size comes from RawFiller.sizeFor, matching the four putAt calls below.
	NetworkRequestPacket.RawFiller filler
		= new NetworkRequestPacket.RawFiller(
		    NetworkRequestPacket.RawFiller.sizeFor(sz)
		    + NetworkRequestPacket.RawFiller.sizeFor(dipscalcxs.ToArray())
		    + NetworkRequestPacket.RawFiller.sizeFor(dipscalcys.ToArray())
		    + NetworkRequestPacket.RawFiller.sizeFor(dipscalczs.ToArray()) );
	int fpos = filler.startPos();
	filler.putAt( ref fpos, sz );
	filler.putAt( ref fpos, dipscalcxs.ToArray() );
	filler.putAt( ref fpos, dipscalcys.ToArray() );
	filler.putAt( ref fpos, dipscalczs.ToArray() );
	putPacket( filler, islast );
    }

    /// <summary>
    /// Fault sticks stored as a polyline set: the first call caches the polylines and acknowledges,
    /// then each request sends the polyline at curplindex_ and advances the index.
    /// </summary>
    internal void readPolylineSetFSS()
    {
	if ( !getFaultStickSetInterpretation() )
	{
	    workFailure( "Could not obtain FaultInterpretation from Droid" );
	    return;
	}

	if ( firstpacket_ && isFaultStickStoredAsPoly() )
	{
	    polylines_ = polylineset_.Polylines.ToList();
	    firstpacket_ = false;
	    putAckPkt( false, null );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	// Running past the cached list logs the index and the count, and sends nothing.
	if ( req == null || curplindex_ >= polylines_.Count )
	{
	    putErrorMessageInLog( "Packet might be null" );
	    putErrorMessageInLog( string.Format( "Curr idx : {0}, FSS Line Count : {1}",curplindex_,polylines_.Count) );
	    return;
	}

	IEnumerator<Point3> geomenum = polylines_[curplindex_++].GetEnumerator();
	putFSSPolyData( geomenum, req.isLast() );
    }

    /// <summary>
    /// Same exchange as readPolylineSetFSS, but over the fault interpretation's polylines; an
    /// exhausted list or a null packet returns without logging.
    /// </summary>
    internal void readFaultStickSetGeometry()
    {
	if ( !getFaultStickSetInterpretation() )
	{
	    workFailure( "Could not obtain FaultInterpretation from Droid" );
	    return;
	}

	if ( firstpacket_ && !isFaultStickStoredAsPoly() )
	{
	    faultsspolylines_ = faultssinterp_.GetPolylines().ToList();
	    firstpacket_ = false;
	    putAckPkt( false, null );
	    return;
	}

	NetworkRequestPacket req = getNextIncomingPacket();
	if ( req == null || curplindex_ >= faultsspolylines_.Count )
	    return;

	Polyline3 pll = faultsspolylines_[curplindex_++].Polyline;
	putFSSPolyData( pll.GetEnumerator(), req.isLast() );
    }

    #region surface_property

    /// <summary>
    /// The first call reads the horizon type and then the property type, in that order, and
    /// acknowledges; the next call swaps in the 3D or 2D property reader.
    /// </summary>
    internal void readHorizonPropertyData()
    {
	if (firstpacket_)
	{
	    string hortype = haveParsLeft(1, true) ? nextArg() : "";
	    is3d_ = hortype == hor3dstr_;
	    surfacepropertytype_ = (SurfacePropertyType)nextArgAsInt();
	    firstpacket_ = false;
	    putAckPkt(false, null);
	    return;
	}

	if (is3d_)
		worker_ = new Worker(readHorizon3DPropertyData);
	else
	    worker_ = new Worker(readHorizon2DPropertyData);
    }

    internal void readHorizon3DPropertyData()
    {
            // The int argument is cast to the enum, so 0 selects HorizonProperty and 1
            // DictionaryProperty; any value other than HorizonProperty takes the dictionary path
            // below.
            bool isHorizonProperty = surfacepropertytype_ == SurfacePropertyType.HorizonProperty;
            if (isHorizonProperty)
            {
                if (!getHorizonProperty3D())
                {
                    workFailure("Could not obtain 3D Horizon property from Droid");
                    return;
                }
            }
            else
            {
                if (!getDictionaryHorizonProperty3D())
                {
                    workFailure("Could not obtain 3D DictionaryHorizon property from Droid");
                    return;
                }
            }

            NetworkRequestPacket req = getNextIncomingPacket();
            if (req == null) return;

            NetworkRequestPacket.Interpreter intpr
                = new NetworkRequestPacket.Interpreter(req);
            int[] inls = intpr.getIntArr();
            int[] crls = intpr.getIntArr();

            // The lattice comes from whichever property object was loaded, and indices are
            // resolved the same way as for 3D horizon geometry.
            var lattice = isHorizonProperty ? horizonprop3d_.SpatialLattice : dictionaryhorizonprop3d_.SpatialLattice;

            if (lattice == null)
            {
                workFailure("No valid lattice available");
                return;
            }

            int[] inlidxs; int[] crlidxs;
            string errmsg = Utils.Lattice.getIJFromInlCrl(lattice.OriginalLattice,
                inls, crls, out inlidxs, out crlidxs);
            if (errmsg != null)
            {
                workFailure(errmsg);
                return;
            }

            int sz = inlidxs.Length;
            var dataVal = new float[sz];

            for (int idx = 0; idx < sz; idx++)
            {
                int inl = inlidxs[idx];
                int crl = crlidxs[idx];
                var value = isHorizonProperty ? (float)horizonprop3d_[inl, crl] : (float)dictionaryhorizonprop3d_[inl,crl];
                Utils.Num.getPropVal(value, out value);
                // Property values are sent without the sign flip applied to geometry z.
                dataVal[idx] = value;
            }

            NetworkRequestPacket.RawFiller filler
                = new NetworkRequestPacket.RawFiller(4 + 4 * sz);
            int pos = filler.startPos();
            filler.putAt(ref pos, sz);
            filler.putAt(ref pos, dataVal);
            putPacket(filler, req.isLast());
    }

    internal void readHorizon2DPropertyData()
    {
        if (!getHorizonInterpretations2D())
        {
            workFailure("Could not obtain 2D Horizon from Droid");
            return;
        }

        return;
    }

    #endregion surface_property
}

} // namespace
