/*
 * Creates seismic cubes, 2D lines and wavelets in the Petrel project from request arguments, then
 * fills them from incoming network packets. doInit runs first: after seisInit it parses the
 * arguments for the seismic type, resolves the parent collection, creates the target objects in
 * transactions and sets worker_ to the matching write method. Each write method is then called
 * once per packet. Its first call only acknowledges with the new object's droid, and later calls
 * read one packet each, write its data inside a transaction and acknowledge. firstpkt_,
 * nrsamples_, nrcomps_ and the created objects are the state shared between the init and write
 * phases.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace galvoVan
{

internal class SeisWriteWorkPackage : SeisWorkPackage
{
    /// <summary>
    /// Samples per trace, taken from the z step interval at init; the writers copy at most this
    /// many values from each incoming trace.
    /// </summary>
    internal int		nrsamples_;
    /// <summary>
    /// Number of cubes created by initCubeWrite; writeCubeData writes this many components from
    /// every packet.
    /// </summary>
    internal int		nrcomps_;
    internal string		waveletname_;
    /// <summary>
    /// Optional sub-collection name. Cubes and lines look it up under coll_, while wavelets look it
    /// up at the top level of the seismic project.
    /// </summary>
    internal string		newfoldernm_;

    protected override CommandType commandType()
    {
	return CommandType.WRI;
    }

    /// <summary>
    /// The first worker call only sends the droid acknowledgement and reads no packet, so the
    /// client learns the object's identity before it sends data.
    /// </summary>
    internal	bool	firstpkt_	= true;

    internal SeisWriteWorkPackage( DataAccessContext ct )
	: base( ct )
    { }

    protected override bool doInit()
    {
	if ( !seisInit() )
	    return false;

	// Any other seismic type falls through to notImplWorkFailure.
	if ( seistype_ == SeisType.CUBE )
	    return initCubeWrite();
	else if ( seistype_ == SeisType.LINE )
	    return initLineWrite();
	else if ( seistype_ == SeisType.WVLT )
	    return initWaveletWrite();

	return notImplWorkFailure( req_, objtyp_ );
    }


    /// <summary>
    /// Returns coll_ when no folder name was given. Otherwise it returns the first direct child
    /// collection with that exact name, or creates one under coll_, so repeated requests reuse the
    /// same folder.
    /// </summary>
    SeismicCollection getSeismicCollectionForStorage()
    {
	if ( string.IsNullOrEmpty(newfoldernm_) )
	    return coll_;

	foreach ( SeismicCollection folder in coll_.SeismicCollections )
	{
	    if ( folder.Name == newfoldernm_ )
		return folder;
	}

	return coll_.CreateSeismicCollection( newfoldernm_ );
    }


    bool initCubeWrite()
    {
	// This is only a minimum count for the fixed arguments. The component names and the optional
	// parent are read after it.
	int nrextraargs = nrLattArgs() + 1
			    + StepInterval<float>.nrArgs() + 1;
	if ( !haveParsLeft(nrextraargs,true) )
	    return false;

	Utils.Lattice.ODStdPoints curlatt = getLatticeDataFromArgs();
	Domain dom = Utils.ZDomain.getDomain( nextArg() );
	newfoldernm_ = nextArg();
	// create advances curparnr_ by reference, so nextArgAsInt below reads the argument that
	// follows the interval.
	FloatStepInterval zsi = FloatStepInterval.create( pars_, ref curparnr_ );
	nrcomps_ = nextArgAsInt();

	List<string> cubenms = new List<string>();
	for ( int idx=0; idx<nrcomps_; idx++ )
	    cubenms.Add( nextArg() );

	bool parissurvey;
	// getParent sets coll_ and latt_. lattOK then requires the lattice sent in the arguments to
	// agree with latt_.
	if ( !getParent(false,out parissurvey) || !lattOK(curlatt,latt_,"cube") )
	    return false;

	// startz is converted for Petrel by the domain helper, while the sample count comes from zsi
	// itself.
	float startz = Utils.ZDomain.getPetrelStartZ( dom, zsi );
	nrsamples_ = zsi.size();

	outcubes_ = new List<SeismicCube>();
	Template coltemplate = PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault;
	try
	{
	    for ( int cidx=0; cidx<nrcomps_; cidx++ )
	    {
		// Each component gets its own transaction. If a later component fails, the cubes committed
		// before it remain in the project.
		using ( var transaction = DataManager.NewTransaction() )
		{
		    // coll_ is locked before the folder lookup because getSeismicCollectionForStorage may
		    // create a child collection under it.
		    transaction.Lock( coll_ );
		    SeismicCollection curcollection = getSeismicCollectionForStorage();
		    transaction.Lock( curcollection );

		    Type valuetype = typeof( float );
		    Range1<double> valrg = new Range1<double>( double.MinValue, double.MaxValue );
		    if ( !parissurvey )
		    {
			// The parent was a cube, so the new cube is created from that cube's geometry rather
			// than from a lattice and z range.
			if ( !curcollection.CanCreateSeismicCube(cube_) )
			    return workFailure( "Unable to add the new cube to the chosen one" );

			currcube_ = curcollection.CreateSeismicCube(cube_, valuetype, coltemplate, valrg );
		    }
		    else
		    {
			if ( !curcollection.CanCreateSeismicCube(coll_.SpatialLattice, zsi.start_, zsi.size(), zsi.step_) )
			    return workFailure( "Unable to create the cube in this collection" );

			currcube_ = curcollection.CreateSeismicCube(coll_.SpatialLattice, startz, nrsamples_, zsi.step_, valuetype, dom, coltemplate,valrg);
		    }

		    currcube_.Name = cubenms[cidx];
		    currcube_.Comments = standard_comment;
		    transaction.Commit();
		    // outcubes_ keeps the order of cubenms, and writeCubeData relies on this order to
		    // match packet components to cubes.
		    outcubes_.Add( currcube_ );
		}

	    }
	}
	catch ( Exception e )
	{
	    return workFailure( "Error during cube creation:\n" + e.ToString() );
	}

	worker_ = new Worker( writeCubeData );
	return true;
    }


    bool initLineWrite()
    {
	// Minimum fixed arguments: domain, folder name, three step intervals and line name. The point
	// count and the point triplets are checked later.
	int nrextraargs = 1 + 3 * StepInterval<int>.nrArgs() + 1;
	if ( !haveParsLeft(nrextraargs,true) )
	    return false;

	Domain dom = Utils.ZDomain.getDomain( nextArg() );
	newfoldernm_ = nextArg();
	// The trace and line ranges are parsed in order so that the argument cursor reaches the z
	// interval and line name.
	IntStepInterval trcrg = IntStepInterval.create( pars_, ref curparnr_ );
	IntStepInterval lrg = IntStepInterval.create( pars_, ref curparnr_ );
	FloatStepInterval zsi = FloatStepInterval.create( pars_, ref curparnr_ );
	float startz = Utils.ZDomain.getPetrelStartZ( dom, zsi );
	nrsamples_ = zsi.size();
	string linenm = nextArg();

	bool parissurvey;
	if ( !getParent(true,out parissurvey) )
	    return false;

	// A point count of zero ends init with false. Each point needs three arguments: trace number,
	// x and y.
	int nrpts = nextArgAsInt();
	if ( nrpts == 0 || !haveParsLeft(3*nrpts,true) )
	    return false;

	List<Point2> coords = new List<Point2>();
	List<float> trcnrs = new List<float>();
	List<float> linenrs = new List<float>();
	// Data dimensions for the new line: one trace per point, each with nrsamples_ samples.
	Index2 imp = new Index2( nrpts, nrsamples_ );
	for ( int ipt=0; ipt<nrpts; ipt++ )
	{
	     int trcnr = nextArgAsInt();
	     double xcoord = nextArgAsDouble();
	     double ycoord = nextArgAsDouble();
	     Point2 pt = new Point2( xcoord, ycoord );
	     coords.Add( pt );
	     trcnrs.Add( trcnr );
	     // The trace number is also added to linenrs, so both numbering lists passed to the line
	     // creation hold the same values.
	     linenrs.Add( trcnr );
	}

	Polyline2 polyline = new Polyline2( coords );
	Template coltemplate = PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault;

	try
	{
	    using ( var transaction = DataManager.NewTransaction() )
	    {
		transaction.Lock( coll_ );
		SeismicCollection curcollection = getSeismicCollectionForStorage();
		transaction.Lock( curcollection );

		Range1<double> valrg = new Range1<double>( -1e39, 1e39 );
		Type valuetype = typeof( float );
		if ( !curcollection.CanCreateSeismicLine2DCollection() )
		    return workFailure( "Unable to create the line in this collection" );

		lset_ = curcollection.CreateSeismicLine2DCollection( linenm, polyline, linenrs, trcnrs, imp, startz, zsi.step_, valuetype, dom, coltemplate, valrg );
		// The created set is expected to hold the new line, and its first element becomes line_,
		// the target of writeLineData.
		IEnumerator<SeismicLine2D> enumerator = lset_.GetEnumerator();
		if ( enumerator.MoveNext() )
		    line_ = enumerator.Current;
		else
		    return workFailure( "Error during line creation:\n" );

		lset_.Comments = standard_comment;
		transaction.Commit();
	    }
	}
	catch ( Exception e )
	{
	    putErrorMessageInLog( string.Format("Line name : {0}, Coords size : {1}",polyline.ToString(),coords.Count ) );
	    return workFailure( "Error during line creation:\n" + e.ToString() );
	}

	worker_ = new Worker( writeLineData );
	return true;
    }


    /// <summary>
    /// Unlike getSeismicCollectionForStorage, this searches the seismic project's top-level
    /// collections and creates the folder there when no name matches.
    /// </summary>
    SeismicCollection getSeismicCollectionForWaveletStorage()
    {
	foreach ( SeismicCollection folder in seisproj_.SeismicCollections )
	{
	    if ( folder.Name == newfoldernm_ )
		return folder;
	}

	return seisproj_.CreateSeismicCollection( newfoldernm_ );
    }


    bool initWaveletWrite()
    {
	// The worker is set before any early return, so the overwrite path and the create path both
	// write through writeWaveletData.
	worker_ = new Worker( writeWaveletData );

	// Overwrite mode: the next argument identifies an existing wavelet, which getWavelet resolves
	// instead of creating a new one.
	if ( req_ == overwrite_arg )
	{
	    if ( !getDroid( nextArg(), out droid_, true ) )
		return false;

	    return getWavelet();
	}

	waveletname_ = nextArg();
	if ( string.IsNullOrWhiteSpace(waveletname_) )
	    return workFailure( "Empty name provided for new Wavelet" );

	newfoldernm_ = nextArg();
	using ( var transaction = DataManager.NewTransaction() )
	{
	    transaction.Lock( seisproj_ );
	    // A blank folder name creates the wavelet directly in the seismic project. Otherwise it
	    // goes into the named top-level collection, which is created if missing.
	    if ( string.IsNullOrWhiteSpace(newfoldernm_) )
	    {
		wavelet_ = seisproj_.CreateWavelet( waveletname_ );
		if ( wavelet_ == null )
		    return workFailure( "Cannot create a wavelet in the Seismic Project" );

		wavelet_.Comments = standard_comment;
	    }
	    else
	    {
		SeismicCollection curcollection = getSeismicCollectionForWaveletStorage();
		wavelet_ = curcollection.CreateWavelet( waveletname_ );
		if ( wavelet_ == null )
		    return workFailure( "Cannot create a wavelet in the Seismic Project" );

		wavelet_.Comments = standard_comment;
	    }

	    transaction.Commit();
	}

	return true;
    }


    /// <summary>
    /// Resolves coll_ from an optional parent argument and then sets the lattice. parentiscoll
    /// stays true unless the parent is a line collection (2D) or a cube (3D). In those cases the
    /// caller builds the new object from that parent.
    /// </summary>
    protected bool getParent( bool for2d, out bool parentiscoll )
    {
	parentiscoll = true;

	string parentnm = null;
	if ( haveParsLeft(1,false) )
	    parentnm = nextArg();

	Droid droid;
	// When the argument is absent or does not resolve, the first project collection whose 2D-line
	// capability equals for2d is used. For example, for2d true picks the first collection that can
	// create 2D line collections.
	if ( !getDroid(parentnm,out droid,false) )
	{
	    if ( seisproj_.SeismicCollectionCount < 1 )
		return workFailure( "Please create a Seismic Collection In Petrel" );

	    foreach ( SeismicCollection curcoll in seisproj_.SeismicCollections )
	    {
		bool iscolcoll = curcoll.CanCreateSeismicLine2DCollection();
		if ( for2d == iscolcoll )
		{
		    coll_ = curcoll;
		    break;
		}
	    }

	    if ( coll_ == null )
		return workFailure( "Cannot find any " + (for2d ? "2D" : "3D") + " Seismic Collection in the project." );

	    setLattice();
	    return true;
	}

	IIdentifiable parobj = getIIdentifiable( droid );
	if ( parobj == null )
	    return false;

	// The resolved object may be a collection itself. If not, its owning collection becomes coll_.
	coll_ = parobj as SeismicCollection;
	if ( coll_ == null )
	{
	    if ( for2d )
	    {
		lset_ = parobj as SeismicLine2DCollection;
		if ( lset_ == null )
		    return workFailure( "Specified new line's parent is a " + parobj.GetType().ToString() );

		parentiscoll = false;
		coll_ = lset_.SeismicCollection;
	    }
	    else
	    {
		cube_ = parobj as SeismicCube;
		if ( cube_ == null )
		    return workFailure( "Specified new cube's parent is a " + parobj.GetType().ToString() );

		parentiscoll = false;
		coll_ = cube_.SeismicCollection;
	    }
	}

	// setLattice runs only after coll_ is known on every successful path.
	setLattice();
	return true;
    }


    internal void writeCubeData()
    {
	if ( firstpkt_ )
	{
	    putAckPkt( false, currcube_.Droid.ToString() );
	    firstpkt_ = false;
	    return;
	}

	NetworkRequestPacket inpkt = getNextIncomingPacket();
	if ( inpkt == null )
	    return;

	NetworkRequestPacket.Interpreter npi = new NetworkRequestPacket.Interpreter( inpkt );
	bool islast = inpkt.isLast();
	int[] trcnrs;
	int[] linenrs;
	// The packet's positions are converted to lattice trace and line indices. npos is how many
	// traces follow per component.
	int npos = Utils.Lattice.getIJsFromPacket( latt_, npi, out trcnrs, out linenrs );
	if ( npos > 0 )
	{
	    // Trace arrays are read inside the component loop, so a packet must carry npos traces for
	    // component 0, then npos for component 1, and so on.
	    for ( int cubeidx=0; cubeidx<nrcomps_; cubeidx++ )
	    {
		currcube_ = outcubes_[cubeidx];
		int starti, startj;
		// Converting the cube origin to lattice indices turns absolute indices into cube-relative
		// ones, e.g. trace index 105 with starti 100 becomes 5.
		Utils.Lattice.getIJFromXY( latt_, currcube_.Origin.X, currcube_.Origin.Y, out starti, out startj );
		using ( var transaction = DataManager.NewTransaction() )
		{
		    transaction.Lock( currcube_ );
		    for ( int idx=0; idx<npos; idx++ )
		    {
			// The array is read before the null checks, so a missing target trace still consumes
			// its data and later traces stay aligned.
			float[] trc = npi.getFloatArr();
			ITrace tmptrc = currcube_.GetTrace( trcnrs[idx]-starti, linenrs[idx]-startj );
			if ( tmptrc == null )
			    putErrorMessageInLog( "Trace is null" );
			else if ( trc != null )
			{
			    // Longer incoming traces are truncated to nrsamples_. Shorter ones leave the
			    // remaining samples unchanged.
			    int nrsamps = Math.Min( nrsamples_, trc.Length );
			    for ( int smpidx=0; smpidx<nrsamps; smpidx++ )
			    {
				float val = trc[smpidx];
				// Undefined sample values are stored as 0.
				if ( Utils.Num.isUdf(val) )
				    val = 0;

				tmptrc[smpidx] = val;
			    }
			}
		    }

		    transaction.Commit();
		}
	    }
	}

	// If no packet is available, the method returns without an acknowledgement. Otherwise it acks,
	// passing islast so the exchange can end.
	putAckPkt( islast );
    }


    internal void writeLineData()
    {
	if ( firstpkt_ )
	{
	    putAckPkt( false, line_.Droid.ToString() );
	    firstpkt_ = false;
	    return;
	}

	// Valid trace locations of the line are recomputed on every call, before the packet is read.
	List<int> validlocs = new List<int>();
	SeisInfoWorkPackage.getValidTrcIdxs( line_, validlocs );
	NetworkRequestPacket inpkt = getNextIncomingPacket();
	if ( inpkt == null )
	    return;

	NetworkRequestPacket.Interpreter npi = new NetworkRequestPacket.Interpreter( inpkt );
	bool islast = inpkt.isLast();
	// The first integer array is read and discarded. The second holds the numbers that
	// getTraceIndex matches against validlocs.
	npi.getIntArr();
	int[] linenrs = npi.getIntArr();
	int npos = linenrs.Length;
	if ( npos > 0 )
	{
	    using ( var transaction = DataManager.NewTransaction() )
	    {
		transaction.Lock( line_ );

		for ( int idx=0; idx<npos; idx++ )
		{
		    // Read before the index lookup so that unmatched traces still consume their samples.
		    float[] trc = npi.getFloatArr();
		    int idxval = getTraceIndex(linenrs[idx],validlocs);
		    // A negative index means the number has no valid trace on the line, and the data is
		    // dropped.
		    if ( idxval >= 0 )
		    {
			ITrace tmptrc = line_.GetTrace( idxval );
			if ( tmptrc == null )
			    putErrorMessageInLog( "Trace in null" );
			else if ( trc != null )
			{
			    int nrsamps = Math.Min( nrsamples_, trc.Length );
			    for ( int smpidx=0; smpidx<nrsamps; smpidx++ )
			    {
				float val = trc[smpidx];
				if ( Utils.Num.isUdf(val) )
				    val = 0;

				tmptrc[smpidx] = val;
			    }
			}
		    }
		}

		transaction.Commit();
	    }
	}

	putAckPkt( islast );
    }


    /// <summary>
    /// Pads the samples to a power of two of at least 4, centring the input and shifting cidx by
    /// the same offset. For example, 5 samples give nrout 8 and newstart 1, so the data lands in
    /// slots 1 to 5 and cidx 2 becomes 3. Inputs of 2 or fewer samples are returned unpadded.
    /// </summary>
    protected double[] getPetrelReadyWaveletSamples( float[] inpsamps,
							ref int cidx )
    {
	int nrin = inpsamps.Length;
	int nrout = nrin;
	int newstart = 0;
	if ( nrin > 2 )
	{
	    nrout = 4;
	    while ( nrout < nrin )
		nrout *= 2;

	    newstart = (nrout-nrin) / 2;
	}

	int lastpos = newstart + nrin - 1;
	double[] ans = new double[nrout];
	for ( int ia=0; ia<nrout; ia++ )
	{
	    float val = 0;
	    if ( ia >= newstart && ia <= lastpos )
		val = inpsamps[ia - newstart];

	    ans[ia] = val;
	}

	cidx = cidx + newstart;
	return ans;
    }


    internal void writeWaveletData()
    {
	if ( firstpkt_ )
	{
	    putAckPkt( false, wavelet_.Droid.ToString() );
	    firstpkt_ = false;
	    return;
	}

	NetworkRequestPacket inpkt = getNextIncomingPacket();
	if ( inpkt == null )
	    return;

	NetworkRequestPacket.Interpreter npi = new NetworkRequestPacket.Interpreter( inpkt );
	// A leading value other than 0 rejects the packet without any acknowledgement.
	if ( npi.getInt() != 0 )
	{
	    workFailure( "Can only write time wavelets" );
	    return;
	}

	float samplrate = npi.getFloat();
	// cidx is the sample index of time zero in the incoming amplitudes.
	int cidx = npi.getInt();
	float[] inpampls = npi.getFloatArr();

	double[] newampls = getPetrelReadyWaveletSamples( inpampls, ref cidx );
	using (ITransaction transaction = DataManager.NewTransaction())
	{
	    transaction.Lock(wavelet_);
	    wavelet_.Amplitudes = newampls;
	    wavelet_.SamplingInterval = samplrate;
	    // Places the cidx sample at time zero, e.g. cidx 3 at interval 0.004 gives a start of
	    // -0.012.
	    wavelet_.SamplingStart = -cidx * samplrate;
	    wavelet_.Domain = Domain.ELEVATION_TIME;
	    transaction.Commit();
	}

	// A wavelet is written from one data packet, so the acknowledgement is always final.
	putAckPkt( true );
    }
}

} // namespace galvoVan
