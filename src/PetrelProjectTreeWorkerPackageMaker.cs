/*
 * Creates project-tree work packages for every command group, choosing the package class by the
 * context's command type.
 */
namespace galvoVan {
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using static galvoVan.Utils;
    using Slb.Ocean.Petrel.DomainObject.Seismic;

    class PetrelProjectTreeWorkerPackageMaker : DataAccessWorkPackageMaker {

	internal	PetrelProjectTreeWorkerPackageMaker( WorkServer ws, MessageHandler logger, CommandType ct )
	    :   base( ws, logger, ct, CommandGroup.ALL ) {}

	protected override DataAccessWorkPackage getWP() {
	    switch( ctxt_.commandtype_ ) {
		case CommandType.INF 	: return new PetrelProjectTreeInfoWorkPackage( ctxt_ );
		default			: break;
	    }

	    // Only INF has a package. Any other command type logs a not-implemented message through
	    // the context logger and returns null.
	    ctxt_.logger_.err( true, ctxt_.getNotImplMsg(null), false );
	    return null;
	}

    }

} // end namespace
