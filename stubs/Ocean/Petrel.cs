// Stand-in for Petrel's Ocean API (Slb.Ocean.Petrel and its UI, commands, domain objects' project, collections,
// domains, templates and units): Petrel is a host program that is not rebuilt here. It holds one project in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Units;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.UI;

namespace Slb.Ocean.Petrel
{
	public static class PetrelProject
	{
		public static Project PrimaryProject { get; private set; }
		public static bool IsPrimaryProjectOpen => PrimaryProject != null;
		public static SelectionSet Inputs { get; private set; } = new SelectionSet();
		public static SelectionSet ActiveTree { get; private set; } = new SelectionSet();
		public static WellKnownTemplates WellKnownTemplates { get; } = new WellKnownTemplates();

		// What Petrel does when the user opens a project.
		public static Project open( string name )
		{
			Project prj = new Project( name );
			// Every project opened by name gets UTM zone 31 north in this stub, while a Petrel
			// project keeps the reference system its user set.
			prj.CoordinateReferenceSystem = CoordinateReferenceSystem.utm( 31 );
			return open( prj );
		}
		public static Project open( Project prj )
		{
			PrimaryProject = prj;
			Inputs = new SelectionSet();
			ActiveTree = new SelectionSet();
			return prj;
		}
		public static void close() { PrimaryProject = null; }

		// Where the open project's files are: <temp>/Petrel/<name>.pet and its data folder <name>.ptd
		public static ProjectInfo GetProjectInfo( DataSourceManager dsm )
		{
			if ( PrimaryProject == null ) return null;
			// This stub builds the paths from the temp folder and the project name, so they need
			// not exist, whereas Petrel reports where the open project is actually stored.
			string prj = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "Petrel", PrimaryProject.Name );
			return new ProjectInfo { ProjectFile = prj + ".pet", ProjectStorageDirectory = prj + ".ptd" };
		}
	}

	public class ProjectInfo
	{
		public string ProjectFile { get; set; }
		public string ProjectStorageDirectory { get; set; }
	}

	public class DataSourceManager { }

	public static class PetrelLogger
	{
		public static event Action<string> Logged = delegate {};
		static void log( string kind, string msg ) { Console.WriteLine( kind + msg ); Logged( kind + msg ); }
		public static void Info( string msg ) { log( "[Info] ", msg ); }
		public static void Error( string msg ) { log( "[Error] ", msg ); }
		/// <summary>
		/// InfoBox, ErrorBox and WarnBox open no dialog in this stub: they only write the prefixed
		/// message to the console and raise Logged, whereas Petrel shows a message box.
		/// </summary>
		public static void InfoBox( string msg ) { log( "[InfoBox] ", msg ); }
		public static void ErrorBox( string msg ) { log( "[ErrorBox] ", msg ); }
		public static void WarnBox( string msg ) { log( "[WarnBox] ", msg ); }
	}

	public static class PetrelSystem
	{
		public static Commands.CommandManager CommandManager { get; } = new Commands.CommandManager();
		public static ConfigurationService ConfigurationService { get; } = new ConfigurationService();
		public static TemplateService TemplateService { get; } = new TemplateService();
	}

	public class ConfigurationService
	{
		public List<string> Configurations { get; } = new List<string>();
		public void AddConfiguration( string xml )
		{
			// This stub only checks that the text is XML and stores it, so no menu or ribbon entry
			// is placed; Petrel applies the configuration to its user interface.
			System.Xml.Linq.XDocument.Parse( xml ); // Petrel refuses a configuration that is no XML
			Configurations.Add( xml );
		}
	}

	public static class PetrelUnitSystem
	{
		/// <summary>
		/// This stub hands back the measurement itself cast to IUnit, which is null when that
		/// object is no IUnit, whereas Petrel looks up the unit its unit system displays for that
		/// measurement.
		/// </summary>
		public static IUnit GetDisplayUnit( IUnitMeasurement um ) { return um as IUnit; }
		public static IUnit GetDisplayUnit( Template templ ) { return templ?.UnitMeasurement as IUnit; }
		/// <summary>
		/// Each call builds a new Template named after the domain in this stub, rather than
		/// returning one from Petrel's template catalogue.
		/// </summary>
		public static Template FindTemplateForDomain( Domain dom ) { return new Template( dom.ToString(), TemplateType.Unknown, dom.UnitMeasurement ); }
	}
}

namespace Slb.Ocean.Petrel.Contexts
{
	public class Context { }
}

