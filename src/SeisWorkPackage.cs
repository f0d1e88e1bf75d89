/*
 * Base for seismic work packages: it maps the request's object-type name to a seismic kind and
 * fetches the domain object for droid_. The object is kept in shared fields together with its
 * collection, lattice and z domain, which subclasses then read. The usual order is seisInit, then
 * the subclass reads the droid, then a getter such as getCube, which also sets the lattice that
 * getCubeICRanges needs. It also turns a cube's extent into inline/crossline and z ranges and
 * finds a 2D trace by its CDP.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Prestack;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;

namespace galvoVan
{

    internal abstract class SeisWorkPackage : DataAccessWorkPackage
    {
	protected SeismicProject		seisproj_;
	protected SeismicCube			cube_;
	protected SeismicCube			currcube_;
	protected List<SeismicCube>		outcubes_;
	protected SeismicLine2D				line_;
	protected SeismicCollection				coll_;
	protected SeismicLine2DCollection				lset_;
	protected PrestackDataSet		psds_;
	protected Wavelet			wavelet_;
	protected LatticeInfo			latt_;
	protected Droid				droid_;
	protected SeisType			seistype_;
	protected Utils.ZDomain.Type		zdomtype_;

	protected enum SeisType { COLL, CUBE, LINE, LSET, PS3D, WVLT };

	protected override CommandGroup commandGroup() { return CommandGroup.SEI; }

        internal SeisWorkPackage( DataAccessContext ct )
	    	: base( ct )			{}
	
	/// <summary>
	/// A collection counts as 2D whenever its members are not cubes; null gives false.
	/// </summary>
	protected static bool is2D( SeismicCollection coll )
	{ return coll != null && coll.MemberType != typeof(SeismicCube); }


	protected bool getCube()
	{
	    if ( (cube_ = this.getObjForDroid<SeismicCube>(droid_)) == null )
	    	return false;

	    coll_ = cube_.SeismicCollection;
	    setLattice();
	    zdomtype_ = Utils.ZDomain.getType( cube_.Domain );
	    return true;
	}

	protected bool getPS3D()
	{
	    if ( (psds_ = this.getObjForDroid<PrestackDataSet>( droid_ )) == null)
	    	return false;

	    zdomtype_ = Utils.ZDomain.getType( psds_.Domain );
	    return true;
	}


	protected bool getWavelet()
	{
	    if ( (wavelet_ = this.getObjForDroid<Wavelet>( droid_ )) == null )
	    	return false;

	    zdomtype_ = Utils.ZDomain.getType( wavelet_.Domain );
	    return true;
	}


	/// <summary>
	/// The z domain comes from the line's collection, not from the line itself.
	/// </summary>
	protected bool getLine()
	{
	    if ( (line_ = this.getObjForDroid<SeismicLine2D>( droid_ )) == null )
	    	return false;

	    lset_ = line_.SeismicLine2DCollection;
	    zdomtype_ = Utils.ZDomain.getType( lset_.Domain );
	    return true;
	}


    	/// <summary>
    	/// Binary search over valid trace indices, assuming CDPs change monotonically along them;
    	/// the first and last CDPs decide the direction. It returns the trace index, not the list
    	/// position. In ascending order a smaller CDP moves high down; in descending order the
    	/// choice is reversed.
    	/// </summary>
    	internal int getTraceIndex( int cdp, List<int> valididxs )
	{
	    if ( line_ == null || valididxs.Count == 0 )
		return -1;

	    int low=0;
	    int high=valididxs.Count-1;

	    bool descending = line_.GetCDP(valididxs[low]) > line_.GetCDP(valididxs[high]);

	    while (low <= high)
	    {
		int middle = (low + high)/2;
		int curcdp = (int)line_.GetCDP(valididxs[middle]);

		if ( curcdp == cdp ) return valididxs[middle];

		bool searchrightsideofarray = cdp < curcdp;
		if ( descending )
	    	    searchrightsideofarray = ! searchrightsideofarray;

		if (searchrightsideofarray)
	    	    high = middle - 1;
		else
	    	    low = middle + 1;
	    }

	    return -1;
	}


	/// <summary>
	/// Accepts a collection, or a cube whose collection is taken instead; any other type fails with
	/// its type name.
	/// </summary>
	internal bool getCollection()
	{
	    IIdentifiable idbled = getIIdentifiable(droid_);
	    if ( idbled == null ) return false;

       	    coll_ = idbled as SeismicCollection;
	    if ( coll_ == null )
	    {
       	    	cube_ = idbled as SeismicCube;
	    	if ( cube_ == null )
		    return workFailure( "Cannot get collection info from "
			    		+ idbled.GetType().ToString() );

	    	coll_ = cube_.SeismicCollection;
	    }

	    setLattice();
	    return true;
	}


	/// <summary>
	/// latt_ is left unchanged when there is no collection or no spatial lattice.
	/// </summary>
	internal void setLattice()
	{
	    if ( coll_ == null ) return;

	    if ( coll_.SpatialLattice != null )
		latt_ = coll_.SpatialLattice.OriginalLattice;
	}


	internal bool getLineSet()
	{
	    return (lset_ = this.getObjForDroid<SeismicLine2DCollection>( droid_ )) != null;
	}


	/// <summary>
	/// Converts the first and last cube corners to annotations, rounds them, and derives each step
	/// as the span divided by (n-1), rounded and at least 1. For example, 101 inlines annotated
	/// 1000 to 1200 give step 2.
	/// </summary>
	protected bool getCubeICRanges( out IntStepInterval inlrg,
					out IntStepInterval crlrg )
	{
	    if ( cube_.NumSamplesIJK.I < 1 || cube_.NumSamplesIJK.J < 1 )
		{ inlrg = null; crlrg = null; return workFailure( "Empty cube" ); }

	    int starti = 0, startj = 0;
	    Utils.Lattice.getIJFromXY( latt_, cube_.Origin.X, cube_.Origin.Y,
				       out starti, out startj );
	    int stopi = starti + cube_.NumSamplesIJK.I - 1;
	    int stopj = startj + cube_.NumSamplesIJK.J - 1;

	    double[] ii = new double[2]; double[] cc = new double[2];
	    ii[0] = starti; cc[0] = startj; ii[1] = stopi; cc[1] = stopj;
	    // ii and cc are read back after this call as inline and crossline annotations.
	    try	 { coll_.SpatialLattice.OriginalLattice.Operations.IndexToAnnot(ii,cc); }
    	    catch(Exception e) { inlrg = null; crlrg = null; return workFailure(e.ToString()); }

	    int nri = cube_.NumSamplesIJK.I;
	    int nrc = cube_.NumSamplesIJK.J;

	    int startinl = Utils.Num.NINT(ii[0]);
	    int startcrl = Utils.Num.NINT(cc[0]);
	    int stopinl = Utils.Num.NINT(ii[1]);
	    int stopcrl = Utils.Num.NINT(cc[1]);
	    double finlstep = nri > 1 ? (ii[1]-ii[0]) / (nri-1) : 1;
	    double fcrlstep = nrc > 1 ? (cc[1]-cc[0]) / (nrc-1) : 1;
	    int inlstep = Utils.Num.NINT(finlstep);
	    if ( inlstep == 0 ) inlstep = 1;
	    int crlstep = Utils.Num.NINT(fcrlstep);
	    if ( crlstep == 0 ) crlstep = 1;
	    inlrg = new IntStepInterval( startinl, stopinl, inlstep );
	    crlrg = new IntStepInterval( startcrl, stopcrl, crlstep );
	    return true;
	}


	/// <summary>
	/// The z values are negated. For example, Origin.Z -200, spacing 4 and 101 samples give 200 to
	/// 600 step 4.
	/// </summary>
	protected FloatStepInterval getCubeZRange()
	{
        	float topz = (float) -cube_.Origin.Z;
        	float step = (float) cube_.SampleSpacingIJK.Z;
	    	float botz = (float) -(cube_.Origin.Z 
				- (cube_.NumSamplesIJK.K-1) * cube_.SampleSpacingIJK.Z);

		return new FloatStepInterval( topz, botz, step );
	}



	/// <summary>
	/// Fails when the project has no seismic data. objtyp_ must exactly match one of six type
	/// names; any other name is a not-implemented failure.
	/// </summary>
	internal bool seisInit()
	{
	    seisproj_ = SeismicRoot.Get(ctxt_.project_).SeismicProject;
	    if ( seisproj_ == null )
		return workFailure( "No seismic data in this Petrel project" );

	    if ( objtyp_ == "SeismicCube" )
		seistype_ = SeisType.CUBE;
	    else if ( objtyp_ == "SeismicCollection" )
		seistype_ = SeisType.COLL;
	    else if ( objtyp_ == "SeismicLine2D" )
		seistype_ = SeisType.LINE;
	    else if ( objtyp_ == "SeismicLine2DCollection" )
		seistype_ = SeisType.LSET;
	    else if ( objtyp_ == "PrestackDataSet" )
		seistype_ = SeisType.PS3D;
	    else if ( objtyp_ == "Wavelet" )
		seistype_ = SeisType.WVLT;
	    else
		return notImplWorkFailure( objtyp_ );

	    return true;
	}


    } // class
} // namespace
