/*
 * Receives point coordinates from a network request, packet by packet, and stores them in the
 * Petrel project as a new point set or polyline set. doInit reads a droid argument or the
 * "<Use-Default>" marker and sets worker_ to writePointSet. On its first call, that method reads
 * the name, z domain, folder name and storage location, acknowledges, and hands worker_ over to
 * writePointSets. Each later packet adds points to ptset_. On the last packet, the data is written
 * in one transaction and an end packet carrying droid_ is returned. firstpacket_, ptset_ and
 * polylineset_ carry state between these calls.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;

using Slb.Ocean.Geometry;
using Slb.Ocean.Data;

namespace galvoVan
{
class PointSetsWriteWorkPackage : PointSetsWorkPackage
{
    protected List<Point3> ptset_;
    protected List<Polyline3> polylineset_;
    protected string newname_;
    protected string newfoldernm_;
    protected string storageloc_;
    protected bool usedefault_;

    protected bool firstpacket_ = true;
    protected Domain zdomain_ = Domain.ELEVATION_TIME;

    override protected CommandType commandType() { return CommandType.WRI; }

    internal PointSetsWriteWorkPackage( DataAccessContext ct )
	: base(ct)
    { }

    override protected bool doInit()
    {
	if ( !pointSetInit() )
	    return false;

	// The literal "<Use-Default>" selects the default parent. Any other value must resolve to a
	// droid, or initialisation fails.
	string argstr = nextArg();
	if ( argstr == "<Use-Default>" )
	    usedefault_= true;
	else if ( !usedefault_ && !getDroid(argstr,out droid_,true) )
	    return false;

	worker_ = writePointSet;
	return true;
    }

    internal SeismicCollection getDefaultSeismicCollection()
    {
	return Utils.getFirst<SeismicCollection>(seisproj_.SeismicCollections);
    }

    internal bool getSeismicCollectionFromDroid()
    {
	string droid = null;
	// The droid is read only when at least three arguments remain. With fewer, it stays null and
	// the call fails.
	if ( haveParsLeft(3) )
	    droid = nextArg();

	if ( droid == null )
	{
	    workFailure( "Cannot read droid argument" );
	    return false;
	}
	if ( droid != "<Use-Default>" )
	{
	    seiscoll_ = getObjForDroid<SeismicCollection>( new Droid( droid ) );
	}

	if ( seiscoll_ == null )
	    seiscoll_ = getDefaultSeismicCollection();

	return true;
    }

    internal bool getDefaultParent()
    {
	// Interpretation collections under seisroot_ take priority. The project-level list is used
	// only when seisroot_ has none.
	bool inseisroot = seisroot_.InterpretationCollectionCount > 0;
	interpcoll_ = Utils.getFirst<InterpretationCollection>( inseisroot ?
			seisroot_.InterpretationCollections :
			seisproj_.InterpretationCollections );
	if ( interpcoll_ == null )
	    return false;

	return true;
    }

    /// <summary>
    /// Without a folder name, interpcoll_ itself is the target. Otherwise a child with that exact
    /// name is reused, or created if none matches.
    /// </summary>
    InterpretationCollection getInterpCollectionForStorage()
    {
	if ( string.IsNullOrEmpty(newfoldernm_) )
	    return interpcoll_;

	foreach ( InterpretationCollection collfold in interpcoll_.InterpretationCollections )
	{
	    if ( collfold.Name == newfoldernm_ )
		return collfold;
	}
	return interpcoll_.CreateInterpretationCollection(newfoldernm_);
    }

    internal void errMsg()
    {
	workFailure( "No valid parents found" );
    }

    internal void writePointSet()
    {
	if ( usedefault_ || !isInterpretationCollExist() )
	{
	    if ( !getDefaultParent() )
		errMsg();
	}

	isSurveyCollExist();

	if ( firstpacket_ )
	{
	    // Only the name is optional here. The z domain, folder name and storage location are read
	    // unconditionally, in this order.
	    if ( haveParsLeft(1) )
		newname_ = nextArg();
	    zdomain_ = Utils.ZDomain.getDomain(nextArg());
	    newfoldernm_ = nextArg();
	    storageloc_ = nextArg();

	    // The switch happens before the acknowledgement, so the next packet is handled by
	    // writePointSets.
	    worker_ = writePointSets;
	    ptset_ = new List<Point3>();
	    firstpacket_ = false;
	    putAckPkt();
	    return;
	}
    }

    internal void writePointSets()
    {
	NetworkRequestPacket incomingPacket = getNextIncomingPacket();
	if ( incomingPacket == null )
	    return ;

	NetworkRequestPacket.Interpreter interpreter = new NetworkRequestPacket.Interpreter( incomingPacket );
	int nrpos = interpreter.getInt();
	double[] xvals = interpreter.getDoubleArr();
	double[] yvals = interpreter.getDoubleArr();
	double[] zvals = interpreter.getDoubleArr();

	// nrpos may be smaller than the arrays but not larger. Any extra array elements are ignored.
	if ( nrpos < 0 || xvals == null || yvals == null || zvals == null
	  || nrpos > xvals.Length || nrpos > yvals.Length || nrpos > zvals.Length )
	{
	    workFailure( "Invalid point data received" );
	    return;
	}

	// Depths are negated on the way in: a received z of 1500 is stored as -1500.
	for ( int idx=0; idx<nrpos; idx++ )
	    ptset_.Add( new Point3( xvals[idx], yvals[idx], -zvals[idx] ) );

	// For polylines, the list is rebuilt on every packet from all points received so far. After
	// the last packet, it holds a single polyline over every point.
	if ( !isPointsSet() )
	{
	    polylineset_ = new List<Polyline3>();
	    polylineset_.Add( new Polyline3(ptset_, true) );
	}

	// The end packet is sent before the final acknowledgement, and the acknowledgement is flagged
	// with isLast.
	if ( incomingPacket.isLast() ) // we are done with the receive-part
	{
	    commitPointSetToDataBase();

	    NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    filler.add( droid_.ToString(), true );
	    NetworkRequestPacket endpacket = filler.get( reqid_ );
	    putEndPacket( endpacket );
	}

	putAckPkt( incomingPacket.isLast() );
    }

    void commitPointSetToDataBase()
    {
	// An empty name falls back to a fixed default.
	if ( newname_.Length == 0 )
	    newname_ = "New OpendTect-Horizon";

	using ( ITransaction transaction = DataManager.NewTransaction() )
	{
	    PointSet pointset = null;
	    PolylineSet polylineset = null;
	    // storageloc_ picks one of three parents: the seismic project, the survey collection, or,
	    // for any other value, the interpretation collection.
	    if ( storageloc_ == "SeismicProject" )
	    {
		if ( seisproj_ == null )
		    errMsg();

		transaction.Lock( seisproj_ );
		SurveyCollection survcoll = null;
		bool isdefaultfolder = string.IsNullOrEmpty(newfoldernm_);

		foreach ( SurveyCollection curcoll in seisproj_.SurveyCollections )
		{
		    // With no folder name, the folder called "PointSet" is reused, or created below.
		    if ( (isdefaultfolder && curcoll.Name == "PointSet")
		      || curcoll.Name == newfoldernm_ )
		    {
			survcoll = curcoll;
			break;
		    }
		}


		if ( survcoll == null )
		{
		    if ( isdefaultfolder )
			survcoll = seisproj_.CreateSurveyCollection("PointSet");
		    else
			survcoll = seisproj_.CreateSurveyCollection( newfoldernm_ );
		}

		// The target collection is locked before the set is created inside it.
		transaction.Lock(survcoll);

		if ( isPointsSet() )
		    pointset = survcoll.CreatePointSet(newname_);
		else
		    polylineset = survcoll.CreatePolylineSet(newname_);
	    }
	    else if ( storageloc_ == "SurveyCollection" )
	    {
		if ( surveycoll_ == null )
		    errMsg();

		transaction.Lock( surveycoll_ );
		SurveyCollection folder = null;
		if ( string.IsNullOrEmpty(newfoldernm_) )
		    folder = surveycoll_;
		else
		{
		    foreach ( SurveyCollection collfold in surveycoll_.SurveyCollections )
		    {
			if ( collfold.Name == newfoldernm_ )
			{
			    folder = collfold;
			    break;
			}
		    }

		    if ( folder == null )
			folder = surveycoll_.CreateSurveyCollection(newfoldernm_);
		}

		transaction.Lock(folder);

		if ( isPointsSet() )
		    pointset = folder.CreatePointSet(newname_);
		else
		    polylineset = folder.CreatePolylineSet(newname_);
	    }
	    else // InterpretationCollection
	    {
		transaction.Lock(interpcoll_);
		InterpretationCollection collfold = getInterpCollectionForStorage();

		if ( isPointsSet() )
		    pointset = collfold.CreatePointSet(newname_);
		else
		    polylineset = collfold.CreatePolylineSet(newname_);
	    }

	    // isPointsSet is the same test used when creating the set, so exactly one of pointset and
	    // polylineset is non-null here.
	    if ( isPointsSet() )
	    {
		pointset.Points = new Point3Set(ptset_);
		pointset.Domain = zdomain_;
	    }
	    else //polylineset
	    {
		polylineset.Polylines = polylineset_;
		polylineset.Domain = zdomain_;
	    }

	    // Nothing is committed until the points and domain have been assigned.
	    transaction.Commit();
	}
    }

}

}
