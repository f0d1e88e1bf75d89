/*
 * Routes well requests to info, read or write work packages and holds the lookup logic they share.
 * WellWorkPackageMaker picks a package by command type. WellWorkPackage resolves droids into a
 * borehole, log or marker, then fills the related collection and trajectory fields from that
 * borehole so later steps can use them.
 */
using System;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Seismic.Prestack;

namespace galvoVan
{
internal class WellWorkPackageMaker : DataAccessWorkPackageMaker
{
    internal WellWorkPackageMaker( WorkServer ws, MessageHandler lgr, CommandType ct )
        : base(ws,lgr,ct,CommandGroup.WLL)
    {
    }

    protected override DataAccessWorkPackage getWP()
    {
	// Only INF, REA and WRI are served; any other command type logs a not-implemented error and
	// returns null, so no package is made.
	switch ( ctxt_.commandtype_ )
	{
	case CommandType.INF: return new WellInfoWorkPackage( ctxt_ );
	case CommandType.REA: return new WellReadWorkPackage( ctxt_ );
	case CommandType.WRI: return new WellWriteWorkPackage( ctxt_ );
	default: ctxt_.logger_.err(true,ctxt_.getNotImplMsg()); return null;
	}
    }

    protected override bool haveInitialFailure( string[] args )
    {
	// Requests that arrive with no arguments are rejected before any package is built.
	return emptyArgumentsFailure( args );
    }

    protected enum SubType
    {
	Track, Logs, Markers, D2T, CSMdl, DispProps
    };
}


internal abstract class WellWorkPackage : DataAccessWorkPackage
{
    /// <summary>
    /// These fields are filled by the get methods below, and each successful lookup overwrites
    /// them, so the last lookup decides which borehole, collection and trajectory later code sees.
    /// </summary>
    protected WellRoot		wellroot_;
    protected BoreholeCollection bhcoll_;
    protected Borehole		bh_;
    protected LogCollection	logcoll_;
    protected WellLog		wllog_;
    protected DictionaryWellLog	dicwllog_;
    public MarkerCollection	mrkrcoll_;
    protected Droid		welldroid_;
    protected Droid		subdroid_;
    protected Trajectory	trajectory_;


    internal const string borehole_type_str	= "Borehole";
    internal const string welllog_type_str	= "WellLog";
    internal const string marker_type_str	= "Marker";
    internal const string dicwelllog_type_str	= "DictionaryWellLog";

    protected enum LogType { NormalWellLog, DictionaryWellLog, ERROR }
    protected override CommandGroup commandGroup()  { return CommandGroup.WLL; }
    protected LogType		logtype_ = LogType.ERROR;

    internal WellWorkPackage( DataAccessContext ct )
	: base( ct )
    {
    }


    /// <summary>
    /// Derives the borehole collection and trajectory from bh_, so bh_ must be set before this is
    /// called.
    /// </summary>
    void setFromBH()
    {
	bhcoll_ = bh_.BoreholeCollection;
	trajectory_ = bh_.Trajectory;
    }


    protected bool getBorehole()
    {
	// The no-error lookup makes a droid of another type just yield false here, but an unresolvable
	// droid still ends the work inside getIIdentifiable.
	bh_ = getObjForDroidNoError<Borehole>( welldroid_ );
	if ( bh_ == null )
	    return false;

	setFromBH();
	return true;
    }

    protected bool getBoreholeCollection()
    {
	// Unlike getBorehole, a wrong type ends the work, and bh_ and trajectory_ are left as they
	// were.
	bhcoll_ = getObjForDroid<BoreholeCollection>( welldroid_ );
	if ( bhcoll_ == null )
	    return false;

	return true;
    }


    /// <summary>
    /// Resolves subdroid_ as either kind of log; a normal log also sets its collection, borehole
    /// and trajectory, while a dictionary log sets only dicwllog_ and logtype_.
    /// </summary>
    protected bool getLogAndType()
    {
	IIdentifiable idbl = getIIdentifiable( subdroid_ );
	if ( idbl == null )
	    return false;

	wllog_ = idbl as WellLog;
	if ( wllog_ != null )
	{
	    logtype_ = LogType.NormalWellLog;
	    logcoll_ = wllog_.LogCollection;
	    bh_ = logcoll_.Borehole;
	    setFromBH();
	    return true;
	}

	dicwllog_ = idbl as DictionaryWellLog;
	if ( dicwllog_ != null )
	{
	    logtype_ = LogType.DictionaryWellLog;
	    return true;
	}

	// Any other object type marks the log type as ERROR and ends the work.
	logtype_ = LogType.ERROR;
	workFailure( "Faulty Dorid, not any type of log" );

	return false;
    }



    protected bool getLogCollection()
    {
	logcoll_ = getObjForDroid<LogCollection>( welldroid_ );
	if ( logcoll_ == null )
	    return false;

	bh_ = logcoll_.Borehole;
	setFromBH();
	return true;
    }


    protected bool getMarker( Droid mrkrdrd, out Marker marker )
    {
	marker = getObjForDroid<Marker>( mrkrdrd );
	if ( marker == null )
	    return false;

	// Besides the out marker, the marker's collection and borehole become the shared state.
	mrkrcoll_ = marker.MarkerCollection;
	bh_ = marker.Borehole;
	setFromBH();

	return true;
    }


    // There is no marker.name
    internal string markerName( Marker mrkr )
    {
	if ( mrkr == null )
	    return "<null marker>";

	// Names are tried in order: the linked surface, then a generic name, then the collection name
	// with the marker's 1-based position, so the third marker of a collection named Tops becomes
	// "Tops [3]".
	Surface surf = mrkr.Surface;
	if ( surf != null )
	    return surf.Name;

	string nm = Utils.getNameFor( mrkr );
	if ( nm != null )
	    return nm;

	MarkerCollection mrkrcoll = mrkr.MarkerCollection;
	if ( mrkrcoll == null )
	    return "<collection-less marker>";

	int nrmarkers = mrkrcoll.MarkerCount;
	for ( int idx=0; idx<nrmarkers; idx++ )
	{
	    if ( mrkr == mrkrcoll[idx] )
		return mrkrcoll.Name + " [" + (idx+1).ToString() + "]";
      	}

	return "marker not in its own collection>";
    }


    internal bool wellInit()
    {
	// Uses ctxt_.project_, which init stores before doInit runs.
	wellroot_ = WellRoot.Get( ctxt_.project_ );
	if ( wellroot_ == null )
	    return workFailure( "No well data in current project" );

	return true;
    }



    /// <summary>
    /// Returns the working reference level offset of bh_ as a float; it is 0 when no borehole or
    /// reference level is set, or when the offset is NaN.
    /// </summary>
    internal float refLevel()
    {
	float rv = 0;
	if ( bh_ != null && bh_.WorkingReferenceLevel != null )
	{
	    double offset = bh_.WorkingReferenceLevel.Offset;
	    if ( Double.IsNaN(offset) )
		offset = 0;
	    rv = (float)offset;
	}

	return rv;
    }

}


}
