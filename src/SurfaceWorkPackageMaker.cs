/*
 * Creates the surface work package for the request's command type: info, read or write. Any other
 * command logs a not-implemented error and yields null.
 */
namespace galvoVan
{
internal class SurfaceWorkPackageMaker : DataAccessWorkPackageMaker
{
    internal			SurfaceWorkPackageMaker( WorkServer ws,
						MessageHandler logger, CommandType ct )
				: base(ws,logger,ct,CommandGroup.SFC)		{}

    protected override DataAccessWorkPackage getWP()
    {
	switch ( ctxt_.commandtype_ )
	{
	case CommandType.INF:
	    return new SurfaceInfoWorkPackage( ctxt_ );
	case CommandType.REA:
	    return new SurfaceReadWorkPackage( ctxt_ );
	case CommandType.WRI:
	    return new SurfaceWriteWorkPackage( ctxt_ );
	default:
	    ctxt_.logger_.err( true, ctxt_.getNotImplMsg(), false );
	    return null;
	}
    }

}

} // namespace
