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
            if ( !PointSetInit() )
                return false;

            if ( !getDroid( nextArg(), out droid_, true ) )
                return false;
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

            if ( getNextIncomingPacket() == null )
            { islast = true; }


            if ( !getPointSetInterpretation() )
                return;

            IEnumerator<Slb.Ocean.Geometry.Point3> pts;
            getData( out pts, curplindex_ );

            List<double> pointsX_ = new List<double>();
            List<double> pointsY_ = new List<double>();
            List<double> pointsZ_ = new List<double>();

            while ( pts.MoveNext() )
            {
                Slb.Ocean.Geometry.Point3 pt3 = pts.Current;
                pointsX_.Add( pt3.X );
                pointsY_.Add( pt3.Y );

                double z = pt3.Z;
                z = Utils.Num.isUdf( z ) ? z : -z;
                pointsZ_.Add( z );
            }

            int noOfPoints_ = pointsX_.Count;
            NetworkRequestPacket.RawFiller ret = new NetworkRequestPacket.RawFiller(
                NetworkRequestPacket.RawFiller.sizeFor( noOfPoints_ ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsX_.ToArray() ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsY_.ToArray() ) +
                NetworkRequestPacket.RawFiller.sizeFor( pointsZ_.ToArray() ) );

            int ptr = ret.startPos();

            ret.putAt( ref ptr, noOfPoints_ );
            ret.putAt( ref ptr, pointsX_.ToArray() );
            ret.putAt( ref ptr, pointsY_.ToArray() );
            ret.putAt( ref ptr, pointsZ_.ToArray() );

            putPacket( ret, islast );
        }
    }
}