namespace Slb.Ocean.Petrel.Commands
{
	public abstract class SimpleCommandHandler
	{
		public abstract bool CanExecute( Contexts.Context context );
		public abstract void Execute( Contexts.Context context );
	}

	public class CommandManager
	{
		public Dictionary<string,SimpleCommandHandler> Commands { get; } = new Dictionary<string,SimpleCommandHandler>();
		public void CreateCommand( string id, SimpleCommandHandler handler )
		{
			if ( Commands.ContainsKey(id) ) throw new ArgumentException( "Command already exists: " + id );
			Commands.Add( id, handler );
		}
	}
}

namespace Slb.Ocean.Petrel.UI
{
	public interface ISelectionSet
	{
		IEnumerable Selected { get; }
	}

	public class SelectionSet : ISelectionSet
	{
		readonly List<object> sel_ = new List<object>();
		public IEnumerable Selected => sel_;
		public IEnumerable<T> GetSelected<T>() { return sel_.OfType<T>().ToList(); }
		public void select( object obj ) { sel_.Add( obj ); }
	}
}

namespace Slb.Ocean.Coordinates
{
	public interface ICoordinateReferenceSystem
	{
		string Name { get; }
		string WellKnownText { get; }
		IUnit NativeSurfaceUnit { get; }
	}

	public class CoordinateReferenceSystem : ICoordinateReferenceSystem
	{
		public CoordinateReferenceSystem( string name, string wkt, IUnit unit ) { Name = name; WellKnownText = wkt; NativeSurfaceUnit = unit; }
		public string Name { get; }
		public string WellKnownText { get; }
		public IUnit NativeSurfaceUnit { get; }
		public override string ToString() { return Name; }

		// A real projected system: WGS 84 / UTM zone <zone> (north), in metres.
		public static CoordinateReferenceSystem utm( int zone )
		{
			string name = "WGS 84 / UTM zone " + zone + "N";
			string wkt = "PROJCS[\"" + name + "\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],"
				+ "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],"
				+ "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\"," + (zone*6-183) + "],"
				+ "PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],"
				+ "UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"" + (32600+zone) + "\"]]";
			return new CoordinateReferenceSystem( name, wkt, new UnitMeasurement( "Length", "m" ) );
		}
	}

	public static class CoordinateConversion
	{
		// X, Y in the given system to longitude (X) and latitude (Y) in WGS 84; Z is kept. Hands on to ProjNET.
		public static Slb.Ocean.Geometry.Point3 toLongLat( ICoordinateReferenceSystem crs, Slb.Ocean.Geometry.Point3 xyz )
		{
			var src = new ProjNet.CoordinateSystems.CoordinateSystemFactory().CreateFromWkt( crs.WellKnownText );
			var trans = new ProjNet.CoordinateSystems.Transformations.CoordinateTransformationFactory()
				.CreateFromCoordinateSystems( src, ProjNet.CoordinateSystems.GeographicCoordinateSystem.WGS84 );
			double[] ll = trans.MathTransform.Transform( new double[] { xyz.X, xyz.Y } );
			return new Slb.Ocean.Geometry.Point3( ll[0], ll[1], xyz.Z );
		}
	}
}

namespace Slb.Ocean.Petrel.DomainObject.Basics
{
	public enum TemplateType { Unknown = 0, Elevation = 1, Time = 2, Distance = 3, Velocity = 4, Seismic = 5, Porosity = 6, Density = 7, TimeOneWay = 8, GammaRay = 9, Sonic = 10, Resistivity = 11, Impedance = 12, Discrete = 13 }
}

namespace Slb.Ocean.Petrel.DomainObject
{
	public class Domain
	{
		Domain( string name, UnitMeasurement um ) { name_ = name; UnitMeasurement = um; }
		readonly string name_;
		public IUnitMeasurement UnitMeasurement { get; }
		public override string ToString() { return name_; }

		public static readonly Domain ELEVATION_TIME = new Domain( "ELEVATION_TIME", new UnitMeasurement( "Time", "ms" ) );
		public static readonly Domain ELEVATION_DEPTH = new Domain( "ELEVATION_DEPTH", new UnitMeasurement( "Depth", "m" ) );
		public static readonly Domain INDEX = new Domain( "INDEX", null );
		public static readonly Domain X = new Domain( "X", new UnitMeasurement( "Distance", "m" ) );
		public static readonly Domain Y = new Domain( "Y", new UnitMeasurement( "Distance", "m" ) );
		public static readonly Domain MD = new Domain( "MD", new UnitMeasurement( "Depth", "m" ) );
		public static readonly Domain TVD_WRL = new Domain( "TVD_WRL", new UnitMeasurement( "Depth", "m" ) );
		public static readonly Domain TWT = new Domain( "TWT", new UnitMeasurement( "Time", "ms" ) );
		public static readonly Domain OWT = new Domain( "OWT", new UnitMeasurement( "Time", "ms" ) );
	}

