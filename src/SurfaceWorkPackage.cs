/*
 * Shared base for surface work packages. surfaceInit checks the primary project's seismic root and
 * seismic project, then maps the object type name to a SurfaceType. The get* loaders resolve
 * droid_ to a Petrel domain object, cache it in a protected field and, for several, record its Z
 * domain in zdomtype_. Derived packages call surfaceInit first, set droid_, then call the loader
 * that matches their surface type; the boolean loaders return false when the object is not found.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Core;
using Slb.Ocean.Data;
using System.Collections;

namespace galvoVan
{
internal abstract class SurfaceWorkPackage : DataAccessWorkPackage
{

    protected enum SurfaceType
    {
	COLL,
	HORIZON,
	HOR3D,
	HOR2D,
	FLTSS,
	RHFS,
    STRSUR
    };

    protected enum SurfacePropertyType
    {
        HorizonProperty,
        DictionaryProperty
    };

    protected SeismicRoot		seisroot_;
    protected SeismicProject		seisproj_;
    protected Project			project_;
    protected Collection		collection_;
    protected InterpretationCollection	interpcoll_;
    protected HorizonInterpretation	horinterp_;
    protected HorizonInterpretation3D	horinterp3d_;
    protected IEnumerable<HorizonInterpretation2D>	horinterp2ds_;
    protected RegularHeightFieldSurface 		rhfsurface_;
    protected StructuredSurface 		structuredsurface_;
    protected FaultInterpretation	faultssinterp_;
    protected PolylineSet		polylineset_;
    protected HorizonProperty3D       horizonprop3d_;
    protected DictionaryHorizonProperty3D dictionaryhorizonprop3d_;

    protected SurfaceType		surfacetype_;
    protected SurfacePropertyType       surfacepropertytype_;
    protected Droid			droid_;
    protected Utils.ZDomain.Type	zdomtype_;

    protected override CommandGroup commandGroup() { return CommandGroup.SFC; }

    /// <summary>
    /// Argument value that selects the 3D path in the read package's horizon readers; any other
    /// value means 2D.
    /// </summary>
    protected string			hor3dstr_ = "hor3d";

    /// <summary>
    /// Starts as the polyline-set storage; surfaceInit may change it for fault interpretations.
    /// </summary>
    protected SubTypes			fsstype_ = SubTypes.POLYFSS;

    internal			SurfaceWorkPackage( DataAccessContext ct )
				: base(ct)				{}

    /// <summary>
    /// Must run before any loader. For FaultInterpretation it consumes one extra argument: POLYFSS
    /// or NONE set fsstype_, and any other value leaves it unchanged.
    /// </summary>
    internal bool surfaceInit()
    {
	seisroot_ = SeismicRoot.Get( PetrelProject.PrimaryProject );
	if ( seisroot_ == null )
	    return workFailure( "No seismic root in this Petrel project" );

	project_ = PetrelProject.PrimaryProject;
	if ( project_ == null )
	    return workFailure( "No project found" );

	// The seismic project is taken from the context's project, not from the primary project
	// checked above.
	seisproj_ = SeismicRoot.Get( ctxt_.project_ ).SeismicProject;
	if ( seisproj_ == null )
	    return workFailure( "No seismic data in this Petrel project" );

	switch ( objtyp_ )
	{
	case "HorizonInterpretation":
	    surfacetype_ = SurfaceType.HORIZON;
	    break;
	case "InterpretationCollection":
	    surfacetype_ = SurfaceType.COLL;
	    break;
	case "RegularHeightFieldSurface":
	    surfacetype_ = SurfaceType.RHFS;
	    break;
	case "FaultInterpretation":
	    string ss = nextArg();
	    if ( ss == "POLYFSS" )
		fsstype_ = SubTypes.POLYFSS;
	    else if ( ss == "NONE" )
		fsstype_ = SubTypes.NONE;
	    surfacetype_ = SurfaceType.FLTSS;
	    break;
	case "StructuredSurface":
	surfacetype_ = SurfaceType.STRSUR;
	break;
	default:
	    return notImplWorkFailure( objtyp_ );
	}

	return true;
    }

    protected bool getCollection()
    {
	// The default-placeholder droid is rejected without a lookup.
	if ( droid_.ToString() == "<Use-Default>" )
	    return false;

	collection_ = getObjForDroidNoError<Collection>( droid_ );

	return collection_ != null;
    }

    protected bool getInterpretationCollection()
    {
	if ( droid_.ToString() == "<Use-Default>" )
	    return false;

	interpcoll_ = getObjForDroidNoError<InterpretationCollection>( droid_ );

	return interpcoll_ != null;
    }

    protected bool getHorizonInterpretation()
    {
	horinterp_ = getObjForDroid<HorizonInterpretation>( droid_ );
	if ( horinterp_ == null )
	    return false;

	zdomtype_ = Utils.ZDomain.getType( horinterp_.Domain );
	return true;
    }

    protected bool getHorizonInterpretation3D()
    {
	horinterp3d_ = getObjForDroid<HorizonInterpretation3D>( droid_ );
	return horinterp3d_ != null;
    }

    /// <summary>
    /// Depth-first search: returns seiscol itself when it holds 2D line collections, otherwise the
    /// first such subcollection found, or null.
    /// </summary>
    internal static SeismicCollection getSeisCollWith2D( SeismicCollection seiscol )
    {
	if ( seiscol.SeismicLine2DCollectionCount != 0 )
	    return seiscol;

	foreach ( SeismicCollection subcollection in seiscol.SeismicCollections )
	{
	    SeismicCollection ret = getSeisCollWith2D( subcollection );
	    if ( ret != null ) return ret;
	}

	return null;
    }

    /// <summary>
    /// Accepts a droid for either a whole horizon interpretation or one of its 2D pieces; in the
    /// second case droid_ is replaced by the parent's droid, so later loaders in the package
    /// resolve the parent.
    /// </summary>
    protected bool getHorizonInterpretations2D()
    {
	if ( !getHorizonInterpretation() )
	{
	    HorizonInterpretation2D horinterp2d
		= getObjForDroid<HorizonInterpretation2D>( droid_ );
	    if ( horinterp2d == null )
		return false;
	    droid_ = horinterp2d.HorizonInterpretation.Droid;
	    if ( !getHorizonInterpretation() )
		return false;
	}

	if ( horinterp_.HorizonInterpretation2DCount <= 0 )
	    return false;

	horinterp2ds_ = horinterp_.HorizonInterpretation2Ds;
	return horinterp2ds_ != null;
    }

    protected bool isFaultStickStoredAsPoly()
    {
	return fsstype_ == SubTypes.POLYFSS;
    }

    /// <summary>
    /// Loads the object type chosen by fsstype_. Success needs only one of the two cached fields to
    /// be set, and the Z domain comes from the fault interpretation when that field is set.
    /// </summary>
    protected bool getFaultStickSetInterpretation()
    {
	if ( isFaultStickStoredAsPoly() )
	    polylineset_ = getObjForDroid<PolylineSet>( droid_ );
	else
	    faultssinterp_ = getObjForDroid<FaultInterpretation>( droid_ );

	if ( faultssinterp_ == null && polylineset_ == null )
	    return false;

	if (faultssinterp_ != null)
	    zdomtype_ = Utils.ZDomain.getType( faultssinterp_.Domain );
	else  if (polylineset_ != null)
	    zdomtype_ = Utils.ZDomain.getType( polylineset_.Domain );

	return true;
    }

    protected bool getRegularHeightFieldSurface()
    {
	rhfsurface_ = getObjForDroid<RegularHeightFieldSurface>( droid_ );
	if ( rhfsurface_ == null )
	    return false;

	zdomtype_ = Utils.ZDomain.getType( rhfsurface_.Domain );
	return true;
    }

    protected bool getStructuredSurface()
    {
	structuredsurface_ = getObjForDroid<StructuredSurface>(droid_);
	if (structuredsurface_ == null)
	    return false;

        zdomtype_ = Utils.ZDomain.getType(structuredsurface_.Domain);
        return true;
    }

    /// <summary>
    /// Reads lattice arguments through getLatticeDataFromArgs, then returns the last non-null 3D
    /// interpretation of the horizon, or null.
    /// </summary>
    internal HorizonInterpretation3D getHorizon3DFromInterpretation()
    {
	if ( !getHorizonInterpretation() )
	    return null;

	if ( horinterp_.HorizonInterpretation3DCount <= 0 )
	    return null;

	HorizonInterpretation3D ret = null;

	getLatticeDataFromArgs();

	foreach ( HorizonInterpretation3D hip
			    in horinterp_.HorizonInterpretation3Ds )
	{
	    if ( hip == null ) continue;
	    ret = hip;
	}
	return ret;
    }


    /// <summary>
    /// Returns the 2D piece whose seismic collection holds a 2D line collection whose first line
    /// has l2d's droid; only that first line is compared, and if several pieces match, the last one
    /// wins.
    /// </summary>
    internal HorizonInterpretation2D getHorizon2DFromInterpretation( SeismicLine2D l2d )
    {
	if ( !getHorizonInterpretation() )
	    return null;

	if ( horinterp_.HorizonInterpretation2DCount <= 0 )
	    return null;

	HorizonInterpretation2D ret = null;

	foreach ( HorizonInterpretation2D hip
			    in horinterp_.HorizonInterpretation2Ds )
	{
	    if ( hip == null ) continue;
	    SeismicCollection seiscol = getSeisCollWith2D( hip.SeismicCollection )  ;
	    if ( seiscol == null ) continue;

	    IEnumerator collenum = seiscol.SeismicLine2DCollections.GetEnumerator();
	    while ( collenum.MoveNext() )
	    {
		IEnumerator lineenum
		    = ((SeismicLine2DCollection)collenum.Current).GetEnumerator();
		lineenum.MoveNext();
		SeismicLine2D line = (SeismicLine2D)lineenum.Current;
		if ( line.Droid == l2d.Droid )
		    ret = hip;
	    }

	}
	return ret;
    }

    internal bool getHorizonProperty3D()
    {
        horizonprop3d_ = getObjForDroid<HorizonProperty3D>(droid_);
        return horizonprop3d_ != null;
    }

    internal bool getDictionaryHorizonProperty3D()
    {
        dictionaryhorizonprop3d_ = getObjForDroid<DictionaryHorizonProperty3D>(droid_);
        return dictionaryhorizonprop3d_ != null;
    }
}

} // namespace
