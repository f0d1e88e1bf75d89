/*
 * Holds one line's numbers as a list of stepped intervals, parsed from a string token array, and
 * walks every value of every interval in order through a nested iterator.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Data;


namespace galvoVan.PosInfo
{
internal class LineData : List<IntStepInterval>
{
    internal int		lnr_;

    internal LineData( int nr=1 )
    	{ lnr_ = nr; }

    internal int nrPoints()
    {
    	int nrpts = 0;
        for ( int idx=0; idx<Count; idx++ )
	    nrpts += this[idx].size();

	return nrpts;
    }

    /// <summary>
    /// Reads from strs at curidx and advances curidx by ref through the interval reads. Returns
    /// null unless at least six tokens remain: with 10 tokens, curidx 4 is read but curidx 5 gives
    /// null.
    /// </summary>
    internal static LineData create( string[] strs, ref int curidx )
    {
	if ( curidx >= strs.Length - 5 )
	    return null;

	LineData ld = new LineData( Convert.ToInt32(strs[curidx]) );
	curidx++;
	ld.lnr_ = Convert.ToInt32(strs[curidx]);
	curidx++;
	int nrintv = Convert.ToInt32( strs[curidx] );
	for ( int idx=0; idx<nrintv; idx++ )
	{
	    IntStepInterval intv = IntStepInterval.create( strs, ref curidx );
	    ld.Add( intv );
	}

	return ld;
    }

    internal class Iter
    {
	internal LineData	ld_;
	internal int		segnr_ = -1;
	internal int		idx_;

	internal Iter( LineData ld )
	    { ld_ = ld; }

	/// <summary>
	/// The first call, after construction or after exhaustion, moves to segment 0. Later calls step
	/// idx_ and roll over to the next segment. Past the last segment, segnr_ returns to -1, so the
	/// same iterator can walk the line again.
	/// </summary>
	internal bool next()
	{
	    if ( segnr_ == -1 )
	    {
		if ( ld_.Count == 0 )
		    return false;
		segnr_ = 0;
		return true;
	    }

	    idx_++;
	    if ( idx_ >= ld_[segnr_].size() )
	    {
		segnr_++; idx_ = 0;
		if ( segnr_ >= ld_.Count )
		{
		    segnr_ = -1;
		    return false;
		}
	    }
	    return true;
	}

	internal int curTrcNr()
	{
	    // A value of -1 means the iterator has not started or has run out.
	    if ( segnr_ < 0 )
		return -1;
	    return ld_[segnr_][idx_];
	}
    }
}

}; // namespace
