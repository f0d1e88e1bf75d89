/*
 * Answers one of two requests, chosen in doInit from req_: either it builds a TreeInfo hierarchy
 * of the current project or it reports which data-type keys occur in it. Either way the result
 * goes out as a single end packet. The tree path joins loose root objects, the well tree,
 * interpretation collections and the seismic tree. Seismic and well trees are built in two passes:
 * first a skeleton of collection nodes, then walkers that revisit every node to attach cubes, 2D
 * line sets or boreholes. Both paths read fields that this class uses but does not declare:
 * project_, seisproj_, seisroot_, wellroot_ and reqid_.
 */
using System.Linq;
namespace galvoVan
{
using System.Collections.Generic;
using Slb.Ocean.Basics;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Prestack;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObjectExtensions.Prestack;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Units;

using static galvoVan.Utils;

 using System;
 using Slb.Ocean.Geometry;


internal class PetrelProjectTreeInfoWorkPackage : PetrelProjectTreeWorkerPackage
{
    protected bool is2d_;

    protected override CommandType commandType() { return CommandType.INF; }

    internal PetrelProjectTreeInfoWorkPackage( DataAccessContext ct )
	    : base(ct) {}

    /// <summary>
    /// Fails only when objInit fails. A req_ that is neither list_arg nor type_present leaves
    /// worker_ unchanged and still returns true.
    /// </summary>
    protected override bool doInit()
    {
	if ( !objInit() )
	    return false;
	
	if ( req_ == list_arg )
	    worker_ = new WorkPackage.Worker(getPetrelTreeList);
	else if ( req_ == type_present )
	    worker_ = new WorkPackage.Worker(getPetrelDataTypePresent);


	return true;
    }


    /// <summary>
    /// The tree is null when there is no current project, and it is sent as is.
    /// </summary>
    internal void getPetrelTreeList()
    {
	putEndPacket(getTreeInfoOfAllPetrelTree());
    }


    /// <summary>
    /// Keys for the type-present reply; each present type adds its key once to a HashSet, and
    /// sKeyAllObject is always included.
    /// </summary>
    internal static string sKeyPointSet = "PointSet";
    internal static string sKeyPolylineSet = "PolylineSet";
    internal static string sKeyRHFS = "RegularHeightFieldSurface";
    internal static string sKeyStructuredSurface = "StructuredSurface";
    internal static string sKeyWavelet = "Wavelet";
    internal static string sKey3DSeismic = "SeismicCube";
    internal static string sKey2DSeismic = "SeismicLine2DCollection";
    internal static string sKey3DHorizon = "HorizonInterpretation3D";
    internal static string sKey2DHorizon = "HorizonInterpretation2D";
    internal static string sKeyFault = "FaultInterpretation";
    internal static string sKeyAllObject = "AllObjects";
    internal static string sKeyBorehole = "Borehole";


    /// <summary>
    /// HashSet.Add returns true only for a new key, so nrfnd counts the two target keys present so
    /// far, and the loop ends once both are there. Example: datatypes already holds Fault, so nrfnd
    /// starts at 1; the first NONE or GENBOUNDARYPOLY set adds PolylineSet, nrfnd reaches 2 and the
    /// method returns.
    /// </summary>
    internal void addPolylineTypes( HashSet<string> datatypes, IEnumerable<PolylineSet> plnsets )
    {
	var targets = new HashSet<string>();
	targets.Add( sKeyFault );
	targets.Add( sKeyPolylineSet );
	if ( targets.IsSubsetOf(datatypes) ) return;

	int nrfnd = ( datatypes.Intersect(targets) ).Count();
	foreach ( var plnset in plnsets )
	{
	    var subtype = Utils.subTypeOf(plnset.Type);
	    // && binds tighter than ||, and short-circuiting means Add runs only for a matching
	    // subtype; other subtypes add nothing.
	    if ( (subtype == SubTypes.POLYFSS && datatypes.Add(sKeyFault))
		 || (subtype == SubTypes.NONE || subtype == SubTypes.GENBOUNDARYPOLY) && datatypes.Add(sKeyPolylineSet) )
		nrfnd++;
	    if ( nrfnd == targets.Count )
		return;
	}
    }


    /// <summary>
    /// Recurses through nested collections, adding keys for the content counts of each level;
    /// wavelets are not checked here.
    /// </summary>
    internal void getDataTypesFromCollection( HashSet<string> datatypes, IEnumerable<Collection> colls )
    {
	foreach ( var coll in colls )
	{
	    if ( coll.PointSetCount > 0 )
		datatypes.Add( sKeyPointSet );
	    if ( coll.PolylineSetCount > 0 )
		addPolylineTypes( datatypes, coll.PolylineSets );
	    if ( coll.RegularHeightFieldSurfaceCount > 0 )
		datatypes.Add( sKeyRHFS );
	    if ( coll.StructuredSurfaceCount > 0 )
		datatypes.Add( sKeyStructuredSurface );
	    if ( coll.CollectionCount > 0 )
		getDataTypesFromCollection( datatypes, coll.Collections );
	}
    }


