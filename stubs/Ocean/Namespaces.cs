// Stand-in for Ocean namespaces that the plug-in imports (using directives) but takes no type from.
namespace Slb.Ocean.Data { internal static class Imported { } }
namespace Slb.Ocean.Petrel.Workflow { internal static class Imported { } }
namespace Slb.Ocean.Petrel.UI.Controls { internal static class Imported { } }
namespace Slb.Ocean.Petrel.UI.Controls.Forms { internal static class Imported { } }
namespace Slb.Ocean.Petrel.DomainObject.PillarGrid { internal static class Imported { } }
namespace Slb.Ocean.Petrel.Basics { internal static class Imported { } }
namespace Slb.Ocean.Seismic { internal static class Imported { } }
namespace Slb.Ocean.Petrel.Seismic { internal static class Imported { } }
namespace Slb.Ocean.Petrel.DomainObject.Seismic.Prestack { internal static class Imported { } }
namespace Slb.Ocean.Petrel.DomainObjectExtensions.Prestack { internal static class Imported { } }
namespace Slb.Ocean.Petrel.Well { internal static class Imported { } }