	public class Template : StubObject
	{
		public Template( string name, TemplateType type, IUnitMeasurement um ) : base( name ) { TemplateType = type; UnitMeasurement = um; }
		public TemplateType TemplateType { get; }
		public IUnitMeasurement UnitMeasurement { get; }
		// Petrel stores values in SI; this converts one into the template's display unit.
		public Func<double,double> ToDisplay { get; set; } = v => v;
	}

	public class DictionaryTemplate : StubObject
	{
		public DictionaryTemplate( string name, TemplateType type ) : base( name ) { TemplateType = type; }
		public TemplateType TemplateType { get; }
	}

	public class TemplateGroup
	{
		public Template TimeOneWay { get; } = new Template( "One-way time", TemplateType.TimeOneWay, new UnitMeasurement( "Time", "ms" ) );
		public Template SeismicDefault { get; } = new Template( "Seismic (default)", TemplateType.Seismic, new UnitMeasurement( "Amplitude", "" ) );
		public Template General { get; } = new Template( "General", TemplateType.Unknown, new UnitMeasurement( "Unitless", "" ) );
	}

	public class WellKnownTemplates
	{
		public TemplateGroup GeometricalGroup { get; } = new TemplateGroup();
		public TemplateGroup SeismicColorGroup { get; } = new TemplateGroup();
		public TemplateGroup MiscellaneousGroup { get; } = new TemplateGroup();
	}

	public class TemplateService
	{
		// Mnemonic -> template, as the host's catalogue of templates holds them.
		public Dictionary<string,Template> ByMnemonic { get; } = new Dictionary<string,Template>( StringComparer.OrdinalIgnoreCase );
		public Template FindTemplateByMnemonics( string mnemonic )
		{ return mnemonic != null && ByMnemonic.TryGetValue( mnemonic, out Template t ) ? t : null; }
	}

	// A folder in the project's input tree.
	public partial class Collection : StubObject, IEnumerable<IDomainObject>
	{
		protected readonly List<IDomainObject> items_ = new List<IDomainObject>();
		readonly List<Collection> colls_ = new List<Collection>();
		public Collection( string name ) : base( name ) { }
		public CollectionCollection Collections => new CollectionCollection( colls_ );
		public int CollectionCount => colls_.Count;
		public Collection CreateCollection( string name ) { DataManager.checkLocked( this ); return adopt( colls_, new Collection(name) ); }
		public T add<T>( T obj ) where T : StubObject { obj.Parent = this; items_.Add( obj ); return obj; }
		public IEnumerator<IDomainObject> GetEnumerator() { return items_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items_.GetEnumerator(); }
	}

	public class CollectionCollection : IEnumerable<Collection>
	{
		readonly List<Collection> colls_;
		internal CollectionCollection( List<Collection> colls ) { colls_ = colls; }
		public int Count => colls_.Count;
		public IEnumerator<Collection> GetEnumerator() { return colls_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return colls_.GetEnumerator(); }
	}

	public partial class Project : StubObject
	{
		readonly List<Collection> colls_ = new List<Collection>();
		readonly List<IDomainObject> items_ = new List<IDomainObject>();
		internal Project( string name ) : base( name ) { }
		// Objects that hang loose under the project in the input tree.
		public IEnumerable<IDomainObject> rootObjects => items_;
		public T add<T>( T obj ) where T : StubObject { obj.Parent = this; items_.Add( obj ); return obj; }
		public CollectionCollection Collections => new CollectionCollection( colls_ );
		public Collection CreateCollection( string name ) { DataManager.checkLocked( this ); return adopt( colls_, new Collection(name) ); }
		public double ReferenceElevationTime { get; set; }
		public ICoordinateReferenceSystem CoordinateReferenceSystem { get; set; }
		public ICoordinateReferenceSystem GetCoordinateReferenceSystem() { return CoordinateReferenceSystem; }
		// Objects of the other domains that hang under the project (seismic root, well root, ...).
		public Dictionary<Type,object> Roots { get; } = new Dictionary<Type,object>();
		public T getRoot<T>( Func<T> create ) where T : class
		{
			if ( !Roots.TryGetValue( typeof(T), out object r ) ) Roots[typeof(T)] = r = create();
			return (T)r;
		}
	}
}