    /// <summary>
    /// Recurses through nested seismic collections; cubes map to sKey3DSeismic and 2D line
    /// collections to sKey2DSeismic.
    /// </summary>
    internal void getDataTypesFromSeismicCollection( HashSet<string> datatypes, IEnumerable<SeismicCollection> seiscolls )
    {
	foreach ( var seiscoll in seiscolls )
	{
	    if ( seiscoll.SeismicCubeCount > 0 )
		datatypes.Add( sKey3DSeismic );
	    if ( seiscoll.PointSetCount > 0 )
		datatypes.Add( sKeyPointSet );
	    if ( seiscoll.PolylineSetCount > 0 )
		addPolylineTypes( datatypes, seiscoll.PolylineSets );
	    if ( seiscoll.WaveletCount > 0 )
		datatypes.Add( sKeyWavelet );
	    if ( seiscoll.SeismicLine2DCollectionCount > 0 )
		datatypes.Add( sKey2DSeismic );
	    if ( seiscoll.SeismicCollectionCount > 0 )
		getDataTypesFromSeismicCollection( datatypes, seiscoll.SeismicCollections );
	}
    }


    /// <summary>
    /// Survey collections can hold both seismic collections and nested survey collections, so both
    /// branches are followed.
    /// </summary>
    internal void getDataTypesFromSurveyCollection( HashSet<string> datatypes, IEnumerable<SurveyCollection> survcolls )
    {
	foreach ( var survcoll in survcolls )
	{
	    if ( survcoll.PointSetCount > 0 )
		datatypes.Add( sKeyPointSet );
	    if ( survcoll.PolylineSetCount > 0 )
		addPolylineTypes( datatypes, survcoll.PolylineSets );
	    if ( survcoll.SeismicCollectionCount > 0 )
		getDataTypesFromSeismicCollection( datatypes, survcoll.SeismicCollections );
	    if ( survcoll.SurveyCollectionCount > 0 )
		getDataTypesFromSurveyCollection( datatypes, survcoll.SurveyCollections );
	}
    }


    /// <summary>
    /// Horizon keys come from each horizon's own 3D and 2D child counts, so one horizon can add
    /// both keys.
    /// </summary>
    internal void getDataTypesFromInterpretationCollection(
	HashSet<string> datatypes, IEnumerable<InterpretationCollection> interpcolls )
    {
	foreach ( var interpcoll in interpcolls )
	{
	    if ( interpcoll.PointSetCount > 0 )
		datatypes.Add( sKeyPointSet );
	    if ( interpcoll.PolylineSetCount > 0 )
		addPolylineTypes( datatypes, interpcoll.PolylineSets );
	    if ( interpcoll.RegularHeightFieldSurfaceCount > 0 )
		datatypes.Add( sKeyRHFS );
	    if ( interpcoll.StructuredSurfaceCount > 0 )
		datatypes.Add( sKeyStructuredSurface );
	    if ( interpcoll.FaultInterpretationCount > 0 && !datatypes.Contains(sKeyFault) )
		datatypes.Add( sKeyFault );
	    if ( interpcoll.HorizonInterpretationCount > 0 )
	    {
		foreach ( var hor in interpcoll.HorizonInterpretations )
		{
		    if ( hor.HorizonInterpretation3DCount > 0 )
			datatypes.Add( sKey3DHorizon );
		    if ( hor.HorizonInterpretation2DCount > 0 )
			datatypes.Add( sKey2DHorizon );
		}
	    }

	    if ( interpcoll.CollectionCount > 0 )
		getDataTypesFromCollection( datatypes, interpcoll.Collections );
	    if ( interpcoll.InterpretationCollectionCount > 0 )
		getDataTypesFromInterpretationCollection( datatypes, interpcoll.InterpretationCollections );
	}
    }


    /// <summary>
    /// False when wellroot_ is null; otherwise true if the root borehole collection holds boreholes
    /// directly or holds sub-collections.
    /// </summary>
    internal bool hasBorehole()
    {
	bool found = false;
	if ( wellroot_ != null )
	    found = wellroot_.BoreholeCollection.Count > 0 || wellroot_.BoreholeCollection.BoreholeCollectionCount > 0;
	return found;
    }


