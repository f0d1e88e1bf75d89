/*
 * Builds a NetworkCommPackage on the maker's shared context for each library-group request.
 */
namespace galvoVan {
    class NetworkCommPackageMaker : DataAccessWorkPackageMaker {
	internal NetworkCommPackageMaker( WorkServer ws, MessageHandler logger, CommandType ct )
	    : base( ws, logger, ct, CommandGroup.LIB ) {}

	protected override DataAccessWorkPackage getWP() {
	    return new NetworkCommPackage( ctxt_ );
	}
    }


} // end namespace
