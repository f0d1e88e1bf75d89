/*
 * Seismic helpers that map storage value types to OpendTect type codes, pick a text for a
 * coordinate system, and convert between a lattice's indexes (i, j), its inline/crossline numbers
 * and map coordinates. ODStdPoints derives an OpendTect survey geometry from a lattice, checks
 * whether another lattice agrees with it, and writes it into a network packet. The other lattice
 * helpers return null on success or an error message, with zeroed or empty outputs on failure.
 */
using System;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace galvoVan
{
    internal partial class Utils
    {
	// OpendTect's DataCharacteristics user type for a storage value type
	internal static int getTypeCode( Type type )
	{
	    // Unlisted types, such as char, ulong or decimal, give 0.
	    if ( type == typeof(sbyte) )	return 1;
	    if ( type == typeof(byte) )		return 2;
	    if ( type == typeof(short) )	return 3;
	    if ( type == typeof(ushort) )	return 4;
	    if ( type == typeof(int) )		return 5;
	    if ( type == typeof(uint) )		return 6;
	    if ( type == typeof(float) )	return 7;
	    if ( type == typeof(double) )	return 8;
	    if ( type == typeof(long) )		return 9;
	    return 0;
	}

	internal static string getCRSStr( ICoordinateReferenceSystem crs )
	{
	    if ( crs == null )
		return string.Empty;

	    // Prefers the well-known text and falls back to the system's name; a null system gives an
	    // empty string.
	    return isEmpty(crs.WellKnownText) ? crs.Name : crs.WellKnownText;
	}


	internal class Lattice
	{
	    // OpendTect's survey geometry: inline and crossline ranges, and the coordinates of
	    // (first inline, first crossline), (last inline, last crossline), (first inline, last crossline)
	    internal class ODStdPoints
	    {
		internal IntStepInterval	inlrg_ = new IntStepInterval();
		internal IntStepInterval	crlrg_ = new IntStepInterval();
		internal double[]		x_ = new double[3];
		internal double[]		y_ = new double[3];

		internal static ODStdPoints create( LatticeInfo latt, ref string errmsg )
		{
		    if ( latt == null )
			{ errmsg = "No lattice available"; return null; }

		    IGeometrySingle sgl = latt.Single;
		    // Four index points: the first node, the last node, and one step along i and along j
		    // from the first. IndexToAnnot overwrites them in place with inline (ii) and crossline
		    // (jj) numbers.
		    double[] ii = { 0, sgl.SizeI-1, 1, 0 };
		    double[] jj = { 0, sgl.SizeJ-1, 0, 1 };
		    latt.Operations.IndexToAnnot( ii, jj );
		    // Summing both differences gives the inline step whichever lattice axis runs along
		    // inlines. Example: with 50 nodes along i and inlines numbered 100, 102 and so on, ii
		    // becomes {100, 198, 102, 100} and the step is 2 + 0 = 2.
		    double inlstep = Math.Abs(ii[2]-ii[0]) + Math.Abs(ii[3]-ii[0]);
		    double crlstep = Math.Abs(jj[2]-jj[0]) + Math.Abs(jj[3]-jj[0]);
		    if ( !isInt(inlstep) || !isInt(crlstep) || !isInt(ii[0]) || !isInt(jj[0]) )
			{ errmsg = "The lattice's inline/crossline numbering is not integer"; return null; }

		    ODStdPoints ret = new ODStdPoints();
		    // Taking the min and max keeps the ranges ascending even when numbers decrease along
		    // an axis.
		    ret.inlrg_ = new IntStepInterval( Num.NINT(Math.Min(ii[0],ii[1])),
				    Num.NINT(Math.Max(ii[0],ii[1])), Num.NINT(inlstep) );
		    ret.crlrg_ = new IntStepInterval( Num.NINT(Math.Min(jj[0],jj[1])),
				    Num.NINT(Math.Max(jj[0],jj[1])), Num.NINT(crlstep) );
		    ret.getCoords( latt, ret.x_, ret.y_ );
		    return ret;
		}

		static bool isInt( double val )
		{ return Math.Abs( val - Math.Round(val) ) < 1e-4; }

		// Coordinates on the lattice of the three points' inline/crossline numbers
		void getCoords( LatticeInfo latt, double[] xs, double[] ys )
		{
		    // The arrays go in as inline (xs) and crossline (ys) numbers and come out, after two
		    // in-place conversions, as X and Y map coordinates.
		    xs[0] = inlrg_.start_; ys[0] = crlrg_.start_;
		    xs[1] = inlrg_.stop_; ys[1] = crlrg_.stop_;
		    xs[2] = inlrg_.start_; ys[2] = crlrg_.stop_;
		    latt.Operations.AnnotToIndex( xs, ys );
		    latt.Operations.IndexToXY( xs, ys );
		}

		// Same steps, and the three points lie where the lattice has these inline/crossline numbers
		internal bool areCompatibleWith( LatticeInfo latt )
		{
		    string errmsg = null;
		    ODStdPoints lattpts = create( latt, ref errmsg );
		    // Only the steps of the other lattice's own geometry are compared; its ranges may
		    // differ.
		    if ( lattpts == null || inlrg_.step_ != lattpts.inlrg_.step_
					 || crlrg_.step_ != lattpts.crlrg_.step_ )
			return false;

		    double[] ii = { inlrg_.start_, inlrg_.stop_, inlrg_.start_ };
		    double[] jj = { crlrg_.start_, crlrg_.stop_, crlrg_.stop_ };
		    // Each of this geometry's three inline/crossline pairs must land on a whole index of
		    // the other lattice, that is, on one of its nodes.
		    latt.Operations.AnnotToIndex( ii, jj );
		    double[] xs = new double[3], ys = new double[3];
		    getCoords( latt, xs, ys );
		    IGeometrySingle sgl = latt.Single;
		    // The tolerance is 1% of the smaller node spacing: spacings of 25 and 12.5 give 0.125
		    // map units per coordinate.
		    double eps = 0.01 * Math.Min( sgl.SpacingI, sgl.SpacingJ );
		    for ( int idx=0; idx<3; idx++ )
		    {
			if ( !isInt(ii[idx]) || !isInt(jj[idx])
			  || Math.Abs(xs[idx]-x_[idx]) > eps || Math.Abs(ys[idx]-y_[idx]) > eps )
			    return false;
		    }

		    return true;
		}

		internal void putTo( NetworkRequestPacket.SimpleFiller filler )
		{
		    // Order: inline range, crossline range, then X and Y of each of the three points in
		    // turn.
		    inlrg_.putTo( filler );
		    crlrg_.putTo( filler );
		    for ( int idx=0; idx<3; idx++ )
			filler.add( x_[idx] ).add( y_[idx] );
		}
	    }


	    internal static string getIJFromXY( LatticeInfo latt, double x, double y,
						out int i, out int j )
	    {
		i = j = 0;
		if ( latt == null ) return "No lattice available";

		double[] xs = { x }, ys = { y };
		try { latt.Operations.XYToIndex( xs, ys ); }
		catch ( Exception e ) { return e.Message; }

		// A NaN index means the position could not be placed; otherwise the indexes are rounded to
		// the nearest node.
		if ( double.IsNaN(xs[0]) || double.IsNaN(ys[0]) )
		    return "Cannot locate position " + x + "," + y + " on the lattice";

		i = Num.NINT( xs[0] ); j = Num.NINT( ys[0] );
		return null;
	    }


	    internal static string getIJFromInlCrl( LatticeInfo latt, int inl, int crl,
						    out int i, out int j )
	    {
		int[] is_, js_;
		string msg = getIJFromInlCrl( latt, new int[] { inl }, new int[] { crl },
					      out is_, out js_ );
		// On failure the arrays are empty, so the outputs are set to 0 instead of being indexed.
		i = msg == null ? is_[0] : 0;
		j = msg == null ? js_[0] : 0;
		return msg;
	    }


	    internal static string getIJFromInlCrl( LatticeInfo latt, int[] inls, int[] crls,
						    out int[] is_, out int[] js_ )
	    {
		// Empty outputs are set first, so every early return, including a conversion exception,
		// leaves them empty.
		is_ = js_ = new int[0];
		if ( latt == null ) return "No lattice available";
		if ( inls == null || crls == null || inls.Length != crls.Length )
		    return "Inline and crossline numbers do not pair up";

		int sz = inls.Length;
		double[] ii = new double[sz], jj = new double[sz];
		for ( int idx=0; idx<sz; idx++ )
		    { ii[idx] = inls[idx]; jj[idx] = crls[idx]; }

		try { latt.Operations.AnnotToIndex( ii, jj ); }
		catch ( Exception e ) { return e.Message; }

		is_ = new int[sz]; js_ = new int[sz];
		for ( int idx=0; idx<sz; idx++ )
		    { is_[idx] = Num.NINT( ii[idx] ); js_[idx] = Num.NINT( jj[idx] ); }

		return null;
	    }


	    internal static string getInlCrlFromIJ( LatticeInfo latt, int i, int j,
						    out int inl, out int crl )
	    {
		inl = crl = 0;
		if ( latt == null ) return "No lattice available";

		double[] ii = { i }, jj = { j };
		try { latt.Operations.IndexToAnnot( ii, jj ); }
		catch ( Exception e ) { return e.Message; }

		inl = Num.NINT( ii[0] ); crl = Num.NINT( jj[0] );
		return null;
	    }


	    // Reads the inline and crossline numbers of a packet of traces: returns how many,
	    // or -1 when they cannot be placed on the lattice
	    internal static int getIJsFromPacket( LatticeInfo latt,
			NetworkRequestPacket.Interpreter interp, out int[] is_, out int[] js_ )
	    {
		// The packet must hold the inline array before the crossline array. Both are read even
		// when placing them fails, and unequal lengths also make it fail.
		int[] inls = interp.getIntArr();
		int[] crls = interp.getIntArr();
		if ( getIJFromInlCrl( latt, inls, crls, out is_, out js_ ) != null )
		    return -1;

		return is_.Length;
	    }
	}
    }
}