    /// <summary>
    /// Unlike getDataTypesFromCollection, this also checks wavelets and walks every sub-collection
    /// without checking CollectionCount first; a null collection adds nothing.
    /// </summary>
    internal void getLooseDataTypeForProjectColl( HashSet<string> datatypes, Collection coll )
    {
	if ( coll == null ) return;

	if ( coll.PointSetCount > 0 )
	    datatypes.Add( sKeyPointSet );
	if ( coll.PolylineSetCount > 0 )
	    addPolylineTypes( datatypes, coll.PolylineSets );
	if ( coll.RegularHeightFieldSurfaceCount > 0 )
	    datatypes.Add( sKeyRHFS );
	if ( coll.StructuredSurfaceCount > 0 )
	    datatypes.Add( sKeyStructuredSurface );
	if ( coll.WaveletCount > 0 )
	    datatypes.Add( sKeyWavelet );

	foreach ( var subcoll in coll.Collections )
	    getLooseDataTypeForProjectColl( datatypes, subcoll );
    }

    /// <summary>
    /// Each source is optional: the project part is skipped when project_ is null and the seismic
    /// part when seisproj_ is null.
    /// </summary>
    internal void getPetrelDataTypePresent()
    {
	var  datatypes = new HashSet<string>();
	datatypes.Add( sKeyAllObject );

	if ( hasBorehole() )
	    datatypes.Add( sKeyBorehole );

	if ( project_ != null )
	{
	    if ( project_.PointSetCount > 0 )
		datatypes.Add( sKeyPointSet );
	    if ( project_.PolylineSetCount > 0 )
		addPolylineTypes( datatypes, project_.PolylineSets );
	    if ( project_.RegularHeightFieldSurfaceCount > 0 )
		datatypes.Add( sKeyRHFS );
	    if ( project_.StructuredSurfaceCount > 0 )
		datatypes.Add( sKeyStructuredSurface );
	    if ( project_.WaveletCount > 0 )
		datatypes.Add( sKeyWavelet );

	    foreach ( var coll in project_.Collections )
		getLooseDataTypeForProjectColl( datatypes, coll );
	}

	if ( seisproj_ != null )
	{
	    if ( seisproj_.WaveletCount > 0 )
		datatypes.Add( sKeyWavelet );
	    if ( seisproj_.InterpretationCollectionCount > 0 )
		getDataTypesFromInterpretationCollection( datatypes, seisproj_.InterpretationCollections );

	    if ( seisproj_.SeismicCollectionCount > 0 )
		getDataTypesFromSeismicCollection( datatypes, seisproj_.SeismicCollections );
	    if ( seisproj_.SurveyCollectionCount > 0 )
		getDataTypesFromSurveyCollection( datatypes, seisproj_.SurveyCollections );
	}

	// The keys are packed as one string array tagged with reqid_, so the client gets the whole set
	// in a single end packet.
	var packet = new NetworkRequestPacket.SimpleFiller().add(datatypes.ToArray()).get(reqid_);
	putEndPacket( packet );
    }

    /// <summary>
    /// Leaf entries take their z-domain type and unit from the object's Domain; the third argument
    /// is false here and is passed true only for 2D horizons and 2D line collections.
    /// </summary>
    private void addTreeInfo( TreeInfo ti, IEnumerable<PointSet> ptscoll )
    {
	foreach ( var ps in ptscoll )
	    ti.add( ps, ps.Name, false, Utils.ZDomain.getType(ps.Domain), ps.Domain.UnitMeasurement, SubTypes.NONE );
    }

    private void addTreeInfo( TreeInfo ti, IEnumerable<PolylineSet> plcoll )
    {
	foreach ( PolylineSet pls in plcoll )
	    ti.add( pls, pls.Name, false, Utils.ZDomain.getType(pls.Domain), pls.Domain.UnitMeasurement,
		    Utils.subTypeOf(pls.Type) );
    }

    /// <summary>
    /// A node is built for each collection and filled recursively, but it is attached only if it
    /// has children, so empty branches are pruned; null entries are skipped.
    /// </summary>
    internal void addTreeInfo( TreeInfo ti, IEnumerable<Collection> colls )
    {
	foreach ( var c in colls )
	{
	    if ( c==null ) continue;

	    TreeInfo tic = new TreeInfo( c, c.Name );

	    if ( c.RegularHeightFieldSurfaceCount > 0 )
	    {
		foreach ( RegularHeightFieldSurface hs in c.RegularHeightFieldSurfaces )
		    tic.add( hs, hs.Name, false, Utils.ZDomain.getType(hs.Domain),
				   hs.Domain.UnitMeasurement, SubTypes.NONE );
	    }

	    if ( c.StructuredSurfaceCount > 0 )
	    {
		foreach ( StructuredSurface ss in c.StructuredSurfaces )
		    tic.add( ss, ss.Name, false, Utils.ZDomain.getType(ss.Domain),
				   ss.Domain.UnitMeasurement, SubTypes.NONE);
	    }

	    if ( c.PointSetCount > 0 )
		addTreeInfo( tic, c.PointSets );
	    if ( c.PolylineSetCount > 0 )
		addTreeInfo( tic, c.PolylineSets );
	    if ( c.CollectionCount > 0 )
		addTreeInfo( tic, c.Collections );

	    if ( tic.Count > 0 )
		ti.Add( tic );
	}
    }

