/*
 * Serves read requests for seismic data in the Petrel project and streams the results back as
 * network packets. Initialisation chooses a path by object type and request: a cube, a 2D line, a
 * prestack data set or a wavelet. A wavelet is answered at once; the other paths install a worker
 * delegate that is called repeatedly. On its first call each worker sends an opening packet; on
 * later calls it decodes one request packet, reads the traces and writes a raw packet whose byte
 * size is computed before any value is written. The workers read state that initialisation sets up
 * (sub cube, sampling, lattice offset, prestack views), so initialisation must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Geometry;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Prestack;
using Slb.Ocean.Core;
using Slb.Ocean.Basics;

namespace galvoVan
{
internal class SeisReadWorkPackage : SeisWorkPackage
{
    /// <summary>
    /// Read-only window of the cube, set by initCubeRead and read per trace in readCubeData.
    /// </summary>
    internal ISubCube           subcube_;
    /// <summary>
    /// Requested sampling after clipping to the cube's extent; its z range is what the opening
    /// packet sends.
    /// </summary>
    internal CubeSampling       cs_;
    /// <summary>
    /// Lattice I/J of the cube origin; subtracting it turns lattice indices into cube-relative
    /// ones. It stays zero when the lattice conversion fails.
    /// </summary>
    internal Index3             cubeminijk_;
    /// <summary>
    /// Bulk trace and header views of the prestack data set, created once in initReadGather and
    /// reused for every gather request.
    /// </summary>
    internal Bulk3DReadView     psdataview_;
    internal Header3DReadView   pshdrview_;
    internal System.IO.StreamWriter wrr;
    /// <summary>
    /// Makes the first call of a worker send the opening packet instead of consuming a request
    /// packet.
    /// </summary>
    internal bool               firstpkt_ = true;

    protected override CommandType commandType() 	{ return CommandType.REA; }

    internal SeisReadWorkPackage( DataAccessContext ct )
        : base( ct )				{}

    /// <summary>
    /// seisInit must run first because it sets seistype_, and the droid must be read before any
    /// getter uses it. Cube-data requests get a worker with no further set-up; the other cube,
    /// wavelet, gather and line paths do their set-up now and return its result.
    /// </summary>
    protected override bool doInit()
    {
	if ( !seisInit() ) return false;

	if ( !getDroid( nextArg(), out droid_, true ) )
	    return false;

	if ( seistype_ == SeisType.CUBE && req_ == cube_data )
	    worker_ = new WorkPackage.Worker( getCubeData );
	else if ( seistype_ == SeisType.CUBE )
	    return initCubeRead();
	else if ( seistype_ == SeisType.WVLT )
	    return readWavelet();
	else if ( seistype_ == SeisType.PS3D )
	    return initReadGather();
	else
	    return initLineRead();

        return true;
    }

    /// <summary>
    /// Reads two integers as a skip count and a take count. For example, 10 and 5 select the traces
    /// at positions 10 to 14. Each selected trace that is not empty and not all zeros contributes
    /// its inline and crossline. The packet then carries that count, the inline and crossline
    /// arrays, the lattice crossline step and the crossline count.
    /// </summary>
    void getCubeData()
    {
	bool	last_pkt = false;
        int     inlnrs = nextArgAsInt();
        int     crlnrs = nextArgAsInt();

        // With no request packet waiting, the reply is flagged as the last packet.
        if(getNextIncomingPacket() == null) last_pkt = true;

        putMessageInLog("Fetching Cube Data");

        if (!getCube()) return;

        CubeSampling cs = new CubeSampling();
        if (!getCubeICRanges(out cs.inlrg_,out cs.crlrg_)) return;

        cs.zrg_ = getCubeZRange();

        if (cs.zrg_.size() == 0) return;

        IEnumerable<ITrace> trcs = cube_.Traces;
        string msg = "";

	Utils.Lattice.ODStdPoints odsps = Utils.Lattice.ODStdPoints.create(latt_, ref msg);
	int step = odsps.crlrg_.step_;
	int starti, startj;
	Utils.Lattice.getIJFromXY( latt_, cube_.Origin.X, cube_.Origin.Y, out starti, out startj );

        float[] trcdata = new float[cs.zrg_.size()];

        // Take(crlnrs+inlnrs).Skip(inlnrs) keeps crlnrs traces that start after the first inlnrs.
        IEnumerable<ITrace> selected_trcs = trcs.Take(crlnrs + inlnrs).Skip(inlnrs);

	int inl = 0;
	int crl = 0;
	List<int> cdpnums  = new List<int>();
	List<int> inlcdps = new List<int>();

	foreach (ITrace trc in selected_trcs.AsParallel())
        {
	    if (trc == null || trc.Length == 0) continue;

	    cube_.GetTraceData(trc.I, trc.J, trcdata);
	    IEnumerable<float> uniquevals = trcdata.Distinct();

	    // A trace whose distinct sample values are just {0} is treated as having no data and is
	    // left out.
	    if (uniquevals.Count() == 1 && uniquevals.Contains(0)) continue;

	    // Trace I/J are relative to the cube, so the origin's lattice indices are added before
	    // converting.
	    Utils.Lattice.getInlCrlFromIJ( latt_, starti+trc.I, startj+trc.J, out inl,out crl);
	    inlcdps.Add(inl);
	    cdpnums.Add(crl);
        }
	int ncol = odsps.crlrg_.size();
	int nrt = inlcdps.Count;
	// The size is summed from the same five values written below, in the same order.
	NetworkRequestPacket.RawFiller fillr =
	    new NetworkRequestPacket.RawFiller(
		NetworkRequestPacket.RawFiller.sizeFor(nrt) +
		NetworkRequestPacket.RawFiller.sizeFor(inlcdps.ToArray()) +
		NetworkRequestPacket.RawFiller.sizeFor(cdpnums.ToArray()) +
		NetworkRequestPacket.RawFiller.sizeFor(step) +
		NetworkRequestPacket.RawFiller.sizeFor(ncol) );
	int pos = fillr.startPos();
	fillr.putAt( ref pos, nrt );
	fillr.putAt( ref pos, inlcdps.ToArray() );
	fillr.putAt( ref pos, cdpnums.ToArray() );
	fillr.putAt( ref pos, step );
	fillr.putAt( ref pos, ncol );
	putPacket(fillr, last_pkt);
    }

    /// <summary>
    /// Needs the line and three step intervals of arguments. The z range is start = -FirstSampleAt
    /// and stop = start + (n-1)*rate. For example, FirstSampleAt -100, 251 samples and rate 4 give
    /// 100 to 1100 step 4.
    /// </summary>
    bool initLineRead()
    {
	putMessageInLog("Initialising Line Reading");

        if ( !getLine() || !haveParsLeft(3*StepInterval<int>.nrArgs()) )
	    return false;

	if ( !line_.SeismicLine2DCollection.IsStorageGood )
	    return workFailure( "Line was deleted from Petrel" );

	cs_ = new CubeSampling();
	cs_.zrg_.start_ = (float)(-line_.FirstSampleAt);
	cs_.zrg_.stop_ = (float)(-line_.FirstSampleAt + (line_.NumSamplesJK.J-1) * line_.SamplingRate);
	cs_.zrg_.step_ = (float)line_.SamplingRate;
	putMessageInLog( cs_ );
        worker_ = new WorkPackage.Worker( readLineData );

	return true;
    }

    /// <summary>
    /// Builds the cube's own sampling, reads the requested sampling from the arguments and clips it
    /// to the cube's. The clipped inline/crossline corners become I/J relative to the cube origin,
    /// and the K index is the nearest sample in the cube's z range. Each corner keeps a full-cube
    /// default when its lattice conversion returns an error message.
    /// </summary>
    bool initCubeRead()
    {
	putMessageInLog("Initialising Cube Reading");

        // get input: cube and sampling
        if ( !getCube() || !haveParsLeft(3*StepInterval<int>.nrArgs()) )
	    return false;
	if ( !cube_.IsStorageGood )
	    return workFailure( "Cube currently not available in Petrel" );

	CubeSampling cs = new CubeSampling();
	if (!getCubeICRanges(out cs.inlrg_,out cs.crlrg_)) return false;

	cs.zrg_ = getCubeZRange();

        // create reads from pars_ and advances curparnr_, consuming the three intervals checked
        // above.
        cs_ = CubeSampling.create( pars_, ref curparnr_ );
        cs_.limitAvailable( cs );
	putMessageInLog( cs_ );

	// find coordinate of sub cube to read
        Point3 orig = cube_.Origin;
	cubeminijk_ = new Index3(0,0,0);
	int i, j;
	if( Utils.Lattice.getIJFromXY( latt_, orig.X, orig.Y, out i, out j ) == null )
	{
	    cubeminijk_.I = i;
	    cubeminijk_.J = j;
	}

	Index3 subcubeminijk = new Index3( cubeminijk_.I, cubeminijk_.J, cubeminijk_.K );
	if( Utils.Lattice.getIJFromInlCrl( latt_, cs_.inlrg_.start_, cs_.crlrg_.start_,
		    out i, out j ) == null )
	{
	    subcubeminijk.I = (i - cubeminijk_.I);
	    subcubeminijk.J = (j - cubeminijk_.J);
	}

	// For a cube z range 0 to 1000 step 4, a requested start of 100 gives K = 25.
	subcubeminijk.K = cs.zrg_.nearestIndex( cs_.zrg_.start_ );
	Index3 cubenrijk = cube_.NumSamplesIJK;
	Index3 subcubemaxijk = new Index3( subcubeminijk.I + cubenrijk.I -1,
		 			   subcubeminijk.J + cubenrijk.J -1,
					   subcubeminijk.K + cubenrijk.K -1 );

	if( Utils.Lattice.getIJFromInlCrl( latt_, cs_.inlrg_.stop_, cs_.crlrg_.stop_, 
		    out i, out j ) == null )
	{
	    subcubemaxijk.I = (i - cubeminijk_.I);
	    subcubemaxijk.J = (j - cubeminijk_.J);
	}

	subcubemaxijk.K = cs.zrg_.nearestIndex( cs_.zrg_.stop_ );
	try {
	    subcube_ = cube_.GetSubCubeReadOnly( subcubeminijk, subcubemaxijk );
	} catch(Exception e) {
	    // No worker is installed, so nothing more is read for this request.
	    return workFailure( "Cannot get Petrel SubCube:\n" + e.ToString() );
	}

        worker_ = new WorkPackage.Worker( readCubeData );

	return true; // we seem to be good
    }

    /// <summary>
    /// Sends only the z range of cs_, not flagged as last, so the client learns the trace sampling
    /// before asking for traces.
    /// </summary>
    internal void putFirstPkt()
    {
	NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	cs_.zrg_.putTo( filler );

	putPacket( filler, false );
    }

    /// <summary>
    /// Each request packet holds an inline array and a crossline array paired by position; all
    /// pairs are converted to lattice I/J in one call, and a conversion error fails the work. Each
    /// trace is read from the sub cube's minimum to maximum K. A trace that throws is logged and
    /// skipped, and the kept traces are packed to the front so that all arrays stay aligned.
    /// </summary>
    internal void readCubeData()
    {
	putMessageInLog("Reading cube data");

	if ( firstpkt_ ) { putFirstPkt(); firstpkt_ = false; return; }

        NetworkRequestPacket pckt = getNextIncomingPacket();
	if ( pckt == null ) return;

        NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter( pckt );
	int[] inlnrs = interp.getIntArr();
	int[] crlnrs = interp.getIntArr();
	int[] iidxs, jidxs;

	string	msg = Utils.Lattice.getIJFromInlCrl( latt_,
		inlnrs, crlnrs, out iidxs, out jidxs );

	if ( msg != null ) { workFailure( msg ); return; }

	int nrtrcs = iidxs.Length;
	// Inclusive K range, so minimum K 10 and maximum K 260 give 251 samples.
	int nrsamp = subcube_.MaxIJK.K - subcube_.MinIJK.K + 1;
	float[][] trcsdata = new float[nrtrcs][];
	int[] trcinls = new int[nrtrcs];
	int[] trccrls = new int[nrtrcs];
	Index3 ijk = new Index3();

	int nrawtraces = 0;
	for( int idx=0; idx < nrtrcs; idx++ )
	{
	    ijk.I = iidxs[idx] - cubeminijk_.I;
	    ijk.J = jidxs[idx] - cubeminijk_.J;

	    float[] trcdat = new float[nrsamp];
	    try {
		for( int kidx=0; kidx < nrsamp; kidx++ )
		{
		    ijk.K = subcube_.MinIJK.K + kidx;
		    trcdat[kidx] = subcube_[ijk];
		}
	    }
	    catch (Exception e) {
		String errmsg = string.Format("{0}    {1}    {2}",ijk.I, ijk.J, ijk.K);
		putErrorMessageInLog( errmsg  );
		putErrorMessageInLog( e.ToString() );
		continue; // next trace
	    }

	    trcsdata[nrawtraces] = trcdat;
	    trcinls[nrawtraces] = inlnrs[idx];
	    trccrls[nrawtraces] = crlnrs[idx];

	    nrawtraces++;
	}
	// trcsdata keeps its full length, but only its first nrawtraces entries are written below.
	Array.Resize( ref trcinls, nrawtraces );
	Array.Resize( ref trccrls, nrawtraces );

	// Per trace there are 4 bytes of inline, 4 of crossline and 4 per sample; 3 traces of 251
	// samples need 4 + 3*1012 = 3040 bytes.
	int sizeoneavo = 8 + nrsamp*4;
	NetworkRequestPacket.RawFiller filler =
	      new NetworkRequestPacket.RawFiller( 4 + nrawtraces * sizeoneavo );
	int pos = filler.startPos();
	filler.putAt( ref pos, nrawtraces );
	filler.putAt( ref pos, trcinls );
	filler.putAt( ref pos, trccrls );

	for( int idx=0; idx < nrawtraces; idx++ )
	    filler.putAt( ref pos, trcsdata[idx] );

	// The reply's last flag mirrors that of the request packet.
	putPacket( filler, pckt.isLast() );
    }

    /// <summary>
    /// After the opening packet, each request holds two int arrays; the first is skipped and the
    /// second lists CDP numbers. Each CDP is looked up among the valid traces; CDPs that are not
    /// found and traces that fail to read are dropped. For each trace the reply carries its CDP,
    /// its shot point (sent in the offsets array), x, y and samples.
    /// </summary>
    internal void readLineData() {

	if ( firstpkt_ ) { putFirstPkt(); firstpkt_ = false; return; }

        NetworkRequestPacket pckt = getNextIncomingPacket();
	if ( pckt == null ) return;

	NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter( pckt );
	interp.getIntArr(); // don't need inl/cdps


	int[] cdps = interp.getIntArr();
	int totalnrtrcs = cdps.Length;
	int nrsamp = line_.NumSamplesJK.J; 
	int nrworkingtrcs = 0;
	    
	List<int> validtraceidxs = new List<int>( );
	SeisInfoWorkPackage.getValidTrcIdxs( line_, validtraceidxs );    
	//get actual indexes    
	int[] cdpindexes = new int[totalnrtrcs];

	for( int idx=0; idx < totalnrtrcs; idx++ )
	{
	    // -1 means no valid trace has this CDP, so that CDP is skipped.
	    int actualidx = getTraceIndex( cdps[idx], validtraceidxs );
	    if ( actualidx >= 0 )
		cdpindexes[nrworkingtrcs++] = actualidx;	
	}

	float[][]	trcsData = new float[nrworkingtrcs][];
	int[]		usedcdps = new int[nrworkingtrcs];
	float[]		offsets = new float[nrworkingtrcs];
	double[]	xcoords = new double[nrworkingtrcs];
	double[]	ycoords = new double[nrworkingtrcs];

	int nrreadtrcs = 0;
	for( int idx=0; idx<nrworkingtrcs; idx++ )
	{
	    float[] trcdat = new float[nrsamp];
	    int actualcdpindex = cdpindexes[idx];
	    ITrace trc = line_.GetTrace(actualcdpindex);
	    try {
		for( int kidx=0; kidx < nrsamp; kidx++ ) {
		    trcdat[kidx] = trc[kidx];
		}
	    }
	    catch (Exception e) {
		putErrorMessageInLog( e.ToString() );
		continue; // next trace
	    }
	    trcsData[nrreadtrcs] = trcdat;
	    usedcdps[nrreadtrcs] = (int)line_.GetCDP( actualcdpindex );
	    offsets[nrreadtrcs] = actualcdpindex < 0 ? 0
		: (float)line_.GetShotPoint( actualcdpindex );
	    Point2 trcpos = actualcdpindex < 0 ? Point2.Zero
		: line_.TracePositionAtIndex( actualcdpindex ) ;
	    xcoords[nrreadtrcs] = trcpos.X;
	    ycoords[nrreadtrcs] = trcpos.Y;
	    nrreadtrcs++;
        }
	nrworkingtrcs = nrreadtrcs;
	Array.Resize( ref usedcdps, nrworkingtrcs );
	Array.Resize( ref offsets, nrworkingtrcs );
	Array.Resize( ref xcoords, nrworkingtrcs );
	Array.Resize( ref ycoords, nrworkingtrcs );

	// Two traces of 251 samples need 4 + 2*(24+1004) = 2060 bytes; all CDPs, offsets, x and y
	// values are written as blocks before the traces.
	int sizeoneavo = 4 + 4 + 8 + 8 + nrsamp*4; //usedcdps + offsets + xcoords + ycoords + tracedata
	NetworkRequestPacket.RawFiller filler =
	      new NetworkRequestPacket.RawFiller( 4 + nrworkingtrcs * sizeoneavo );

	int pos = filler.startPos();
	filler.putAt( ref pos, nrworkingtrcs );
	filler.putAt( ref pos, usedcdps );
	filler.putAt( ref pos, offsets );
	filler.putAt( ref pos, xcoords );
	filler.putAt( ref pos, ycoords );

	for( int idx=0; idx < nrworkingtrcs; idx++ )
	    filler.putAt( ref pos, trcsData[idx] );

	putPacket( filler, pckt.isLast() );
    }


    /// <summary>
    /// Answers in a single end packet: domain type, step, reference sample, sample count and
    /// amplitudes. Afterwards the worker does nothing. The 12 + (1+n)*4 bytes cover the four header
    /// values and n amplitudes.
    /// </summary>
    internal bool readWavelet()
    {
	putMessageInLog("Reading Wavelet");
        if ( !getWavelet() )
	    return false;

	int wvltsz = wavelet_.SampleCount;
	if ( wvltsz < 1 )
	    return workFailure( "Empty Wavelet" );

	Utils.ZDomain.Type domtype = Utils.ZDomain.getType(wavelet_.Domain);
	float step = (float)wavelet_.SamplingInterval;
	// One-way-time steps are doubled so that the step is sent as two-way time.
	if( Utils.ZDomain.isOneWayTT(wavelet_.Domain) ) step *= 2;
	
	// The reference sample defaults to the middle. When SamplingStart is set it is -start/interval
	// rounded, so -0.05 and 0.002 give 25.
	int refsample = wvltsz / 2;

	if( !Double.IsNaN( wavelet_.SamplingStart ) )
		refsample = Utils.Num.NINT( (-wavelet_.SamplingStart / wavelet_.SamplingInterval ) );
	
	NetworkRequestPacket.RawFiller filler =
	    new NetworkRequestPacket.RawFiller( 12 + (1+wavelet_.SampleCount) * sizeof(float) );

	int pos = filler.startPos();
	filler.putAt( ref pos, (int)domtype );
	filler.putAt( ref pos, step );
	filler.putAt( ref pos, refsample );
	filler.putAt( ref pos, wvltsz );

	foreach ( float val in wavelet_.Amplitudes )
	    filler.putAt( ref pos, val );

	putEndPacket( filler );
	worker_ = new WorkPackage.Worker( noWork );

	return true;
    }

    bool initReadGather()
    {
	putMessageInLog("Initialising Gather Reading");
        // Only the data set is fetched here; BulkAccess may throw, and that failure ends the work.
        if ( (psds_ = this.getObjForDroid<PrestackDataSet>( droid_ )) == null)
	    return false;


	BulkAccess3D bulkaccess;
	try{ bulkaccess = psds_.BulkAccess; }
	catch( Exception e )
	{ return workFailure( e.ToString() ); }

	if( bulkaccess == null )
	    return workFailure( "No bulk access to data store available" );

	List<HeaderType> hdrtypes = new List<HeaderType>();
	hdrtypes.Add( WellKnownHeaderTypes.DistanceSourceReceiver );
	hdrtypes.Add( WellKnownHeaderTypes.Azimuth );

	psdataview_ = bulkaccess.GetBulkView();
	pshdrview_ = bulkaccess.GetHeaderView( hdrtypes );

	worker_ = new WorkPackage.Worker( readGather );

	return true;
    }

    /// <summary>
    /// The first call only acknowledges. Each request packet gives a gather position as two
    /// doubles. An undefined coordinate, a missing gather, an invalid position or an exception
    /// produces a 16-byte reply holding only 1e30 twice.
    /// </summary>
    void readGather()
    {
	putMessageInLog("Reading Gather");

	if ( firstpkt_ ) { putAckPkt(false); firstpkt_ = false; return; }

        NetworkRequestPacket pckt = getNextIncomingPacket();
	if ( pckt == null ) return;

        NetworkRequestPacket.Interpreter interp =
	    new NetworkRequestPacket.Interpreter( pckt );
	double gatherx = interp.getDouble();
	double gathery = interp.getDouble();

	Point2 gatherpos = new Point2( gatherx, gathery );
	int gatherindex = -1;
	if ( !Utils.Num.isUdf(gatherx) && !Utils.Num.isUdf(gathery) )
	{
	    try
	    {
		Gather gather = psds_.GatherAtPosition( gatherpos );
		if ( gather != null )
		{
		    gatherindex = gather.GatherIndex;
		    if ( gather.PositionIsValid )
			gatherpos = gather.Position;
		    else
			gatherindex = -1;
		}
	    }
	    catch (Exception e)
	    {
		putErrorMessageInLog( e.ToString() );
		gatherindex = -1;
	    }
	}

	NetworkRequestPacket.RawFiller filler;
	if ( gatherindex < 0 )
	{
	    filler = new NetworkRequestPacket.RawFiller( 16 );
	    int pos = filler.startPos();
	    filler.putAt( ref pos, 1e30 );
	    filler.putAt( ref pos, 1e30 );
	}
	else
	{
	    float firstsampleat = psds_.FirstSampleAt;
	    float samplingrate = psds_.SamplingRate;
	    int nrtrcs = psdataview_.SizeJ;
	    int nrsamp = psdataview_.SizeK;

	    // The 32 header bytes are x and y (16), first sample and rate (8), and the trace and
	    // sample counts (8). 60 traces of 500 samples need 32 + 60*502*4 = 120512 bytes.
	    filler = new NetworkRequestPacket.RawFiller( 32 + nrtrcs * (2+nrsamp) * 4 );
	    int pos = filler.startPos();
	    filler.putAt( ref pos, gatherpos.X );
	    filler.putAt( ref pos, gatherpos.Y );
	    filler.putAt( ref pos, firstsampleat );
	    filler.putAt( ref pos, samplingrate );
	    filler.putAt( ref pos, nrtrcs );
	    filler.putAt( ref pos, nrsamp );

	    float[] tracedata = new float[nrsamp];
	    for( int tridx=0; tridx<nrtrcs; tridx++ )
	    {
		// x and y hold header columns 0 and 1, which are source-receiver distance and azimuth in
		// the order initReadGather added them; NaN is sent as 0.
		double x = pshdrview_[gatherindex,tridx,0];
		if( double.IsNaN(x) ) x = 0;
		double y = pshdrview_[gatherindex,tridx,1];
		if( double.IsNaN(y) ) y = 0;

		try { psdataview_.GetTrace(gatherindex,tridx,tracedata); }
		catch (Exception e)
		{
		    putErrorMessageInLog( e.ToString() );
		    // A failed read sends a zeroed trace instead of dropping it, so the trace count
		    // already written stays true.
		    Array.Clear( tracedata, 0, nrsamp );
		}

		filler.putAt( ref pos, (float) x );
		filler.putAt( ref pos, (float) y );
		filler.putAt( ref pos, tracedata );
	    }
	}

	putPacket( filler, pckt.isLast() );
    }

}
}
