/*
 * Base class for work packages that act on the Petrel project tree and that answer to every
 * command group. objInit stores the project, its seismic root, seismic project and well root in
 * fields for subclasses, and it must succeed before subclasses use them.
 */
namespace galvoVan {
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using static galvoVan.Utils;
    using Slb.Ocean.Geometry;
    using Slb.Ocean.Core;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using Slb.Ocean.Petrel.DomainObject.Well;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;
    using Slb.Ocean.Petrel.Workflow;

    using Slb.Ocean.Basics;

    abstract class PetrelProjectTreeWorkerPackage : DataAccessWorkPackage {

	protected	Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot seisroot_;
	protected	Slb.Ocean.Petrel.DomainObject.Seismic.SeismicProject seisproj_;
	protected	Slb.Ocean.Petrel.DomainObject.Project project_;
	protected	Slb.Ocean.Petrel.DomainObject.Well.WellRoot wellroot_;

	protected override CommandGroup commandGroup() { return CommandGroup.ALL; }
	internal PetrelProjectTreeWorkerPackage( DataAccessContext ct ) : base(ct) {}

	/// <summary>
	/// Stops at the first missing piece and returns whatever workFailure gives for it. The seismic
	/// root comes from the primary project, while the seismic project and well root come from
	/// ctxt_.project_.
	/// </summary>
	internal bool objInit() {
	    seisroot_ = SeismicRoot.Get( PetrelProject.PrimaryProject );
	    if( seisroot_ == null )
		return workFailure("No seismic root in this Petrel project");
	    project_ = PetrelProject.PrimaryProject;
	    if( project_ == null )
		return workFailure("No project found");
	    seisproj_ = SeismicRoot.Get(ctxt_.project_).SeismicProject;
	    if( seisproj_ == null )
		return workFailure("No seismic data in this Petrel project");
	    wellroot_ = WellRoot.Get( ctxt_.project_ );
	    return true;
	}

        protected enum PointSetPropertyType {
            PointSetProperty, DictionaryProperty
        }
    }

} // end namespace