    internal void addTreeInfo( TreeInfo ti, IEnumerable<Wavelet> wavcoll )
    {
	foreach ( Wavelet w in wavcoll )
	    ti.add( w, w.Name, false, Utils.ZDomain.getType(w.Domain), w.Domain.UnitMeasurement,
		       SubTypes.NONE );
    }

    /// <summary>
    /// ti is passed by ref because it may be null: the first non-empty interpretation node then
    /// becomes ti itself, and later ones are appended to it.
    /// </summary>
    internal void addTreeInfo( ref TreeInfo ti, IEnumerable<InterpretationCollection> intcolls )
    {
	if ( intcolls == null ) return;

	TreeInfo interpti = null;
	foreach ( var ic in intcolls )
	{
	    interpti = new TreeInfo( ic, ic.Name );
	    // Nested interpretation collections are filled first, so they come before this level's
	    // horizons, surfaces and faults in the node.
	    addTreeInfo( ref interpti, ic.InterpretationCollections );
	    if ( ic.HorizonInterpretationCount > 0 )
	    {
		// A horizon with both 3D and 2D children is added twice, once with the 2D flag false and
		// once with it true.
		foreach ( HorizonInterpretation h in ic.HorizonInterpretations )
		{
		    if ( h.HorizonInterpretation3Ds != null && h.HorizonInterpretation3DCount > 0)
			interpti.add( h, h.Name, false, Utils.ZDomain.getType(h.Domain),
					    h.Domain.UnitMeasurement, SubTypes.NONE );
		    if ( h.HorizonInterpretation2Ds != null && h.HorizonInterpretation2DCount > 0 )
			interpti.add( h, h.Name, true, Utils.ZDomain.getType(h.Domain),
				          h.Domain.UnitMeasurement, SubTypes.NONE );
		}
	    }
	    if ( ic.RegularHeightFieldSurfaceCount > 0 )
	    {
		foreach ( RegularHeightFieldSurface hs in ic.RegularHeightFieldSurfaces )
		    interpti.add( hs, hs.Name, false, Utils.ZDomain.getType(hs.Domain),
				      hs.Domain.UnitMeasurement, SubTypes.NONE );
	    }
	    if ( ic.FaultInterpretationCount > 0 )
	    {
		foreach ( FaultInterpretation f in ic.FaultInterpretations )
		    interpti.add( f, f.Name, false, Utils.ZDomain.getType(f.Domain),
				      f.Domain.UnitMeasurement, SubTypes.NONE );
	    }

	    if ( ic.PointSetCount > 0 )
		addTreeInfo( interpti, ic.PointSets );
	    if ( ic.PolylineSetCount > 0 )
		addTreeInfo( interpti, ic.PolylineSets );
	    if ( ic.CollectionCount > 0 )
		addTreeInfo( interpti, ic.Collections );

	    if ( interpti != null && interpti.Count > 0 )
	    {
		if ( ti == null )
		    ti = interpti;
		else
		    ti.Add( interpti );
	    }
	}
    }


    /// <summary>
    /// Returns at once if ti is null; a seismic collection whose SeismicCollections is null is
    /// skipped, and only points, polylines and wavelets are read, with no recursion into
    /// sub-collections.
    /// </summary>
    internal void addTreeInfo( TreeInfo ti, IEnumerable<SeismicCollection> seiscolls )
    {
	if ( seiscolls == null || ti == null ) return;

	foreach ( var sc in seiscolls )
	{
	    if ( sc.SeismicCollections == null ) continue;

	    TreeInfo collti = new TreeInfo( sc, sc.Name );
	    if ( sc.PointSetCount > 0 )
		addTreeInfo( collti, sc.PointSets );
	    if ( sc.PolylineSetCount > 0)
		addTreeInfo( collti, sc.PolylineSets );
	    if ( sc.WaveletCount > 0 )
		addTreeInfo( collti, sc.Wavelets );

	    if ( collti.Count > 0 )
		ti.Add( collti );
	}
    }


