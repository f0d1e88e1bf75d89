/*
 * Creates the work package for a point-set command. Info, read and write command types each map to
 * their own package class.
 */
namespace galvoVan
{
    class PointSetsWorkPackageMaker : DataAccessWorkPackageMaker
    {
        internal PointSetsWorkPackageMaker( WorkServer ws, MessageHandler logger, CommandType ct ) : base(ws, logger, ct, CommandGroup.PTS)
        {
        }

        protected override DataAccessWorkPackage getWP()
        {
            switch ( ctxt_.commandtype_ )
            {
            case CommandType.INF:
                return new PointSetsInfoWorkPackage( ctxt_ );
            case CommandType.REA:
                return new PointSetsReadWorkPackage( ctxt_ );
            case CommandType.WRI:
                return new PointSetsWriteWorkPackage( ctxt_ );
            default:
                // Any other command type logs a not-implemented error and yields no work package.
                ctxt_.logger_.err( true, ctxt_.getNotImplMsg(), false );
                return null;
            }
        }
    }
}
