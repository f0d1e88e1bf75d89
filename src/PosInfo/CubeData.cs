/*
 * Builds a list of line data from a string array whose first entry gives the number of lines, and
 * counts or walks the points of all lines. create passes one shared cursor index to
 * LineData.create for each line in turn, stopping early when that returns null. Iter chains one
 * LineData.Iter per line and moves on to the next line once the current line's iterator is
 * exhausted.
 */
using Slb.Ocean.Geometry;
using System.Collections.Generic;

namespace galvoVan.PosInfo
{
    class CubeData : List<LineData>
    {
        internal static CubeData create( string[] strs )
        {
            CubeData cd = new CubeData();
            // Entry 0 holds the line count, so line parsing starts at index 1; the cursor is
            // passed by reference so each LineData.create continues where the previous one
            // stopped.
            int is0 = 1;
            int nrlines = System.Convert.ToInt32( strs[0] );
            for ( int lnr=0; lnr<nrlines; lnr++ )
            {
                LineData ld = LineData.create( strs, ref is0 );
                if ( ld == null )
                    break;

                cd.Add( ld );
            }

            return cd;
        }


        internal int nrPoints()
        {
            int totnr = 0;
            for ( int idx=0; idx<Count; idx++ )
                totnr += this[idx].nrPoints();

            return totnr;
        }


        internal class Iter
        {
            internal Iter( CubeData cd )			{ cd_ = cd; }

            internal bool next()
            {
                if ( lnr_ == -1 )
                {
                    if ( cd_.Count == 0 )
                        return false;

                    lnr_ = 0;
                    ldit_ = new LineData.Iter( cd_[lnr_] );
                }
                else
                {
                    if ( ldit_.next() )
                        return true;

                    lnr_++;
                    if ( lnr_ >= cd_.Count )
                    {
                        lnr_ = -1;
                        ldit_ = null;
                        return false;
                    }

                    ldit_ = new LineData.Iter( cd_[lnr_] );
                }

                ldit_.next();
                return true;
            }

            internal int curLine()		{ return lnr_; }
            internal int curTrcNr()		{ return ldit_.curTrcNr(); }



            internal LineData.Iter	ldit_;
            internal CubeData	cd_;
            /// <summary>
            /// -1 means iteration has not started or has finished.
            /// </summary>
            internal int	lnr_ = -1;
        }

    }
}