    /// <summary>
    /// A survey node is attached only when it holds more than one child node.
    /// </summary>
    internal void addTreeInfo( TreeInfo ti, IEnumerable<SurveyCollection> survcolls )
    {
	if ( survcolls == null ) return;

	TreeInfo collti = null;
	foreach ( var sc in survcolls )
	{
	    collti = new TreeInfo( sc, sc.Name );
	    if ( sc.SurveyCollectionCount > 0 )
		addTreeInfo( collti, sc.SurveyCollections );
	    if ( sc.PointSetCount > 0 )
		addTreeInfo( collti, sc.PointSets );
	    if ( sc.PolylineSetCount > 0 )
		addTreeInfo( collti, sc.PolylineSets );

	    if ( collti.Count > 1 )
		ti.Add( collti );
	}
    }


    /// <summary>
    /// Returns null when the seismic project has neither seismic nor survey collections. Otherwise
    /// loose seismic-collection objects come first, then the collection skeletons, then
    /// project-level wavelets; cubes and line sets are added later by getSeisTreeInfo.
    /// </summary>
    internal TreeInfo getSeismicTreeCollectionTreeInfo()
    {
	if ( seisproj_.SeismicCollections == null
	  && seisproj_.SurveyCollections == null ) return null;

	TreeInfo treeinfo = new TreeInfo( seisproj_, seisproj_.Name );

	TreeInfo looseti = PrjInfoWorkPackage.findLooseObjsOfType( typeof(SeismicCollection), null );
	if ( looseti != null )
	    treeinfo.Add( looseti );

	if ( seisproj_.SeismicCollections != null )
	{
	    foreach ( SeismicCollection coll in seisproj_.SeismicCollections )
		addSeisCollInfo( treeinfo, coll );
	}

	if ( seisproj_.SurveyCollections != null )
	{
	    foreach ( SurveyCollection coll in seisproj_.SurveyCollections )
		addSurvCollInfo( treeinfo, coll );
	}

	if ( seisproj_.Wavelets != null )
	{
	    foreach ( Wavelet coll in seisproj_.Wavelets )
		treeinfo.add( coll, coll.Name, false, Utils.ZDomain.getType(coll.Domain),
			      coll.Domain.UnitMeasurement, SubTypes.NONE );
	}

	return treeinfo;
    }


    /// <summary>
    /// Null-safe tests so the recursive builders can be given a null collection.
    /// </summary>
    protected bool hasSubColls( SeismicCollection coll )
    {
	return coll != null && coll.SeismicCollectionCount > 0;
    }


    protected bool hasSubColls( SurveyCollection coll )
    {
	return coll != null && coll.SurveyCollectionCount > 0;
    }


    protected bool hasSubColls( BoreholeCollection coll )
    {
	return coll != null && coll.BoreholeCollectionCount > 0;
    }


    protected bool hasSeisColls( SurveyCollection coll )
    {
	return coll != null && coll.SeismicCollectionCount > 0;
    }


    /// <summary>
    /// Collection nodes carry no domain or unit, so they get ZDomain NONE and a null unit. The node
    /// returned by add becomes the parent for sub-collections and contents.
    /// </summary>
    protected void addSeisCollInfo( TreeInfo treeinfo, SeismicCollection coll )
    {
	TreeInfo collti = treeinfo.add( coll, coll.Name, false, Utils.ZDomain.Type.NONE,
		                    null, SubTypes.NONE );

	if ( hasSubColls(coll) )
	{
	    foreach ( var seiscoll in coll.SeismicCollections )
		addSeisCollInfo( collti, seiscoll );
	}
	if ( coll.PointSetCount > 0)
	{
	    foreach ( PointSet seispts in coll.PointSets )
		collti.add( seispts, seispts.Name, false, Utils.ZDomain.getType(seispts.Domain),
			    seispts.Domain.UnitMeasurement, SubTypes.NONE );
	}
	if ( coll.PolylineSetCount > 0 )
	{
	    foreach ( PolylineSet seispls in coll.PolylineSets )
		collti.add( seispls, seispls.Name, false, Utils.ZDomain.getType(seispls.Domain),
			    seispls.Domain.UnitMeasurement, Utils.subTypeOf(seispls.Type) );
	}
	if ( coll.WaveletCount > 0 )
	{
	    foreach ( Wavelet wav in coll.Wavelets )
		collti.add( wav, wav.Name, false, Utils.ZDomain.getType(wav.Domain),
			    wav.Domain.UnitMeasurement, SubTypes.NONE );
	}
    }


