/*
 * Answers seismic information requests by choosing, in doInit, one worker method from the request
 * argument and the seismic type, and storing it in worker_. List workers build a TreeInfo
 * hierarchy, starting with the project's seismic and survey collections, then walk it recursively
 * to add line sets, cubes or lines. Info and geometry workers fill a network packet with fields in
 * a fixed order for the receiver to read back. Each worker ends by sending its result through
 * putEndPacket. doInit must run before the worker, because it sets want2d_, wvltdpthpol_ and
 * droid_, which the workers read.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Core;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Prestack;
using Slb.Ocean.Petrel.DomainObject.Well;

using static galvoVan.Utils;

namespace galvoVan
{

internal class SeisInfoWorkPackage : SeisWorkPackage
{
	protected override CommandType	commandType()	   { return CommandType.INF; }

	/// <summary>
	/// Set in doInit. When true, the collection tree keeps only collections that hold 2D line sets
	/// somewhere below them; when false, it drops every 2D collection.
	/// </summary>
	private bool		want2d_		= false;
	/// <summary>
	/// Wavelet filter read by isValidWavelet: -1 keeps only non-depth wavelets, 0 keeps all, 1
	/// keeps only depth wavelets.
	/// </summary>
	private int		wvltdpthpol_	= -1;
	/// <summary>
	/// Request string that selects getCollection2DInfo, whatever the seismic type.
	/// </summary>
	private string		info2d_arg	= "Info2D";

	internal SeisInfoWorkPackage ( DataAccessContext ct )	: base(ct)
	{ }


	/// <summary>
	/// Returns false as soon as seisInit or getDroid fails, or the request and type pair has no
	/// worker; arguments are taken with nextArg in the order the request supplies them.
	/// </summary>
	protected override bool doInit()
	{
	    if ( !seisInit() )
		return false;

	    if ( req_ == list_arg )
	    {
		// Line and line-set lists are built on top of the collection tree, so they need the 2D
		// branches kept; cube, prestack and wavelet lists keep the non-2D branches.
		want2d_ = (seistype_ == SeisType.LINE || seistype_ == SeisType.LSET);

		switch ( seistype_ )
		{
		    case SeisType.COLL:
				// A collection list becomes 2D only when the next argument is exactly "2D";
				// anything else lists the non-2D collections.
				want2d_ = nextArg()=="2D";
				worker_ = getCollectionList; break;
		    case SeisType.CUBE: worker_ = getCubeList; break;
		    case SeisType.LINE: worker_ = getLineList; break;
		    case SeisType.LSET: worker_ = getLineSetList; break;
		    case SeisType.PS3D: worker_ = getPS3DList; break;
		    case SeisType.WVLT:
		    {
			string arg = nextArg();
			// Any argument other than "Depth" or "All" leaves the policy at its initial -1, so
			// only non-depth wavelets are listed.
			if ( arg=="Depth" ) wvltdpthpol_ = 1;
			if ( arg=="All" ) wvltdpthpol_ = 0;
			worker_ = getWaveletList;
		    } break;
		    default:	return notImplWorkFailure(req_,objtyp_);
		}
	    }

	    else if ( req_ == info_arg || req_ == geometry_arg )
	    {
		if ( !getDroid(nextArg(),out droid_,true) ) return false;

		switch ( seistype_ )
		{
		    case SeisType.COLL: worker_ = getCollectionInfo; break;
		    case SeisType.CUBE: worker_ = getCubeInfo; break;
		    case SeisType.LINE: worker_ = getLineInfo; break;
		    case SeisType.LSET: worker_ = getLineSetInfo; break;
		    case SeisType.PS3D:
			// Only prestack data answers a geometry request differently; for the other types a
			// geometry request is handled like an info request.
			if ( req_ == geometry_arg )	worker_ = getPS3DGeometry;
			else				worker_ = getPS3DInfo;
			break;
		    default:	return notImplWorkFailure(req_,objtyp_);
		}
	    }
	    else if ( req_ == info2d_arg )
	    {
		// Info2D skips the seismic-type switch and always resolves a collection.
		if ( !getDroid(nextArg(),out droid_,true) ) return false;
		worker_ = getCollection2DInfo;
	    }
	    else return notImplWorkFailure(req_,objtyp_);

	    return true;
	}

	protected bool hasDirectLineSets( SeismicCollection coll )
	{
	    return	coll != null
		 && coll.SeismicLine2DCollectionCount != 0;
	}


	protected bool hasSubColls( SeismicCollection coll )
	{
	    return	coll != null
		 && coll.SeismicCollectionCount != 0;
	}


	protected bool hasSubColls( SurveyCollection coll )
	{
	    return	coll != null
		 && coll.SurveyCollectionCount != 0;
	}


	protected bool hasSeisColls( SurveyCollection coll )
	{
	    return	coll != null
		 && coll.SeismicCollectionCount != 0;
	}


	/// <summary>
	/// Recursive: a collection counts only if it is 2D and either holds line sets directly or has a
	/// sub-collection that passes the same test.
	/// </summary>
	protected bool has2D( SeismicCollection coll )
	{
	    if ( coll == null || !is2D(coll) ) return false;

	    if ( hasDirectLineSets(coll) )
		return true;

	    if ( !hasSubColls(coll) )
		return false;

	    foreach ( SeismicCollection subcoll in coll.SeismicCollections )
	    {
		if ( has2D(subcoll) )
		    return true;
	    }

	    return false;
	}


	protected void addSeisCollInfo( TreeInfo treeinfo, SeismicCollection coll )
	{
	    // When a collection is skipped, its whole subtree is skipped with it, because the
	    // recursion below is never reached.
	    if (  (want2d_ && !has2D(coll))
	       || (!want2d_ && is2D(coll)) )
		return;

	    TreeInfo subinfo = treeinfo.add( coll, coll.Name, want2d_ && is2D(coll),
					     ZDomain.Type.NONE, null, SubTypes.NONE );
	    if ( hasSubColls(coll) )
	    {
		foreach ( SeismicCollection subcoll in coll.SeismicCollections )
		    addSeisCollInfo( subinfo, subcoll );
	    }
	}


	/// <summary>
	/// Survey collection nodes are always added; want2d_ filters only the seismic collections found
	/// inside them.
	/// </summary>
	protected void addSurvCollInfo( TreeInfo treeinfo, SurveyCollection coll )
	{
	    TreeInfo subinfo = treeinfo.add( coll, coll.Name, false,
					     ZDomain.Type.NONE, null, SubTypes.NONE );
	    if ( hasSeisColls(coll) )
	    {
		foreach ( SeismicCollection subcoll in coll.SeismicCollections )
		    addSeisCollInfo( subinfo, subcoll );
	    }


	    if ( hasSubColls(coll) )
	    {
		foreach ( SurveyCollection subcoll in coll.SurveyCollections )
		    addSurvCollInfo( subinfo, subcoll );
	    }
	}


	/// <summary>
	/// Nested line sets are added flat under the same parent node, not under the line set that
	/// contains them.
	/// </summary>
	internal void addLineSetInfo( TreeInfo treeinfo, SeismicLine2DCollection lset )
	{
	    treeinfo.add( lset, lset.Name, true, ZDomain.getType(lset.Domain),
			  lset.Domain.UnitMeasurement, SubTypes.NONE );
	    if ( lset.SeismicLine2DCollections != null
		 && lset.SeismicLine2DCollectionCount > 0 )
	    {
		foreach ( SeismicLine2DCollection subset
						in lset.SeismicLine2DCollections )
		    addLineSetInfo( treeinfo, subset );
	    }
	}


	/// <summary>
	/// Line-set nodes are added before the loop over children, so the loop also visits them; they
	/// are not seismic collections, so nothing is added below them.
	/// </summary>
	internal void addLineSets( TreeInfo treeinfo )
	{
	    SeismicCollection coll = treeinfo.obj_ as SeismicCollection;
	    if ( coll != null && hasDirectLineSets(coll) )
	    {
		foreach ( SeismicLine2DCollection lset
					in coll.SeismicLine2DCollections )
		    addLineSetInfo( treeinfo, lset );
	    }

	    foreach ( TreeInfo subinfo in treeinfo )
		addLineSets( subinfo );
	}


	/// <summary>
	/// The recursion also visits the cube nodes it has just added, so cubes contained in a cube are
	/// listed under that cube.
	/// </summary>
	internal void addCubes( TreeInfo treeinfo )
	{
	    SeismicCollection coll = treeinfo.obj_ as SeismicCollection;
	    if ( coll != null && coll.SeismicCubes != null )
	    {
		foreach ( SeismicCube cube in coll.SeismicCubes )
		    treeinfo.add( cube, cube.Name, false, ZDomain.getType(cube.Domain),
				  cube.Domain.UnitMeasurement, SubTypes.NONE );
	    }

	    SeismicCube sc = treeinfo.obj_ as SeismicCube;
	    if ( sc != null && sc.SeismicCubes != null )
	    {
		foreach ( SeismicCube cube in sc.SeismicCubes )
		    treeinfo.add( cube, cube.Name, false, ZDomain.getType(cube.Domain),
				  cube.Domain.UnitMeasurement, SubTypes.NONE );
	    }

	    foreach ( TreeInfo subinfo in treeinfo )
		addCubes( subinfo );
	}


	/// <summary>
	/// Must run after addLineSets, since it only finds lines below nodes that hold a line-set
	/// object.
	/// </summary>
	internal void addLines( TreeInfo treeinfo )
	{
	    SeismicLine2DCollection lset = treeinfo.obj_ as SeismicLine2DCollection;
	    if ( lset != null )
	    {
		IEnumerator<SeismicLine2D> iter = lset.GetEnumerator();
		while ( iter.MoveNext() )
		    treeinfo.add( iter.Current, iter.Current.Name, true, ZDomain.Type.NONE, null, SubTypes.NONE );
	    }

	    foreach ( TreeInfo subinfo in treeinfo )
		addLines( subinfo );
	}


	/// <summary>
	/// Seismic collections found loose elsewhere in the project become the root when present, and
	/// the project node is then appended beneath them; otherwise the project node itself is the
	/// root.
	/// </summary>
	internal TreeInfo getCollectionTreeInfo()
	{
	    TreeInfo treeinfo = PrjInfoWorkPackage.findLooseObjsOfType(
					typeof(SeismicCollection), null );

	    TreeInfo subinfo	= new TreeInfo( seisproj_, seisproj_.Name );
	    if ( treeinfo == null )
		treeinfo = subinfo;
	    else if ( subinfo != null )
		treeinfo.Add( subinfo );

	    if ( seisproj_.SeismicCollections != null )
	    {
		foreach ( SeismicCollection coll in seisproj_.SeismicCollections )
		    addSeisCollInfo( subinfo, coll );
	    }

	    if ( seisproj_.SurveyCollections != null )
	    {
		foreach ( SurveyCollection coll in seisproj_.SurveyCollections )
		    addSurvCollInfo( subinfo, coll );
	    }

	    return treeinfo;
	}


	internal TreeInfo getLineSetTreeInfo()
	{
	    TreeInfo treeinfo = getCollectionTreeInfo();
	    addLineSets( treeinfo );

	    return treeinfo;
	}


	/// <summary>
	/// Only loose prestack data sets are listed; when there are none, the result is a bare project
	/// node with no children.
	/// </summary>
	internal TreeInfo getPS3DTreeInfo()
	{
	    TreeInfo info = PrjInfoWorkPackage.findLooseObjsOfType(
					typeof(PrestackDataSet), null );
	    if ( info == null )
		info = new TreeInfo( ctxt_.project_, ctxt_.project_.Name, "", false,
				     ZDomain.Type.NONE, null, SubTypes.NONE );

	    return info;
	}


	internal TreeInfo getCubeTreeInfo()
	{
	    TreeInfo treeinfo = getCollectionTreeInfo();
	    addCubes( treeinfo );

	    return treeinfo;
	}


	/// <summary>
	/// Builds in three passes: collection tree, then line sets, then lines below those line sets.
	/// </summary>
	internal TreeInfo getLineTreeInfo()
	{
	    TreeInfo treeinfo = getLineSetTreeInfo();
	    addLines( treeinfo );

	    return treeinfo;
	}


	/// <summary>
	/// Each list worker sends its complete tree as a single end packet.
	/// </summary>
	internal void getCubeList()
	{
	    putEndPacket( getCubeTreeInfo() );
	}


	internal void getLineList()
	{
	    putEndPacket( getLineTreeInfo() );
	}


	internal void getCollectionList()
	{
	    putEndPacket( getCollectionTreeInfo() );
	}


	internal void getLineSetList()
	{
	    putEndPacket( getLineSetTreeInfo() );
	}


	internal void getPS3DList()
	{
	    putEndPacket( getPS3DTreeInfo() );
	}


	internal bool isValidWaveletObj( object obj )
	{
	    return isValidWavelet( obj as Wavelet );
	}


	internal bool isValidWavelet( Wavelet wvlt )
	{
	    if ( wvlt == null )
		return false;

	    ZDomain.Type zdt = ZDomain.getType( wvlt.Domain );
	    // With policy -1, a time wavelet passes (-1 < 1) and a depth wavelet fails (-1 > -1 is
	    // false); with 0 both pass; with 1 only depth passes.
	    return    (zdt!=ZDomain.Type.DEPTH && wvltdpthpol_ < 1)
		   || (zdt==ZDomain.Type.DEPTH && wvltdpthpol_ > -1);
	}


	/// <summary>
	/// Gathers loose wavelets, the project's own wavelets, and one group per top-level seismic
	/// collection holding wavelets; wavelets in nested collections are not visited.
	/// </summary>
	internal void getWaveletList()
	{
	    TreeInfo treeinfo = PrjInfoWorkPackage.findLooseObjsOfType(
					typeof(Wavelet), isValidWaveletObj );

	    TreeInfo subinfo	= new TreeInfo( seisproj_, seisproj_.Name );
	    if ( treeinfo == null )
		treeinfo = subinfo;

	    if ( seisproj_.Wavelets != null )
	    {
		foreach ( Wavelet wvlt in seisproj_.Wavelets )
		{
		    if ( isValidWavelet(wvlt) )
			subinfo.add( wvlt, wvlt.Name, false,
				 ZDomain.getType(wvlt.Domain), wvlt.Domain.UnitMeasurement,
				 SubTypes.NONE );
		}
	    }

	    if ( seisproj_.SeismicCollectionCount > 0 )
	    {
		foreach ( SeismicCollection seiscoll in seisproj_.SeismicCollections )
		{
		    TreeInfo wvltsetinfo = null;
		    if ( seiscoll.WaveletCount > 0 )
		    {
			wvltsetinfo = new TreeInfo( seiscoll, seiscoll.Name );
			// Each group node starts with a child node for the collection itself, followed by the
			// wavelets that pass the filter.
			wvltsetinfo.add( seiscoll, seiscoll.Name,
					 is2D(seiscoll), ZDomain.Type.NONE, null, SubTypes.NONE );
			foreach ( Wavelet wvlt in seiscoll.Wavelets )
			{
			    if ( isValidWavelet(wvlt) )
				wvltsetinfo.add( wvlt, wvlt.Name, false,
					     ZDomain.getType(wvlt.Domain), wvlt.Domain.UnitMeasurement,
					     SubTypes.NONE);
			}
		    }

		    if ( wvltsetinfo != null )
			subinfo.Add( wvltsetinfo );
		}
	    }

	    // The project node is attached only when it has children and is not already the root; when
	    // no loose wavelets exist, it is returned as the root even if empty.
	    if ( subinfo.Count > 0 && subinfo != treeinfo )
		treeinfo.Add( subinfo );

	    putEndPacket( treeinfo );
	}


	/// <summary>
	/// Packet order: z domain, storage type code, inline start/stop/step, crossline
	/// start/stop/step, z start/stop/step, cube name, then the droid of the parent collection.
	/// </summary>
	internal void getCubeInfo()
	{
	    if ( !getCube() )
		return;

	    putMessageInLog( "Fetching cube info" );
	    FloatStepInterval zintv = getCubeZRange();
	    IntStepInterval inlintv, crlintv;
	    // If the inline or crossline ranges cannot be read, no packet is sent.
	    if ( !getCubeICRanges(out inlintv,out crlintv) )
		return;

	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );
	    filler.add( Utils.getTypeCode(cube_.StorageType) );
	    filler.add( inlintv.start_ ).add( inlintv.stop_ ).add( inlintv.step_ ); 
	    filler.add( crlintv.start_ ).add( crlintv.stop_ ).add( crlintv.step_ ); 
	    filler.add( zintv.start_ ).add( zintv.stop_ ).add( zintv.step_ ); 
	    filler.add( cube_.Name, true );
	    filler.add( cube_.SeismicCollection.Droid.ToString(), true );

	    NetworkRequestPacket packet = filler.get( reqid_ );
	    putEndPacket( packet );
	}


    /// <summary>
    /// Skips traces whose CDP is below 1. The first nonzero jump between accepted CDPs becomes the
    /// reference step, and later traces are accepted only if their jump from the last accepted CDP
    /// is at most |step × TraceCount|. Example with TraceCount 100 and CDPs 1, 2, 3, 500, 4: the
    /// step is 1 and the limit is 100, so 500 is dropped (497 &gt; 100) and 4 is kept (4 − 3 = 1).
    /// prevcdp is not updated on a rejected trace.
    /// </summary>
    public static void getValidTrcIdxs( SeismicLine2D line, List<int> trcidxs )
    {
	int prevcdp = 0;
	int cdpdist = 0;
	for ( int itrc=0; itrc<line.TraceCount; itrc++ )
	{
	    int cdp = (int)line.GetCDP(itrc);
	    if ( cdp < 1 ) continue;

	    int diff = prevcdp == 0 ? 0 : cdp-prevcdp;
	    if ( cdpdist == 0 || Math.Abs(diff) <= Math.Abs(cdpdist*line.TraceCount) )
	    {
		trcidxs.Add( itrc );
		prevcdp = cdp;
		if ( cdpdist == 0 && diff != 0 ) cdpdist = diff;
	    }
	}
    }


	internal void getLineInfo()
	{
	    if ( !getLine() )
		return;

	    putMessageInLog( "Fetching line information" );

	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( line_.SeismicLine2DCollection.Name, true );
	    List<int> trcidxs = new List<int>();
	    getValidTrcIdxs( line_, trcidxs );
	    int nrtrcs = trcidxs.Count;
	    filler.add( nrtrcs );
	    // Shot points are collected separately and written as one array after all the x, y, CDP
	    // triples.
	    float[] shotpts = new float[nrtrcs];
	    int validtrcidx = 0;
	    foreach ( int trcidx in trcidxs )
	    {
		Point2 pos = line_.TracePositionAtIndex( trcidx );
		int cdp = (int)line_.GetCDP(trcidx);
		float spnr = (float)line_.GetShotPoint(trcidx);
		filler.add(pos.X).add(pos.Y).add(cdp);
		shotpts[validtrcidx++] = spnr;
	    }
	    filler.add( shotpts );

	    filler.add( (int)zdomtype_ );
	    FloatStepInterval zintv = new FloatStepInterval(0,0,1);
	    // The z range starts at the negated FirstSampleAt and spans NumSamplesJK.J samples.
	    // Example: FirstSampleAt -100, rate 4 and 251 samples give start 100, stop 100 + 250 × 4 =
	    // 1100, step 4.
	    zintv.start_ = (float)(-line_.FirstSampleAt);
	    zintv.stop_ = (float)(-line_.FirstSampleAt + (line_.NumSamplesJK.J-1)*line_.SamplingRate);
	    zintv.step_ = (float)line_.SamplingRate;
	    zintv.putTo( filler );
	    
	    NetworkRequestPacket packet = filler.get( reqid_ );
	    putEndPacket( packet );
	}


	/// <summary>
	/// Sends the line set name and the droid of the first line the set enumerates.
	/// </summary>
	internal void getLineSetInfo()
	{
	    if ( !getLineSet() )
		return;

	    putMessageInLog( "Fetching lineset information" );
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( lset_.Name, true );
	    IEnumerator<SeismicLine2D> iter = lset_.GetEnumerator();
	    iter.MoveNext();
	    filler.add( iter.Current.Droid.ToString(), true );

	    NetworkRequestPacket packet = filler.get( reqid_ );
	    putEndPacket( packet );
	}


	/// <summary>
	/// For 2D, the standard points are left empty; for 3D, they are built from latt_, and a build
	/// failure ends the request with the returned error message.
	/// </summary>
	internal void getCollectionInfo()
	{
	    if ( !getCollection() )
		return;

	    putMessageInLog( "Fetching collection information" );

	    Lattice.ODStdPoints stdpts;
	    bool is2d = is2D( coll_ );
	    string crs = string.Empty;
	    bool isftxy = false;

	    if ( is2d )
	    {
		stdpts = new Lattice.ODStdPoints();
	    }
	    else
	    {
		string errmsg = "";
		stdpts = Lattice.ODStdPoints.create( latt_, ref errmsg );
		if ( stdpts == null )
		{
		    workFailure( errmsg );
		    return;
		}
	    }

	    // The CRS is taken from the collection's lattice and falls back to the project CRS; feet
	    // are detected only by "ft" appearing in the unit symbol.
	    ICoordinateReferenceSystem crs3d = null;
	    SpatialLatticeInfo info = coll_.SpatialLattice;
	    if ( info != null )
		crs3d = info.OriginalCRS;

	    if ( crs3d == null )
		crs3d = ctxt_.project_.GetCoordinateReferenceSystem();

	    if ( crs3d != null )
	    {
		crs = getCRSStr(crs3d);
		Slb.Ocean.Units.IUnit uxy = crs3d.NativeSurfaceUnit;
		isftxy = uxy != null && uxy.Symbol.Contains( "ft" );
		putMessageInLog( "CRS in use : " + crs3d.ToString() );
	    }
	    else
		putMessageInLog( "CRS is null" );

	    bool isft3d = false;
	    // Vertical feet are judged from the display unit of the elevation-depth template, not from
	    // the CRS.
	    Slb.Ocean.Units.IUnit u3d = PetrelUnitSystem.GetDisplayUnit(
				    PetrelUnitSystem.FindTemplateForDomain(
					Domain.ELEVATION_DEPTH ) );
	    if ( u3d != null ) isft3d = u3d.Symbol.Contains( "ft" );

	    // Packet order: is2d, xy in feet, depth in feet, name, standard points, then the CRS
	    // string, which stays empty when no CRS was found.
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( is2d ).add( isftxy ).add( isft3d );
	    filler.add( coll_.Name, true );
	    stdpts.putTo( filler );
	    filler.add( crs, true );

	    putEndPacket( filler );
	}


#region fetch 2D Collection Info

	/// <summary>
	/// Depth-first: a collection's own line sets come before those of its sub-collections.
	/// </summary>
	internal void addLine2DColls( List<SeismicLine2DCollection> list,
				      SeismicCollection coll )
	{
	    if ( coll != null )
	    {
		foreach ( SeismicLine2DCollection lset in coll.SeismicLine2DCollections )
		    list.Add( lset );

		foreach ( SeismicCollection subcoll in coll.SeismicCollections )
		    addLine2DColls( list, subcoll );
	    }
	}


	/// <summary>
	/// Takes one line, the first, from each line set. The z range is merged across line sets using
	/// the smallest start, the largest stop and the smallest step, and the z domain comes from the
	/// first line set. Line endpoints are taken from the first and last traces.
	/// </summary>
	internal void getCollection2DInfo()
	{
	    if ( !getCollection() )
		return;

	    putMessageInLog( "Fetching 2D Collection information" );
	    List<SeismicLine2DCollection> list = new List<SeismicLine2DCollection>();
	    addLine2DColls( list, coll_ );
	    int nrlsets = list.Count;
	    if ( nrlsets < 1 )
	    {
		workFailure( "The selected Collection is empty" );
		return;
	    }

	    // Default trace spacing, used when no line has more than 10 traces.
	    float stepout = 50.0f;
	    FloatStepInterval trcintv = new FloatStepInterval(0,0,1);
	    double[] startx = new double[ nrlsets ];
	    double[] starty = new double[ nrlsets ];
	    double[] stopx = new double[ nrlsets ];
	    double[] stopy = new double[ nrlsets ];
	    List<float> dists = new List<float>();
	    int itl = 0;
	    foreach ( SeismicLine2DCollection lset in list )
	    {
		if ( itl==0 )
		    zdomtype_ = Utils.ZDomain.getType(lset.Domain);

		IEnumerator<SeismicLine2D> iter = lset.GetEnumerator();
		iter.MoveNext();
		SeismicLine2D line = iter.Current;

		float startonline = (float)(-line.FirstSampleAt);
		float stoponline = (float)(-line.FirstSampleAt + (line.NumSamplesJK.J-1)*line.SamplingRate);
		float steponline = (float)line.SamplingRate;
		if ( itl==0 || steponline < trcintv.step_ )
		    trcintv.step_ = steponline;
		if ( itl==0 || startonline < trcintv.start_ )
		    trcintv.start_ = startonline;
		if ( itl==0 || stoponline > trcintv.stop_ )
		    trcintv.stop_ = stoponline;

		int nrtrcs = line.TraceCount;
		Point2 pt1 = line.TracePositionAtIndex( 0 );
		Point2 pt2 = line.TracePositionAtIndex( nrtrcs - 1 );
		startx[itl] = pt1.X;
		starty[itl] = pt1.Y;
		stopx[itl] = pt2.X;
		stopy[itl] = pt2.Y;

		// Spacing is measured between the two middle traces, and only on lines with more than 10
		// traces.
		if ( nrtrcs > 10 )
		{
		    int midtrc = nrtrcs / 2;
		    Point2 midpt1 = line.TracePositionAtIndex( midtrc );
		    Point2 midpt2 = line.TracePositionAtIndex( midtrc + 1 );
		    float dist = (float)Point2Extensions.Distance( midpt1, midpt2 );
		    dists.Add( dist );
		}

		itl++;
	    }

	    if ( dists.Count > 0 )
	    {
		dists.Sort();
		// Takes the upper median of the sorted spacings: for [12.5, 25, 25, 30], index 4/2 = 2
		// gives 25.
		stepout = dists[dists.Count/2];
	    }

	    // The buffer size is 4 bytes for stepout, the interval, 4 bytes for the line-set count,
	    // four coordinate arrays of equal length and 4 bytes for the z domain; the putAt calls
	    // below must follow the same order.
	    NetworkRequestPacket.RawFiller packet = new NetworkRequestPacket.RawFiller( 4 +
		trcintv.sizeInPacket() + 4 + 4*NetworkRequestPacket.RawFiller.sizeFor(startx) + 4 );
	    int pos = packet.startPos();
	    packet.putAt( ref pos, stepout );
	    packet.putAt( ref pos, trcintv.start_ );
	    packet.putAt( ref pos, trcintv.stop_ );
	    packet.putAt( ref pos, trcintv.step_ );
	    packet.putAt( ref pos, nrlsets );
	    packet.putAt( ref pos, startx );
	    packet.putAt( ref pos, starty );
	    packet.putAt( ref pos, stopx );
	    packet.putAt( ref pos, stopy );
	    packet.putAt( ref pos, (int)zdomtype_ );
	
	    putEndPacket( packet );
	}


#endregion



	// prestack

	internal void getPS3DInfo()
	{
	    // Sends only the z domain type.
	    if ( !getPS3D() )
		return;

	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );

	    putEndPacket( filler );
	}


	/// <summary>
	/// The trace interval comes from the data set's first sample and sampling rate, and the points
	/// are the gather positions in enumeration order. The packet holds start, stop, step, point
	/// count, all x values, then all y values.
	/// </summary>
	internal void getPS3DGeometry()
	{
	    if ( !getPS3D() )
		return;

	    FloatStepInterval trcintv = new FloatStepInterval(0,0,1);
	    trcintv.start_ = psds_.FirstSampleAt;
	    trcintv.step_ = psds_.SamplingRate;
	    int nrgath = psds_.GatherCount;
	    List<Point2> pts = new List<Point2>();
	    if ( nrgath > 0 )
	    {
		foreach ( Gather gath in psds_.Gathers )
		    pts.Add( gath.Position );
		
	    }

	    int phystrcsz = psds_.TraceLength;
	    // A TraceLength of zero or less makes stop equal to the value at index 0.
	    trcintv.stop_ = trcintv.atIndex( phystrcsz > 0 ? phystrcsz-1 : 0 );

	    int nrpts = pts.Count;
	    double[] ptsx = new double[nrpts];
	    double[] ptsy = new double[nrpts];
	    int ptnr = 0;

	    foreach ( Point2 pt in pts )
	    {
		ptsx[ptnr] = pt.X;
		ptsy[ptnr] = pt.Y;
		ptnr++;
	    }

	    // The size must match the putAt sequence: interval, 4 bytes for the count, then both
	    // coordinate arrays.
	    NetworkRequestPacket.RawFiller filler = new NetworkRequestPacket.RawFiller(
				    trcintv.sizeInPacket() + 4
				  + NetworkRequestPacket.RawFiller.sizeFor( ptsx )
				  + NetworkRequestPacket.RawFiller.sizeFor( ptsy ) );
	    int pos = filler.startPos();
	    filler.putAt( ref pos, trcintv.start_ );
	    filler.putAt( ref pos, trcintv.stop_ );
	    filler.putAt( ref pos, trcintv.step_ );
	    filler.putAt( ref pos, ptsx.Length );
	    filler.putAt( ref pos, ptsx );
	    filler.putAt( ref pos, ptsy );

	    putEndPacket( filler );
	}

}
}
