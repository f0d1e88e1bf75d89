/*
 * Answers project-info requests from the network. doInit maps the request keyword to one worker
 * method and consumes any extra arguments into fields (reqobjtype_, inpcoord_). The worker later
 * resolves Petrel objects or project settings and puts one reply packet. Static helpers build
 * TreeInfo trees of objects of one type: root objects first, then a subtree for each project
 * collection, searched recursively, with each entry tagged with its Z domain and unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Data;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Prestack;

namespace galvoVan
{

internal class PrjInfoWorkPackage : DataAccessWorkPackage
{
    /// <summary>
    /// Each keyword is matched against req_ in doInit. input_arg and active_arg are instead
    /// compared with objtyp_ to choose a selection set.
    /// </summary>
    internal const string	name_arg = "Name";
    internal const string	basicinfo_arg = "BasicInfo";
    internal const string	droidtype_arg = "DroidType";
    internal const string	curtree_arg = "TreeCurrent";
    internal const string	latlong_arg = "LatLong";
    internal const string	input_arg = "Input";
    internal const string	active_arg = "Active";
    internal const string	srd_arg = "SRD";
    internal const string	currseissel_arg = "CurrSel_SeisColl";
    internal const string	genexception_arg = "GenException";

    internal Slb.Ocean.Petrel.DomainObject.Project proj_;
    internal string		reqobjtype_;
    /// <summary>
    /// Set only for LatLong requests and read by getLatLong.
    /// </summary>
    internal Point3		inpcoord_;

    protected override CommandGroup commandGroup()
    { return CommandGroup.PRJ; }
    protected override CommandType commandType()
    { return CommandType.INF; }

    internal PrjInfoWorkPackage( DataAccessContext ct )
	: base(ct)
    {
    }

    /// <summary>
    /// Arguments are read here, in order, with nextArg, so the workers only read fields. An unknown
    /// keyword fails the request through notImplWorkFailure.
    /// </summary>
    protected override bool doInit()
    {
	if ( req_ == name_arg )
	    worker_ = getProjName;
	else if ( req_ == basicinfo_arg )
	    worker_ = getBasicInfo;
	else if ( req_ == droidtype_arg )
	    worker_ = getObjType;
	else if ( req_ == srd_arg )
	    worker_ = getSRD;
	else if ( req_ == genexception_arg )
	    worker_ = genException;
	else if ( req_ == curtree_arg )
	{
	    // Gives the type name that getTreeCurrent(ISelectionSet) matches selected objects against.
	    reqobjtype_ = nextArg();
	    worker_ = getTreeCurrent;
	}
	else if ( req_ == latlong_arg )
	{
	    string xstr = nextArg();
	    string ystr = nextArg();
	    string zstr = nextArg();
	    // X and Y fall back to 1e30 when they can't be parsed, and Z falls back to 0. Only X and Y
	    // are then checked with isUdf, before a worker is chosen.
	    inpcoord_ = new Point3( Utils.Num.toDouble(xstr,1e30),
		    		    Utils.Num.toDouble(ystr,1e30),
		    		    Utils.Num.toDouble(zstr,0) );
	    if ( Utils.Num.isUdf(inpcoord_.X) || Utils.Num.isUdf(inpcoord_.Y) )
		return workFailure( "Valid X and Y needed for latlong conversion" );

	    worker_ = getLatLong;
	}
	else if ( req_ == currseissel_arg )
	    worker_ = getCurrSelSeisColl;
	else
	    return notImplWorkFailure( req_ );

	return true;
    }


    /// <summary>
    /// Returns null unless a primary project is open and present.
    /// </summary>
    internal static Slb.Ocean.Petrel.DomainObject.Project currentProject()
    {
	Slb.Ocean.Petrel.DomainObject.Project ret = null;
	if ( Slb.Ocean.Petrel.PetrelProject.IsPrimaryProjectOpen
             && Slb.Ocean.Petrel.PetrelProject.PrimaryProject != null )
	    ret = Slb.Ocean.Petrel.PetrelProject.PrimaryProject;

	return ret;
    }

    /// <summary>
    /// Tests the object's type in a fixed order and converts that type's Domain. Boreholes are
    /// always DEPTH, and any type not listed gives NONE.
    /// </summary>
    internal static Utils.ZDomain.Type getZDomainForIIdentifiable( IIdentifiable iid )
    {
	Utils.ZDomain.Type zdt = Utils.ZDomain.Type.NONE;
     	if ( iid as RegularHeightFieldSurface != null )
	    zdt = Utils.ZDomain.getType( (iid as RegularHeightFieldSurface).Domain );
	else if ( iid as StructuredSurface != null )
	    zdt = Utils.ZDomain.getType( (iid as StructuredSurface).Domain );
	else if ( iid as Slb.Ocean.Petrel.DomainObject.Prestack.PrestackDataSet != null )
	    zdt = Utils.ZDomain.getType( (iid as PrestackDataSet).Domain );
	else if ( iid as Borehole != null )
	    zdt = Utils.ZDomain.Type.DEPTH;
	else if ( iid as PointSet != null )
	    zdt = Utils.ZDomain.getType( (iid as PointSet).Domain );
	else if ( iid as Wavelet != null )
	    zdt = Utils.ZDomain.getType( (iid as Wavelet).Domain );

	return zdt;
    }

    /// <summary>
    /// Uses the same order as the Z-domain lookup but has no Borehole case, so boreholes and
    /// unlisted types give null.
    /// </summary>
    internal static IUnitMeasurement getUoMForIIdentifiable( IIdentifiable iid )
    {
	IUnitMeasurement uom = null;
     	if ( iid as RegularHeightFieldSurface != null )
	    uom = (iid as RegularHeightFieldSurface).Domain.UnitMeasurement;
	else if ( iid as StructuredSurface != null )
	    uom = (iid as StructuredSurface).Domain.UnitMeasurement;
	else if ( iid as Slb.Ocean.Petrel.DomainObject.Prestack.PrestackDataSet != null )
	    uom = (iid as PrestackDataSet).Domain.UnitMeasurement;
	else if ( iid as PointSet != null )
	    uom = (iid as PointSet).Domain.UnitMeasurement;
	else if ( iid as Wavelet != null )
	    uom = (iid as Wavelet).Domain.UnitMeasurement;

	return uom;
    }

    /// <summary>
    /// Fills the caller's tree in place. Matching root objects become direct entries, and each
    /// collection that has matches becomes a child tree. Nothing is added when there is no project
    /// or ti is null.
    /// </summary>
    internal static void getCurrTreeWithLooseObj( TreeInfo ti, Type type,
						  WorkPackage.ObjValidator objvalidator = null )
    {
	Slb.Ocean.Petrel.DomainObject.Project proj = currentProject();
	if ( proj == null || ti == null)
	    return;

	List<IIdentifiable> objs = Utils.getRootObjectsOfType( type );
	foreach ( IIdentifiable iid in objs )
	{
	    // A validator, when given, can drop individual objects. Without one, every object of the
	    // type is kept.
	    if ( objvalidator != null && !objvalidator(iid) )
		continue;

	    ti.add( iid, Utils.getNameFor( iid ), false,
		getZDomainForIIdentifiable(iid), getUoMForIIdentifiable(iid) );
	}

	Slb.Ocean.Petrel.DomainObject.CollectionCollection collcoll = proj.Collections;
	foreach ( Slb.Ocean.Petrel.DomainObject.Collection collItem in collcoll )
	{
	    TreeInfo clti = getCollectionObjsOfType( type, collItem, objvalidator );
	    if ( clti != null )
		ti.Add( clti );
	}
    }


    /// <summary>
    /// Builds the same content as getCurrTreeWithLooseObj under a new project node. Returns null
    /// when there is no project or nothing matched. For example, with no root objects and a null
    /// result from every collection, Count stays 0.
    /// </summary>
    internal static TreeInfo findLooseObjsOfType( Type type,
				WorkPackage.ObjValidator objvalidator = null )
    {
	Slb.Ocean.Petrel.DomainObject.Project proj = currentProject();
	if ( proj == null )
	    return null;

	TreeInfo projti = new TreeInfo( proj, proj.Name );

	List<IIdentifiable> objs = Utils.getRootObjectsOfType( type );
	if ( objs.Count > 0 )
	{
	    foreach ( IIdentifiable iid in objs )
	    {
		if ( objvalidator != null && !objvalidator(iid) )
		    continue;

		projti.add( iid, Utils.getNameFor( iid ), false,
		    getZDomainForIIdentifiable(iid), getUoMForIIdentifiable(iid) );
	    }
	}

	Slb.Ocean.Petrel.DomainObject.CollectionCollection collcoll = proj.Collections;
	foreach ( Slb.Ocean.Petrel.DomainObject.Collection collItem in collcoll )
	{
	    TreeInfo clti = getCollectionObjsOfType( type, collItem, objvalidator );
	    if ( clti != null )
		projti.Add( clti );
	}

	if ( projti.Count < 1 )
	    return null;

	return projti;
    }


    // If none found, returns null
    internal static TreeInfo getCollectionObjsOfType( Type type,
				Slb.Ocean.Petrel.DomainObject.Collection coll,
				WorkPackage.ObjValidator objvalidator = null )
    {
	// Keeps items whose runtime type equals type exactly, so subclasses don't match, and that are
	// IIdentifiable. It then recurses into subcollections and attaches only the non-null subtrees,
	// so a match two levels down still yields a chain of nodes.
	TreeInfo ret = new TreeInfo( coll, coll.Name );
	foreach ( IDomainObject dom in coll )
	{
	    if ( dom.GetType() == type && dom as IIdentifiable != null )
	    {
		if ( objvalidator != null && !objvalidator(dom) )
		    continue;

		IIdentifiable iid = dom as IIdentifiable;
		ret.add( iid, Utils.getNameFor( iid ), false,
		    getZDomainForIIdentifiable(iid), getUoMForIIdentifiable(iid) );
	    }
	}

	foreach ( Slb.Ocean.Petrel.DomainObject.Collection subcoll in coll.Collections )
	{
	    TreeInfo sl = getCollectionObjsOfType( type, subcoll, objvalidator );
	    if ( sl != null )
		ret.Add( sl );
	}

	if ( ret.Count < 1 )
	    return null;

	return ret;
    }


    /// <summary>
    /// Refreshes proj_ as a side effect. Workers call it before reading proj_.
    /// </summary>
    internal bool getProject()
    {
	proj_ = currentProject();
	return proj_ != null;
    }


    internal void getProjName()
    {
	// An empty name is sent when no project is open.
	string projnm = getProject() ? proj_.Name : "";
	NetworkRequestPacket pkt = NetworkRequestPacket.createStringPacket( reqid_, projnm );
	putPacket( pkt );
    }


    /// <summary>
    /// objtyp_ picks the input tree or the active tree. Any other value passes null, which makes
    /// the reply the empty droid and "Unknown".
    /// </summary>
    internal void getTreeCurrent()
    {
	if ( objtyp_ == input_arg )
	    getTreeCurrent(Slb.Ocean.Petrel.PetrelProject.Inputs);
	else if (objtyp_ == active_arg )
	    getTreeCurrent(Slb.Ocean.Petrel.PetrelProject.ActiveTree);
	else
	    getTreeCurrent(null);
    }


    /// <summary>
    /// Reads the next argument as a droid and resolves it. Returns null if getDroid fails or
    /// nothing resolves, and only the second case reports through workFailure here. Callers simply
    /// return on null.
    /// </summary>
    object findObj()
    {
	Droid sel; if ( !getDroid( nextArg(), out sel, true ) ) return null;

	object ret = Slb.Ocean.Core.DataManager.Resolve( sel );
	if ( ret == null )
	    workFailure( "Droid not present: " + sel.ToString() );

	return ret;
    }


    /// <summary>
    /// Replies with the droid strings of the seismic collections selected in the active tree. With
    /// none selected, it shows an info box and falls back to every collection of the seismic
    /// project. The HashSet drops duplicate droids.
    /// </summary>
    internal void getCurrSelSeisColl()
    {

	var allActiveSeismicCollections = Slb.Ocean.Petrel.PetrelProject.ActiveTree.GetSelected<Slb.Ocean.Petrel.DomainObject.Seismic.SeismicCollection>();
	HashSet<string> activeSeisCollDroids = new HashSet<string>();
	if (allActiveSeismicCollections == null || allActiveSeismicCollections.Count() == 0 )
	{
	    string msg = "No active seismic collection selected. First seismic collection will be set as default survey in OpendTect";
	    Slb.Ocean.Petrel.PetrelLogger.InfoBox(msg);

	    Slb.Ocean.Petrel.DomainObject.Seismic.SeismicProject seisProj=
		Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot.Get(ctxt_.project_).SeismicProject;
	    // With no collection list at all, the request is ended with the info message instead of
	    // droids.
	    if (seisProj.SeismicCollections==null)
	    {
	    	NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	    	filler.add( msg, true );
	    	filler.get( reqid_ );
	    	putEndPacket( filler );
	    	return;
	    }
	    allActiveSeismicCollections = seisProj.SeismicCollections;
	}

	foreach (Slb.Ocean.Petrel.DomainObject.Seismic.SeismicCollection seisColl in allActiveSeismicCollections)
	{
	    activeSeisCollDroids.Add(seisColl.Droid.ToString()) ;
	}

	NetworkRequestPacket.SimpleFiller filler1 = new NetworkRequestPacket.SimpleFiller();
	//we need an array for filler object
	filler1.add( activeSeisCollDroids.ToArray() );
	NetworkRequestPacket pkt = filler1.get( reqid_ );
	putEndPacket( pkt );
    }

    internal void getObjType()
    {
	object obj = findObj(); if ( obj == null ) return;

	string typ = Utils.getTypeString( obj );
	NetworkRequestPacket pkt = NetworkRequestPacket.createStringPacket( reqid_, typ );
	putPacket( pkt );
    }


    /// <summary>
    /// The reply carries name, description and colour, in that order, so the reader must take them
    /// in the same order.
    /// </summary>
    internal void getBasicInfo()
    {
	object obj = findObj(); if ( obj == null ) return;

	string nm = Utils.getNameFor( obj );
	string desc = Utils.getDescriptionFor( obj );
	System.Drawing.Color col = Utils.getColorFor( obj );
	NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	filler.add( nm, true ).add( desc, true );
	Utils.Network.add( col, filler, true );
	NetworkRequestPacket pkt = filler.get( reqid_ );
	putPacket( pkt );
    }


    internal void getSRD()
    {
	// This value is sent when no project is open. Either way it is narrowed to float and followed
	// by the unit string.
	double srd = 1e30;
	if ( getProject() )
	    srd = proj_.ReferenceElevationTime;

	NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	filler.add( (float) srd ); filler.add( "meter", true );
	NetworkRequestPacket pkt = filler.get( reqid_ );
	putPacket( pkt );
    }


    /// <summary>
    /// Picks the first selected object whose type matches reqobjtype_. iid is reset after each
    /// miss, so a selection with no match leaves it null. The reply is a packed FMS pair of droid
    /// and type string.
    /// </summary>
    void getTreeCurrent( ISelectionSet isel )
    {
	System.Collections.IEnumerable selobjs = isel == null ? null : isel.Selected;

	IIdentifiable iid = null;
	if ( selobjs != null )
	{
	     foreach ( object so in selobjs )
	     {
		iid = so as IIdentifiable;
		if ( iid != null && Utils.isTypeMatch( iid, reqobjtype_ ) )
		    break;
		iid = null;
	     }
	}


	string[] strs = { "", "Unknown" };
	if ( iid != null )
	{
	    strs[0] = iid.Droid.ToString();
	    strs[1] = Utils.getTypeString( iid );
	}

	string fms = WorkServer.packFMS( strs );
	NetworkRequestPacket pkt = NetworkRequestPacket.createStringPacket( reqid_, fms );
	putPacket( pkt );
    }


    internal void getLatLong()
    {
	Point3	latlongpos;
	// When no point is produced, the returned text becomes the failure message. Otherwise the
	// reply sends the point's Y, X and Z, in that order.
	string res = Utils.getLongLat( ctxt_.project_, out latlongpos, inpcoord_.X, inpcoord_.Y, inpcoord_.Z );
	if ( latlongpos == null )
	{
	    workFailure( res );
	    return;
	}

	NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
	filler.add( latlongpos.Y ).add( latlongpos.X ).add( latlongpos.Z );
	NetworkRequestPacket pkt = filler.get( reqid_ );
	putPacket( pkt );
    }


    /// <summary>
    /// Only sets the port manager's flag. No reply packet is put here.
    /// </summary>
    internal void genException()
    {
	ws_.portmanager_.crashrequested_ = true;
    }
}

}; //namespace