    /// <summary>
    /// Seismic collections inside the survey are attached before nested surveys, points and
    /// polylines.
    /// </summary>
    protected void addSurvCollInfo( TreeInfo treeinfo, SurveyCollection coll )
    {
	TreeInfo collti = treeinfo.add( coll, coll.Name, false, Utils.ZDomain.Type.NONE,
		                    null, SubTypes.NONE );

	if ( hasSeisColls(coll) )
	    foreach ( var seiscoll in coll.SeismicCollections )
		addSeisCollInfo( collti, seiscoll );

	if ( hasSubColls(coll) )
	{
	    foreach ( var subcoll in coll.SurveyCollections )
		addSurvCollInfo( collti, subcoll );
	}

	if ( coll.PointSetCount > 0)
	{
	    foreach ( PointSet ps in coll.PointSets )
		collti.add( ps, ps.Name, false, Utils.ZDomain.getType(ps.Domain),
			    ps.Domain.UnitMeasurement, SubTypes.NONE );
	}

	if ( coll.PolylineSetCount > 0 )
	{
	    foreach ( PolylineSet pls in coll.PolylineSets )
		collti.add( pls, pls.Name, false, Utils.ZDomain.getType(pls.Domain),
			    pls.Domain.UnitMeasurement, Utils.subTypeOf(pls.Type) );
	}
    }

    /// <summary>
    /// Nested line-set collections are added under the same treeinfo as this one, not under its
    /// node, so the nesting is flattened into siblings.
    /// </summary>
    internal void addLineSetInfo( TreeInfo treeinfo, SeismicLine2DCollection lset )
    {
	treeinfo.add( lset, lset.Name, true, Utils.ZDomain.getType(lset.Domain),
		      lset.Domain.UnitMeasurement, SubTypes.NONE );
	if ( lset.SeismicLine2DCollections != null && lset.SeismicLine2DCollectionCount > 0 )
	{
	    foreach ( SeismicLine2DCollection subset in lset.SeismicLine2DCollections )
		addLineSetInfo( treeinfo, subset );
	}
    }


    protected bool hasDirectLineSets( SeismicCollection coll )
    {
	return coll != null && coll.SeismicLine2DCollectionCount > 0;
    }


    /// <summary>
    /// Walks the whole finished tree; only nodes that wrap a SeismicCollection gain line-set
    /// children, and the new children are visited too but add nothing.
    /// </summary>
    internal void addLineSets( TreeInfo treeinfo )
    {
	SeismicCollection seiscoll = treeinfo.obj_ as SeismicCollection;
	if ( seiscoll != null )
	{
	    if ( hasDirectLineSets(seiscoll) )
	    {
		foreach ( SeismicLine2DCollection lset in seiscoll.SeismicLine2DCollections )
		    addLineSetInfo( treeinfo, lset );
	    }
	}

	foreach ( TreeInfo ti in treeinfo )
	    addLineSets( ti );
    }


    /// <summary>
    /// For a node that wraps a SeismicLine2DCollection, each line is added without domain or unit,
    /// and the walk continues into every child.
    /// </summary>
    internal void addLines( TreeInfo treeinfo )
    {
	SeismicLine2DCollection sc = treeinfo.obj_ as SeismicLine2DCollection;
	if ( sc != null )
	{
	    var iter = sc.GetEnumerator();
	    while ( iter.MoveNext() )
	    {
		treeinfo.add( iter.Current, iter.Current.Name, false, Utils.ZDomain.Type.NONE,
			      null, SubTypes.NONE );
	    }
	}

	foreach ( TreeInfo ti in treeinfo )
	    addLines( ti );
    }


    /// <summary>
    /// Cubes are attached to collection nodes; cube nodes then gain their own child cubes, because
    /// the recursion also visits the cube nodes just added.
    /// </summary>
    internal void addCubes( TreeInfo treeinfo )
    {
	SeismicCollection seiscoll = treeinfo.obj_ as SeismicCollection;
	if ( seiscoll != null && seiscoll.SeismicCubes != null )
	{
	    foreach ( SeismicCube sc in seiscoll.SeismicCubes )
		treeinfo.add( sc, sc.Name, false, Utils.ZDomain.getType(sc.Domain),
			      sc.Domain.UnitMeasurement, SubTypes.NONE );
	}

	SeismicCube singlecube = treeinfo.obj_ as SeismicCube;
	if ( singlecube != null && singlecube.SeismicCubes != null )
	{
	    foreach ( SeismicCube sc in singlecube.SeismicCubes )
		treeinfo.add( sc, sc.Name, false, Utils.ZDomain.getType(sc.Domain),
			      sc.Domain.UnitMeasurement, SubTypes.NONE );
	}

	foreach ( TreeInfo ci in treeinfo )
	    addCubes( ci );
    }

    /// <summary>
    /// The order matters: the collection skeleton must exist before addCubes and addLineSets walk
    /// it. Prestack data sets are attached after those passes, so neither pass walks them.
    /// </summary>
    internal TreeInfo getSeisTreeInfo()
    {
	TreeInfo treeinfo = getSeismicTreeCollectionTreeInfo();
	addCubes( treeinfo );
	addLineSets( treeinfo );

	TreeInfo prestackti = PrjInfoWorkPackage.findLooseObjsOfType( typeof(PrestackDataSet), null );
	if ( prestackti != null )
	    treeinfo.Add( prestackti );

	addTreeInfo( ref treeinfo, seisproj_.InterpretationCollections );
	return treeinfo;
    }

