/*
 * Streams the coordinates of one point set, or one polyline of a polyline set, to the client.
 * doInit reads the object's droid and a polyline index. readPointSetData then resolves the object
 * and enumerates its points. It packs a point count followed by separate X, Y and Z double arrays.
 */
using System.Collections.Generic;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;

namespace galvoVan
{
    class PointSetsReadWorkPackage : PointSetsWorkPackage
    {
        protected int curplindex_;

        protected override CommandType commandType()
        {
            return CommandType.REA;
        }

        protected bool firstpacket_ = true;
        internal PointSetsReadWorkPackage( DataAccessContext ct ) : base(ct)
        {
        }

        protected override bool doInit()
        {
            if ( !pointSetInit() )
                return false;

            if ( !getDroid( nextArg(), out droid_, true ) )
                return false;
            // The index is used only for polyline sets; getData ignores it for point sets.
            curplindex_ = nextArgAsInt();
            worker_ = new WorkPackage.Worker( readPointSetData );
            return true;
        }

        protected void putFirstPkt( bool islast = false )
        {
            NetworkRequestPacket.SimpleFiller ret = new NetworkRequestPacket.SimpleFiller();
            putPacket( ret, islast );
        }

        internal void readPointSetData()
        {
            bool islast = false;

            // No further incoming packet means this reply is sent as the last one.
            if ( getNextIncomingPacket() == null )
            { islast = true; }


            // If the object cannot be resolved for the droid, the method returns without sending a
            // packet.
            if ( !getPointSetInterpretation() )
                return;

            IEnumerator<Slb.Ocean.Geometry.Point3> pts;
            getData( out pts, curplindex_ );

            List<double> pointsx = new List<double>();
            List<double> pointsy = new List<double>();
            List<double> pointsz = new List<double>();

            while ( pts.MoveNext() )
            {
                Slb.Ocean.Geometry.Point3 pt3 = pts.Current;
                pointsx.Add( pt3.X );
                pointsy.Add( pt3.Y );

                double z = pt3.Z;
                // Z is negated, so 1500 is sent as -1500. Undefined values are left as they are so
                // the undefined marker still matches on the receiving side.
                z = Utils.Num.isUdf( z ) ? z : -z;
                pointsz.Add( z );
            }

            int nrpoints = pointsx.Count;
            NetworkRequestPacket.RawFiller ret = new NetworkRequestPacket.RawFiller(
                NetworkRequestPacket.RawFiller.sizeFor( nrpoints ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsx.ToArray() ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsy.ToArray() ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsz.ToArray() ) );

            int ptr = ret.startPos();

            // Layout: the point count, then all X values, all Y values and all Z values. Each
            // array has nrpoints entries, in the order the points were enumerated.
            ret.putAt( ref ptr, nrpoints );
            ret.putAt( ref ptr, pointsx.ToArray() );
            ret.putAt( ref ptr, pointsy.ToArray() );
            ret.putAt( ref ptr, pointsz.ToArray() );

            putPacket( ret, islast );
        }
    }
}
