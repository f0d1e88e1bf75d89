/*
 * Answers surface info requests. doInit reads the request kind and surface type from the arguments
 * and picks one Worker method, which later builds a reply and sends it as the end packet. List
 * requests return a TreeInfo tree of horizons or fault stick sets, gathered from loose project
 * objects, the seismic root and the seismic project, with a "<None found>" node when nothing
 * matches. Info requests, after doInit parses a droid, describe one surface: its z domain, index
 * ranges and steps, and for 3D horizons its z range and properties. State set in doInit (is2d_,
 * droid_, worker_) is what the chosen worker runs with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Geometry;

namespace galvoVan
{
    class SurfaceInfoWorkPackage : SurfaceWorkPackage
    {
	/// <summary>
	/// Set only by list requests, from whether the object type argument is exactly "2D".
	/// getHorizonList reads it, and it stays false otherwise.
	/// </summary>
	protected bool is2d_ = false;

	protected override CommandType commandType()
	{
	    return CommandType.INF;
	}

	internal SurfaceInfoWorkPackage( DataAccessContext ct ) : base(ct)
	{}


	protected override bool doInit()
	{
	    if ( !surfaceInit() )
		return false;

	    // List requests consume one more argument, the object type. Horizons, regular height field
	    // surfaces and structured surfaces share the horizon list, while fault stick sets get the
	    // fault list.
	    if ( req_ == list_arg )
	    {
		string objtypstr = nextArg();
		is2d_ = objtypstr == "2D";
		if ( surfacetype_ == SurfaceType.HORIZON || surfacetype_ == SurfaceType.RHFS || surfacetype_ == SurfaceType.STRSUR )
		    worker_ = new Worker( getHorizonList );
		else if ( surfacetype_ == SurfaceType.FLTSS  )
		    worker_ = new Worker( getFaultList );
		else
		    return notImplWorkFailure( objtyp_ );
	    }
	    else if ( req_ == info_arg )
	    {
		// Info requests take the droid from the next argument. A failed parse ends init with false
		// and no worker.
		if ( !getDroid( nextArg(), out droid_, true ) )
		    return false;
		
		switch ( surfacetype_ )
		{
		case SurfaceType.HORIZON:
		    worker_ = new Worker( getHorizonInterpretationInfo ); break;
		case SurfaceType.RHFS:
		    worker_ = new Worker( getRegularHeightFieldSurfaceInfo ); break;
		case SurfaceType.FLTSS:
		    worker_ = new Worker( getFaultStickSetInterpretationInfo ); break;
		case SurfaceType.STRSUR:
		    worker_ = new Worker( getStructuredSurfaceInfo ); break;
		default:
		    return notImplWorkFailure( objtyp_ );
		}
	    }

	    return true;
	}


	/// <summary>
	/// Sends the horizon tree, 2D or 3D according to is2d_ from doInit, as the final packet.
	/// </summary>
	internal void getHorizonList()
	{
	    putEndPacket( getTreeInfoOfAllHorizons( is2d_ ) );
	}


	internal void getHorizonInterpretationInfo()
	{
	    if ( !getHorizonInterpretation() )
		return;

	    // The type argument is optional. Anything other than hor3dstr_, a missing argument
	    // included, is handled as a 2D request.
	    string typ = haveParsLeft(1) ? nextArg() : "";
	    if ( typ == hor3dstr_ )
		getHorizonInterpretation3DInfo();
	    else
		getHorizonInterpretation2DInfo();
	}


	/// <summary>
	/// Derives integer inline and crossline steps by converting the first and last lattice index to
	/// annotations and dividing the span by the index count. For example, SizeI 101 with
	/// annotations 1000 and 1200 gives sizeI 100 and inlstep (1200-1000)/100 = 2; integer division
	/// drops any remainder.
	/// </summary>
	internal void getHorizonSteps( LatticeInfo lattice, out int inlstep, out int crlstep )
	{
	    double[] inlnrs = new double[2];
	    double[] crlnrs = new double[2];
	    IGeometrySingle single = lattice.Single;
	    int sizeI = single.SizeI - 1;
	    // A lattice one node wide would give size 0. Clamping to 1 avoids dividing by zero, with
	    // the second corner then at index 1.
	    if ( sizeI <= 0) { sizeI = 1; }
	    int sizeJ = single.SizeJ - 1;
	    if ( sizeJ <= 0 ) { sizeJ = 1; }
	    
	    inlnrs[0] = crlnrs[0] = 0;
	    inlnrs[1] = sizeI;
	    crlnrs[1] = sizeJ;
	    // Both arrays are read back afterwards, so the code relies on IndexToAnnot replacing the
	    // indices with annotation numbers in place.
	    lattice.Operations.IndexToAnnot( inlnrs, crlnrs );
	    // Taking min and max keeps the span non-negative even when annotation numbers fall as the
	    // index rises.
	    int inlmin = Utils.Num.NINT( Utils.Num.Min( inlnrs, 0d ) );
	    int inlmax = Utils.Num.NINT( Utils.Num.Max( inlnrs, 0d ) );
	    int crlmin = Utils.Num.NINT( Utils.Num.Min( crlnrs, 0d ) );
	    int crlmax = Utils.Num.NINT( Utils.Num.Max( crlnrs, 0d ) );
	    
	    inlstep = (inlmax - inlmin) / sizeI;
	    crlstep = (crlmax - crlmin) / sizeJ;
	}


	/// <summary>
	/// Sends the z domain, droid, inline and crossline ranges with steps, the z range and the list
	/// of attached properties for the 3D horizon of the current interpretation.
	/// </summary>
	internal void getHorizonInterpretation3DInfo()
	{
	    horinterp3d_ = getHorizon3DFromInterpretation();
	    if ( horinterp3d_ == null )
	    {
		string msg = "This collection does not contain a valid 3D Horizon for your survey range.";
		workFailure( msg );
		return;
	    }
	    if ( horinterp3d_.SpatialLattice == null )
	    {
		workFailure( "No valid lattice available" );
		return;
	    }

	    LatticeInfo lattice = horinterp3d_.SpatialLattice.OriginalLattice;
	    int[] inlnrs = new int[horinterp3d_.SampleCount];
	    int[] crlnrs = new int[horinterp3d_.SampleCount];
	    float[] samples = new float[horinterp3d_.SampleCount];
	    int idx = 0;
	    foreach ( HorizonInterpretation3DSample sample in horinterp3d_.Samples)
	    {
		int inl = 0; int crl = 0;
		Utils.Lattice.getInlCrlFromIJ( lattice, sample.I, sample.J, out inl, out crl );
		inlnrs[idx] = inl;
		crlnrs[idx] = crl;
		float zval = (float)sample.Value;
		// Values from getPropVal are negated unless undefined, so the z range below is taken over
		// the sign-flipped values. Undefined markers pass through unchanged.
		Utils.Num.getPropVal( zval, out zval );
		samples[idx] = Utils.Num.isUdf( zval ) ? zval : -zval;
		idx++;
	    }

	    int inlmin = Utils.Num.Min( inlnrs, 0 );
	    int inlmax = Utils.Num.Max( inlnrs, 0 );
	    int crlmin = Utils.Num.Min( crlnrs, 0 );
	    int crlmax = Utils.Num.Max( crlnrs, 0 );
	    float vintmin = Utils.Num.Min( samples, 0 );
	    float vintmax = Utils.Num.Max( samples, 0 );
				
	    int startinl = inlmin; int stopinl = inlmax; int stepinl = 1;
	    int startcrl = crlmin; int stopcrl = crlmax; int stepcrl = 1;
	    int inlstep = 1; int crlstep = 1;
	    getHorizonSteps( lattice, out inlstep, out crlstep );
	    // A range that covers one line keeps step 1; otherwise the lattice step is used. So a 1000
	    // to 1200 range on a step-2 lattice is sent as 1000, 1200, 2.
	    stepinl = startinl == stopinl ? 1 : inlstep;
	    stepcrl = startcrl == stopcrl ? 1 : crlstep;
				
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );
	    filler.add( horinterp3d_.Droid.ToString(), true );
	    filler.add( startinl ).add( stopinl ).add( stepinl ).add( startcrl ).add( stopcrl ).add( stepcrl ).add( vintmin ).add( vintmax );
	    // The count sent covers regular and dictionary properties together. Each property then
	    // follows as name, droid and a flag: 0 for regular, 1 for dictionary.
	    int nrpars = horinterp3d_.HorizonProperty3DCount + horinterp3d_.DictionaryHorizonProperty3DCount;
	    filler.add( nrpars );
	    if ( horinterp3d_.HorizonProperty3Ds != null && horinterp3d_.HorizonProperty3DCount > 0)
	    {
		foreach ( HorizonProperty3D hp3d in horinterp3d_.HorizonProperty3Ds  )
		{
		    if ( hp3d != null )
			filler.add( hp3d.Name, true ).add( hp3d.Droid.ToString(), true ).add( 0 );
		}
	    }
	    if ( horinterp3d_.DictionaryHorizonProperty3Ds != null && horinterp3d_.DictionaryHorizonProperty3DCount > 0)
	    {
		foreach ( DictionaryHorizonProperty3D hp3d in horinterp3d_.DictionaryHorizonProperty3Ds  )
		{
		    if ( hp3d != null )
			filler.add( hp3d.Name, true ).add( hp3d.Droid.ToString(), true ).add( 1 );
		}
	    }

	    NetworkRequestPacket reqpacket = filler.get( reqid_ );
	    putEndPacket( reqpacket );
	}


	/// <summary>
	/// Sends the z domain and droid of the horizon, then the count and droids of the 2D seismic
	/// lines it has picks on.
	/// </summary>
	internal void getHorizonInterpretation2DInfo()
	{
	    if ( ! getHorizonInterpretations2D() )
	    {
		string msg = "This collection does not contain a valid 2D Horizon.";
		workFailure( msg );
		return;
	    }
	    
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );
	    filler.add( horinterp_.Droid.ToString(), true );

	    List<Droid> lndrds = new List<Droid>();
	    List<LineGeometry> lns = new List<LineGeometry>();
	    int nrlns = 0;
	    foreach ( HorizonInterpretation2D horinterp2d in horinterp2ds_ )
	    {
		// Interpretations whose seismic collection yields no 2D collection are skipped and add
		// nothing to the line count.
		SeismicCollection seiscoll = getSeisCollWith2D( horinterp2d.SeismicCollection );
		if ( seiscoll == null )
		    continue;

		// nrlns counts all line geometries of the interpretation and is used only in the failure
		// message.
		nrlns += horinterp2d.LineGeometries.Count();
		
		foreach ( SeismicLine2DCollection seis2dcoll in seiscoll.SeismicLine2DCollections )
		{
		    // Only the first line with picks in each 2D collection is considered: the loop breaks
		    // there whether or not that line is kept. A geometry already collected from an earlier
		    // interpretation is not added twice.
		    foreach ( SeismicLine2D seis2d in seis2dcoll )
		    {
			int nzs = horinterp2d.GetSampleCount( seis2d );
			if ( nzs > 0 )
			{
			    if ( seis2d.LineGeometry == null || lns.Contains( seis2d.LineGeometry ) )
				break;
			    
			    lndrds.Add( seis2d.Droid );
			    lns.Add( seis2d.LineGeometry );
			    break;
			}
		    }
		}
	    }

	    if ( lns.Count <= 0 )
	    {
		string msg = "None of the ";
		msg += nrlns.ToString();
		msg += " 2D lines in the horizon \"";
		msg += horinterp_.Name;
		msg += "\" have Seismic data linked to them";
		workFailure(msg);
		return;
	    }

	    int nrlines = lndrds.Count;
	    filler.add( nrlines );
	    foreach ( Droid dr in lndrds )
	    {
		filler.add( dr.ToString(), true );
	    }
	    
	    NetworkRequestPacket reqpacket = filler.get( reqid_ );
	    putEndPacket( reqpacket );
	}



	/// <summary>
	/// Sends the z domain, the surface name, index ranges from 0 to size-1 in both directions with
	/// step 1, an undefined z range and the lattice spacings. A lattice of 101 by 51 nodes is sent
	/// as ranges 0 to 100 and 0 to 50.
	/// </summary>
	internal void getRegularHeightFieldSurfaceInfo()
	{
	    if ( ! getRegularHeightFieldSurface() )
		return;

	    if ( rhfsurface_.SpatialLattice == null )
	    {
		workFailure( "No valid lattice available" );
		return;
	    }
	    
	    int sizei = rhfsurface_.SpatialLattice.OriginalLattice.Single.SizeI-1;
	    int sizej = rhfsurface_.SpatialLattice.OriginalLattice.Single.SizeJ-1;
	    double inlstep = rhfsurface_.SpatialLattice.OriginalLattice.Single.SpacingI;
	    double crlstep = rhfsurface_.SpatialLattice.OriginalLattice.Single.SpacingJ;
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );
	    filler.add( rhfsurface_.Name, true );
	    filler.add( 0 ).add( sizei ).add( 1 ).add( 0 ).add( sizej ).add( 1 ).add( Utils.Num.udf ).add( Utils.Num.udf ).add( inlstep ).add( crlstep );
	    
	    putEndPacket( filler );
	}


	
	/// <summary>
	/// Sends the z domain, the name, ranges from 0 up to SizeIJ in each direction with step 1, the
	/// sample count and spacings of 1.
	/// </summary>
	internal void getStructuredSurfaceInfo()
	{
	    if ( ! getStructuredSurface() )
		return;

	    // Only a negative count fails; a surface with zero samples is still described.
	    if ( structuredsurface_.SampleCount < 0 )
	    {
		workFailure( "No valid samples available" );
		return;
	    }
	    
	    Slb.Ocean.Basics.Index2 sizeIJ = structuredsurface_.SizeIJ;
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );
	    filler.add( structuredsurface_.Name, true );
	    filler.add( 0 ).add( sizeIJ.I ).add( 1 ).add( 0 ).add( sizeIJ.J ).add( 1 ).add( structuredsurface_.SampleCount ).add( 1.0d ).add( 1.0d );
	    
	    putEndPacket( filler );
	}


	/// <summary>
	/// Replies with the z domain and the number of sticks. The count comes from the polyline set
	/// when the sticks are stored as one, and from the fault interpretation's polylines otherwise.
	/// </summary>
	internal void getFaultStickSetInterpretationInfo()
	{
	    if ( ! getFaultStickSetInterpretation() )
		return;
	    
	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( (int)zdomtype_ );

	    if ( isFaultStickStoredAsPoly() )
	    {
		int nrsticks = polylineset_.PolylineCount;
		filler.add( nrsticks );
	    }
	    else
	    {
		List<FaultInterpretationPolyline> flssticks = new List<FaultInterpretationPolyline>( faultssinterp_.GetPolylines() );
		int nrsticks = flssticks.Count;
		filler.add( nrsticks );
	    }
	    
	    putEndPacket( filler );
	}


	/// <summary>
	/// Recursively mirrors a plain collection tree, adding height field and structured surfaces as
	/// leaves. A node is attached only when it ends up with children, so branches without surfaces
	/// are dropped.
	/// </summary>
	internal void addTreeInfo( TreeInfo ti, IEnumerable<Collection> colls)
	{ foreach ( Collection coll in colls )
	  { if ( coll == null ) continue;

	    TreeInfo newti = new TreeInfo( coll, coll.Name );
	    if ( coll.RegularHeightFieldSurfaceCount > 0 ) addTreeInfo( newti, coll.RegularHeightFieldSurfaces );
	    if ( coll.StructuredSurfaceCount > 0 ) addTreeInfo( newti, coll.StructuredSurfaces );
	    // Recursion runs for every collection, so surfaces nested at any depth are found.
	    addTreeInfo( newti, coll.Collections );
	    if ( newti.Count > 0 ) ti.Add( newti );
	  }
	}


	/// <summary>
	/// Adds a leaf for each interpretation that holds 3D horizons when is2d is false, or 2D
	/// horizons when it is true. The boolean passed to add follows is2d.
	/// </summary>
	internal void addTreeInfo( TreeInfo ti, IEnumerable<HorizonInterpretation> hinterps, bool is2d)
	{ foreach ( HorizonInterpretation horinterp in hinterps )
	  { if ( horinterp == null ) continue;
	    if ( !is2d )
	    { if ( horinterp.HorizonInterpretation3Ds!=null && horinterp.HorizonInterpretation3DCount > 0 )
	        ti.add( horinterp, horinterp.Name, false, Utils.ZDomain.getType( horinterp.Domain ), horinterp.Domain.UnitMeasurement );
	    }
	    else
	    { if ( horinterp.HorizonInterpretation2Ds!=null && horinterp.HorizonInterpretation2DCount > 0 )
	        ti.add( horinterp, horinterp.Name, true, Utils.ZDomain.getType( horinterp.Domain ), horinterp.Domain.UnitMeasurement );
	    }
	  }
	}


	/// <summary>
	/// Null input or a null target is ignored. Every surface becomes a leaf flagged as not 2D.
	/// </summary>
	internal void addTreeInfo( TreeInfo ti, IEnumerable<RegularHeightFieldSurface> rhfss)
	{
	    if ( rhfss == null || ti == null ) return;
    	    foreach ( RegularHeightFieldSurface rhfs in rhfss )
		ti.add( rhfs, rhfs.Name, false, Utils.ZDomain.getType( rhfs.Domain ), rhfs.Domain.UnitMeasurement );
	}


	internal void addTreeInfo( TreeInfo ti, IEnumerable<StructuredSurface> ss)
	{
	    if ( ss == null || ti == null ) return;
    	    foreach ( StructuredSurface stss in ss )
		ti.add( stss, stss.Name, false, Utils.ZDomain.getType( stss.Domain ), stss.Domain.UnitMeasurement );
	}


	/// <summary>
	/// Builds one node per interpretation collection, with children in this order: nested
	/// interpretation collections, horizons, surfaces (3D only), then plain collections. Empty
	/// nodes are left out.
	/// </summary>
	internal void addTreeInfo( TreeInfo ti, IEnumerable<InterpretationCollection> intcolls, bool is2d)
	{
	    if ( intcolls == null || ti == null ) return;
	    foreach ( InterpretationCollection intcoll in intcolls )
	    {
		TreeInfo newti = new TreeInfo( intcoll, intcoll.Name );
		addTreeInfo( newti, intcoll.InterpretationCollections, is2d );
		if ( intcoll.HorizonInterpretationCount > 0 )
		    addTreeInfo( newti, intcoll.HorizonInterpretations, is2d );
		
		// Height field and structured surfaces are 3D only, so a 2D listing leaves them out.
		if ( !is2d )
		{
		    addTreeInfo( newti, intcoll.RegularHeightFieldSurfaces );
		    addTreeInfo( newti, intcoll.StructuredSurfaces );
		}
		
		addTreeInfo( newti, intcoll.Collections );

		if ( newti.Count > 0 )
		    ti.Add( newti );
	    }
	}


	/// <summary>
	/// Returns a tree named after the seismic project, or null when no collection under it
	/// contributed a node.
	/// </summary>
	internal TreeInfo getSeisProjHorizonTreeInfo( bool is2d )
	{
	    TreeInfo ti = new TreeInfo( seisproj_, seisproj_.Name );
	    addTreeInfo( ti, seisproj_.InterpretationCollections, is2d );
	    if ( ti.Count >= 1 ) return ti;
	    else return null;
	}
    

	/// <summary>
	/// Does the same for the seismic root under a fixed label. Returning null when it is empty lets
	/// the caller skip it.
	/// </summary>
	internal TreeInfo getSeisRootHorizonTreeInfo( bool is2d )
	{
	    TreeInfo ti = new TreeInfo( seisroot_, "Horizons from Seismic root", "", false, Utils.ZDomain.Type.NONE, null );
	    addTreeInfo( ti, seisroot_.InterpretationCollections, is2d );
	    if ( ti.Count >= 1 ) return ti;
	    else return null;
	}


	/// <summary>
	/// Picks the root of the horizon list and attaches the seismic root and project trees below it.
	/// For 3D the root is the loose height field surfaces merged with loose structured surfaces, or
	/// the structured ones alone. Without loose objects the seismic root tree becomes the root with
	/// the project tree below it, or the project tree stands alone.
	/// </summary>
	internal TreeInfo getTreeInfoOfAllHorizons( bool is2d )
	{
	    // 2D listings never start from loose surfaces.
	    TreeInfo horti = is2d ? null : PrjInfoWorkPackage.findLooseObjsOfType( typeof(RegularHeightFieldSurface), null );
	    if ( horti != null )
		PrjInfoWorkPackage.getCurrTreeWithLooseObj( horti, typeof(StructuredSurface), null );
	    else if ( !is2d )
		horti = PrjInfoWorkPackage.findLooseObjsOfType( typeof(StructuredSurface), null );

	    TreeInfo seisroot_ti = getSeisRootHorizonTreeInfo( is2d );
	    TreeInfo seisproj_ti = getSeisProjHorizonTreeInfo( is2d );
	    
	    if ( horti != null )
	    {
		if ( seisroot_ti != null )
		    horti.Add( seisroot_ti );
		if ( seisproj_ti != null )
		    horti.Add( seisproj_ti );
	    }
	    else
	    {
		horti = seisroot_ti != null ? seisroot_ti : seisproj_ti;
		// The identity check stops the project tree from being added under itself when it is the
		// only tree.
		if ( horti != null && horti != seisproj_ti && seisproj_ti != null )
		    horti.Add( seisproj_ti );
	    }

	    if ( horti == null)
		horti = new TreeInfo( "Horizons", "<None found>", "", false, Utils.ZDomain.Type.NONE, null );
	    return horti;
	}




	//---- fault stickset stuff -----------------------
    
	void addFaultInterpretationCollectionTreeInfo( TreeInfo treeinfo, InterpretationCollection coll )
	{
	    // Unlike the horizon builders, this creates the collection's node through add before its
	    // content is known, so collections without faults still appear in the tree.
	    TreeInfo newtreeinfo = treeinfo.add( coll, coll.Name );
	    if ( coll.InterpretationCollections!=null && coll.InterpretationCollectionCount > 0 )
	    {
		foreach ( InterpretationCollection subcoll in coll.InterpretationCollections )
		    addFaultInterpretationCollectionTreeInfo( newtreeinfo, subcoll );
	    }

	    // Only polyline sets of type FaultStickSet are listed, tagged POLYFSS. Every fault
	    // interpretation is listed as well.
	    foreach ( PolylineSet flsls in coll.PolylineSets)
	    { if ( flsls.Type == PolylineType.FaultStickSet )
		  newtreeinfo.add( flsls, flsls.Name, false, Utils.ZDomain.getType( flsls.Domain ),
				   flsls.Domain.UnitMeasurement, SubTypes.POLYFSS );
	    }

	    foreach ( FaultInterpretation flt in coll.FaultInterpretations )
		newtreeinfo.add( flt, flt.Name, false, Utils.ZDomain.getType( flt.Domain ), flt.Domain.UnitMeasurement );
	}


	void addFaultSeismicCollectionTreeInfo( TreeInfo treeinfo, SeismicCollection coll )
	{
	    // Seismic collections contribute only fault-stick polyline sets, recursing through nested
	    // seismic collections.
	    TreeInfo newtreeinfo = treeinfo.add( coll, coll.Name );
	    if ( coll.SeismicCollections!=null && coll.SeismicCollectionCount > 0 )
	    {
		foreach ( SeismicCollection subcoll in coll.SeismicCollections )
		    addFaultSeismicCollectionTreeInfo( newtreeinfo, subcoll );
	    }

	    foreach ( PolylineSet flsls in coll.PolylineSets)
	    { if ( flsls.Type == PolylineType.FaultStickSet )
		  newtreeinfo.add( flsls, flsls.Name, false, Utils.ZDomain.getType( flsls.Domain ),
				   flsls.Domain.UnitMeasurement, SubTypes.POLYFSS );
	    }
	}


	void addFaultSurveyCollectionTreeInfo( TreeInfo treeinfo, SurveyCollection coll )
	{
	    // Survey collections are walked the same way, listing only fault-stick polyline sets.
	    TreeInfo newtreeinfo = treeinfo.add( coll, coll.Name );
	    if ( coll.SurveyCollections!=null && coll.SurveyCollectionCount > 0 )
	    {
		foreach ( SurveyCollection subcoll in coll.SurveyCollections )
		    addFaultSurveyCollectionTreeInfo( newtreeinfo, subcoll );
	    }

	    foreach ( PolylineSet flsls in coll.PolylineSets)
	    { if ( flsls.Type == PolylineType.FaultStickSet )
		  newtreeinfo.add( flsls, flsls.Name, false, Utils.ZDomain.getType( flsls.Domain ),
				   flsls.Domain.UnitMeasurement, SubTypes.POLYFSS );
	    }
	}


	/// <summary>
	/// Because nodes are attached when created, any interpretation collection under the seismic
	/// root makes the count positive. Null is returned only when there is none.
	/// </summary>
	TreeInfo getFaultInterpFromSeisRoot()
	{
	    TreeInfo ti = new TreeInfo( seisroot_, "Faults from Seismic root", "", false, Utils.ZDomain.Type.NONE, null );
	    foreach ( InterpretationCollection intcoll in seisroot_.InterpretationCollections )
	    {
		addFaultInterpretationCollectionTreeInfo( ti, intcoll );
	    }

	    if ( ti.Count <= 0 ) return null;
	    return ti;
	}


	/// <summary>
	/// Gathers fault sticks from the seismic project's interpretation, seismic and survey
	/// collections, in that order, under one node named after the project.
	/// </summary>
	TreeInfo getFaultInterpFromSeisProj()
	{
	    TreeInfo ti = new TreeInfo( seisproj_, seisproj_.Name );
	    foreach ( InterpretationCollection intcoll in seisproj_.InterpretationCollections )
	    {
		addFaultInterpretationCollectionTreeInfo( ti, intcoll );
	    }

	    if ( seisproj_.SeismicCollections!=null )
	    {
		foreach ( SeismicCollection seiscoll in seisproj_.SeismicCollections )
		{
		    addFaultSeismicCollectionTreeInfo( ti, seiscoll );
		}
	    }

	    if ( seisproj_.SurveyCollections!=null )
	    {
		foreach ( SurveyCollection surscoll in seisproj_.SurveyCollections )
		{
		    addFaultSurveyCollectionTreeInfo( ti, surscoll );
		}
	    }
	    
	    if ( ti.Count <= 0 ) return null;
	    return ti;
	}


	/// <summary>
	/// Lists fault-stick polyline sets among the project's root objects and, through
	/// getPolylineFSSSetCollInfo, inside its collections. Returns null when there is no current
	/// project or nothing was found.
	/// </summary>
	internal static TreeInfo getLoosePolylineFSSSetTreeInfo()
	{
	    Project prj = PrjInfoWorkPackage.currentProject();
	    if ( prj == null ) return null;

	    TreeInfo ti = new TreeInfo( prj, prj.Name, "", false, Utils.ZDomain.Type.NONE, null );

	    List<IIdentifiable> flsss = Utils.getRootObjectsOfType( typeof(PolylineSet) );
	    if ( flsss.Count > 0)
	    {
		foreach ( IIdentifiable idble in flsss)
		{
		    PolylineSet pls = idble as PolylineSet;
		    if ( pls.Type == PolylineType.FaultStickSet  )
			ti.add( pls, pls.Name, false, Utils.ZDomain.getType( pls.Domain ), pls.Domain.UnitMeasurement, Utils.subTypeOf( pls.Type ) );
		}
	    }
	    
	    foreach ( Collection coll in prj.Collections )
	    {
		TreeInfo coll_ti = getPolylineFSSSetCollInfo( coll );
		if ( coll_ti != null )
		    ti.Add( coll_ti );
	    }

	    if ( ti.Count > 0 ) return ti;
	    return null;
	}


	internal static TreeInfo getPolylineFSSSetCollInfo( Collection coll )
	{
	    TreeInfo ti = new TreeInfo( coll, coll.Name );

	    Type pltype = typeof(PolylineSet);
	    foreach ( IDomainObject idomo in coll )
	    {
		// The exact type match skips subclasses of PolylineSet. Only sets of type FaultStickSet
		// are added.
		if ( idomo.GetType() == pltype && idomo is PolylineSet )
		{
		    PolylineSet pls = idomo as PolylineSet;
		    if ( pls.Type == PolylineType.FaultStickSet  )
			ti.add( pls, pls.Name, false, Utils.ZDomain.getType( pls.Domain ), pls.Domain.UnitMeasurement, Utils.subTypeOf( pls.Type ) );
		}
	    }
	    
	    foreach ( Collection subcoll in coll.Collections )
	    {
		TreeInfo subcoll_ti = getPolylineFSSSetCollInfo( subcoll );
		if ( subcoll_ti != null )
		    ti.Add( subcoll_ti );
	    }

	    // Returning null for empty branches lets callers prune them.
	    if ( ti.Count > 0 ) return ti;
	    return null;
	}
	

	/// <summary>
	/// Combines the three fault trees. Loose polylines form the root when present, with the project
	/// tree and then the root tree attached. Otherwise the project tree becomes the root with the
	/// root tree below it, or the root tree stands alone.
	/// </summary>
	internal TreeInfo getFaultInterpretationCollectionTreeInfo()
	{
	    TreeInfo ti = getLoosePolylineFSSSetTreeInfo();
	    
	    // The seismic root tree is built before the project tree but attached after it.
	    TreeInfo seisroot_coll = getFaultInterpFromSeisRoot();
	    TreeInfo seisproj_coll = getFaultInterpFromSeisProj();

	    if ( ti == null )
		ti = seisproj_coll;
	    else if ( seisproj_coll != null )
		ti.Add( seisproj_coll );
	    
	    if ( ti == null )
		ti = seisroot_coll;
	    else if ( seisroot_coll != null )
		ti.Add( seisroot_coll );

	    // When nothing is found, a placeholder node is sent so the reply always carries a tree.
	    if ( ti == null )
		ti = new TreeInfo( "Faults", "<None found>", "", false, Utils.ZDomain.Type.NONE, null );
	    
	    return ti;
	}


	internal void getFaultList()
	{
	    putEndPacket( getFaultInterpretationCollectionTreeInfo() );
	}
    }
}