    /// <summary>
    /// Collects into list every 2D line collection under coll, depth first, including nested
    /// seismic collections; a null coll adds nothing.
    /// </summary>
    internal void addLine2DColls( List<SeismicLine2DCollection> list, SeismicCollection coll )
    {
	if (coll == null) return;

	foreach ( SeismicLine2DCollection lset in coll.SeismicLine2DCollections )
	    list.Add( lset );
	foreach ( SeismicCollection subcoll in coll.SeismicCollections )
	    addLine2DColls( list, subcoll );
    }


    /// <summary>
    /// Only the collection skeleton is built here; boreholes are attached afterwards by
    /// addBoreholes.
    /// </summary>
    protected void addBoreholeCollectionInfo( TreeInfo treeinfo, BoreholeCollection coll )
    {
	TreeInfo collti = treeinfo.add( coll, coll.Name, false, Utils.ZDomain.Type.NONE,
					null, SubTypes.NONE );

	if ( hasSubColls(coll) )
	{
	    foreach ( BoreholeCollection subcoll in coll.BoreholeCollections )
		addBoreholeCollectionInfo( collti, subcoll );
	}
    }

    /// <summary>
    /// Each borehole is listed in the depth domain with no unit.
    /// </summary>
    internal void addBoreholes( TreeInfo treeinfo )
    {
	BoreholeCollection bhset = treeinfo.obj_ as BoreholeCollection;
	if ( bhset != null && bhset.Count > 0 )
	{
	    var boreiter = bhset.GetEnumerator();
	    while ( boreiter.MoveNext() )
	    {
		Borehole b = boreiter.Current;
		treeinfo.add( b, b.Name, false, Utils.ZDomain.Type.DEPTH,
			      null, SubTypes.NONE );
	    }
	}

	foreach ( TreeInfo ci in treeinfo )
	    addBoreholes( ci );
    }

    /// <summary>
    /// The loose search can also find the root borehole collection; removing it by droid keeps it
    /// from appearing twice. Example: loose children [root, A] become [A]. If nothing is left,
    /// looseti becomes null. The Wells node is returned alone, or is appended to the loose node,
    /// which is then returned.
    /// </summary>
    internal TreeInfo getBoreholeCollectionTreeInfo()
    {
	BoreholeCollection bhroot = wellroot_.HasBoreholeCollection ? wellroot_.BoreholeCollection : null;
	TreeInfo looseti = PrjInfoWorkPackage.findLooseObjsOfType( typeof(BoreholeCollection), null );
	if ( looseti != null && bhroot != null )
	{
	    var wrbhcdroid = bhroot.Droid.ToString();
	    looseti.RemoveAll( delegate(TreeInfo itm) { return itm.droid_ == wrbhcdroid; } );
	    if ( looseti.Count < 1 )
		looseti = null;
	}

	if ( bhroot == null && looseti == null ) return null;

	TreeInfo treeinfo = new TreeInfo( (object)wellroot_, "Wells", "", false, Utils.ZDomain.Type.NONE,
					  null, SubTypes.NONE );
	addBoreholeCollectionInfo( treeinfo, bhroot );
	TreeInfo rettreeinfo = looseti == null ? treeinfo : looseti;
	if ( rettreeinfo != treeinfo ) rettreeinfo.Add( treeinfo );
	return rettreeinfo;
    }

    /// <summary>
    /// Null when there is neither a root borehole collection nor a loose one; otherwise the
    /// skeleton is filled with boreholes.
    /// </summary>
    internal TreeInfo getWellTreeInfo()
    {
	TreeInfo treeinfo = getBoreholeCollectionTreeInfo();
	if ( treeinfo != null ) addBoreholes( treeinfo );
	return treeinfo;
    }


    /// <summary>
    /// Root-level polylines, point sets, surfaces and wavelets hang directly off a project node.
    /// Point sets are tagged POINTS and named through getNameFor. Project collections are added
    /// only if non-empty, and the result is null when nothing was found.
    /// </summary>
    internal static TreeInfo getAllLooseObjTreeInfo()
    {
	Project prj = PrjInfoWorkPackage.currentProject();
	TreeInfo treeinfo = new TreeInfo( (object)prj, prj.Name, "", false, Utils.ZDomain.Type.NONE,
					  null, SubTypes.NONE );

	IEnumerable<IIdentifiable> objsoftype = Utils.getRootObjectsOfType(typeof(PolylineSet));
	foreach ( IIdentifiable iif in objsoftype )
	{
	    PolylineSet v = iif as PolylineSet;
	    treeinfo.add( v, v.Name, false, Utils.ZDomain.getType(v.Domain), v.Domain.UnitMeasurement,
		      Utils.subTypeOf(v.Type) );
	}
	objsoftype = Utils.getRootObjectsOfType(typeof(PointSet));
	foreach ( IIdentifiable iif in objsoftype  )
	{
	    PointSet ps = iif as PointSet;
	    treeinfo.add( ps, Utils.getNameFor(ps), false, Utils.ZDomain.getType(ps.Domain),
			  ps.Domain.UnitMeasurement, SubTypes.POINTS );
	}
	objsoftype = Utils.getRootObjectsOfType(typeof(RegularHeightFieldSurface));
	foreach ( IIdentifiable iif in objsoftype  )
	{
	    RegularHeightFieldSurface hs = iif as RegularHeightFieldSurface;
	    treeinfo.add( hs, Utils.getNameFor(hs), false, Utils.ZDomain.getType(hs.Domain),
			  hs.Domain.UnitMeasurement, SubTypes.NONE );
	}

	objsoftype = Utils.getRootObjectsOfType(typeof(Wavelet));
	foreach ( IIdentifiable iif in objsoftype )
	{
	    Wavelet w = iif as Wavelet;
	    treeinfo.add( w, Utils.getNameFor(w), false, Utils.ZDomain.getType(w.Domain),
			  w.Domain.UnitMeasurement, SubTypes.NONE );
	}

	foreach ( var coll in prj.Collections )
	{
	    TreeInfo collti = getLooseCollInfo( coll );
	    if ( collti != null )
		treeinfo.Add( collti );
	}

	return treeinfo.Count > 0 ? treeinfo : null;
    }

    /// <summary>
    /// Nested Collection members are skipped in the first loop because they are handled after it
    /// through coll.Collections. Members other than polylines and point sets become plain nodes
    /// with no domain or unit. Returns null when the collection is empty.
    /// </summary>
    internal static TreeInfo getLooseCollInfo( Collection coll )
    {
	TreeInfo treeinfo = new TreeInfo( coll, coll.Name );
	foreach ( IDomainObject dobj in coll )
	{
	    if ( dobj == null ) continue;

	    IIdentifiable obj = dobj as IIdentifiable;
	    if ( obj is Collection ) continue;

	    if ( obj is PolylineSet )
	    {
		PolylineSet v = dobj as PolylineSet;
		treeinfo.add( v, v.Name, false, Utils.ZDomain.getType(v.Domain), v.Domain.UnitMeasurement,
		              Utils.subTypeOf(v.Type) );
	    }
	    else if ( obj is PointSet )
	    {
		PointSet ps = obj as PointSet;
		treeinfo.add( ps, Utils.getNameFor(ps), false, Utils.ZDomain.getType(ps.Domain),
			      ps.Domain.UnitMeasurement, SubTypes.POINTS );
	    }
	    else
	    {
		treeinfo.add( obj, Utils.getNameFor(obj), false, Utils.ZDomain.Type.NONE,
			      null, SubTypes.NONE );
	    }
	}

	foreach ( Collection subcoll in coll.Collections )
	{
	    TreeInfo sctreeinfo = getLooseCollInfo(subcoll);
	    if ( sctreeinfo != null )
		treeinfo.Add( sctreeinfo );
	}

	return treeinfo.Count > 0 ? treeinfo : null;
    }


    /// <summary>
    /// Returns null without a current project. If there are no loose objects, an empty project node
    /// is used as the root. The well tree, seisroot_'s interpretation collections and the seismic
    /// tree are then appended in that order.
    /// </summary>
    internal TreeInfo getTreeInfoOfAllPetrelTree()
    {
	Project prj = PrjInfoWorkPackage.currentProject();
	if ( prj == null ) return null;

	TreeInfo treeinfo = getAllLooseObjTreeInfo();

	if ( treeinfo == null )
	    treeinfo = new TreeInfo( (object)prj, prj.Name, "", false, Utils.ZDomain.Type.NONE,
				     null, SubTypes.NONE );

	if ( hasBorehole() )
	    treeinfo.Add( getWellTreeInfo() );

	if ( seisroot_ != null && seisroot_.InterpretationCollectionCount > 0 )
	{
	    // treeinfo is non-null here, so the ref overload appends the interpretation nodes to it
	    // rather than replacing it.
	    addTreeInfo( ref treeinfo, seisroot_.InterpretationCollections );
	}

	TreeInfo stti = getSeisTreeInfo();
	if ( stti != null )
	    treeinfo.Add( stti );

	return treeinfo;
    }
}

} // namespace
