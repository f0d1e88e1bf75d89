// Stand-in for Petrel's Ocean core API (Slb.Ocean.Core, Slb.Ocean.Geometry, Slb.Ocean.Basics, Slb.Ocean.Units):
// droids, the data manager and its transactions, services, plug-in and module types, geometry.
// Petrel itself is not rebuilt here; this only lets the plug-in's code run against an in-memory project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Slb.Ocean.Core
{
	public partial class Droid
	{
		string str_;
		public Droid( string str )
		{
			if ( string.IsNullOrEmpty(str) ) throw new ArgumentException( "Empty droid" );
			str_ = str;
		}
		public override string ToString() { return str_; }
		public override bool Equals( object o ) { return o is Droid d && d.str_ == str_; }
		public override int GetHashCode() { return str_.GetHashCode(); }
		public static bool operator ==( Droid a, Droid b ) { return ReferenceEquals(a,b) || (!ReferenceEquals(a,null) && a.Equals(b)); }
		public static bool operator !=( Droid a, Droid b ) { return !(a == b); }
	}

	public interface IIdentifiable { Droid Droid { get; } }

	// Base of every stand-in domain object: a droid that the data manager resolves, a name, a description, a colour.
	public abstract class StubObject : IIdentifiable, Slb.Ocean.Data.Hosting.IDomainObject, Slb.Ocean.Petrel.UI.INameInfoSource
	{
		public virtual Slb.Ocean.Petrel.UI.NameInfo NameInfo => new Slb.Ocean.Petrel.UI.NameInfo( Name, Description, Color );
		static int lastid_;
		protected StubObject( string name = null )
		{
			Droid = new Droid( "stub:" + GetType().Name + ":" + Interlocked.Increment( ref lastid_ ) );
			Name = name;
			DataManager.register( this );
		}
		public Droid Droid { get; private set; }
		public virtual string Name { get; set; }
		public string Description { get; set; } = "";
		public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Gray;
		public object Parent { get; set; }
		// Adds a child to a list of this object's and makes this its parent.
		protected T adopt<T>( List<T> lst, T child ) where T : StubObject
		{
			child.Parent = this;
			lst.Add( child );
			return child;
		}
	}

	public interface ITransaction : IDisposable
	{
		void Lock( object obj );
		void Commit();
	}

	public static class DataManager
	{
		static readonly Dictionary<Droid,WeakReference> objs_ = new Dictionary<Droid,WeakReference>();
		internal static readonly HashSet<object> locked_ = new HashSet<object>();

		internal static void register( StubObject obj )
		{ lock ( objs_ ) objs_[obj.Droid] = new WeakReference( obj ); }

		public static object Resolve( Droid droid )
		{
			if ( droid == null ) return null;
			lock ( objs_ ) return objs_.TryGetValue( droid, out WeakReference wr ) ? wr.Target : null;
		}

		public static ITransaction NewTransaction() { return new Transaction(); }
		public static Slb.Ocean.Petrel.DataSourceManager DataSourceManager { get; } = new Slb.Ocean.Petrel.DataSourceManager();

		// Objects change only in a transaction that locked them (or their parent).
		public static void checkLocked( StubObject obj )
		{
			lock ( locked_ )
			{
				for ( object o = obj; o != null; o = (o as StubObject)?.Parent )
					if ( locked_.Contains(o) ) return;
			}
			throw new InvalidOperationException( "Object not locked in a transaction: " + obj.Name );
		}

		class Transaction : ITransaction
		{
			readonly List<object> mine_ = new List<object>();
			public void Lock( object obj )
			{
				if ( obj == null ) throw new ArgumentNullException( nameof(obj) );
				lock ( locked_ ) { if ( locked_.Add(obj) ) mine_.Add( obj ); }
			}
			public void Commit() { }	// changes are made in place, under the locks
			public void Dispose()
			{
				lock ( locked_ ) { foreach ( object o in mine_ ) locked_.Remove( o ); }
				mine_.Clear();
			}
		}
	}

	public static class CoreSystem
	{
		// Petrel always has a log channel catalogue; a host or test fills it, or puts another
		static readonly Dictionary<Type,object> services_ = new Dictionary<Type,object>
			{ { typeof(Slb.Ocean.Catalogs.ILogChannelCatalog), new Slb.Ocean.Catalogs.LogChannelCatalog() } };
		public static T GetService<T>() where T : class
		{ lock ( services_ ) return services_.TryGetValue( typeof(T), out object s ) ? (T)s : null; }
		public static void AddService<T>( T service ) where T : class
		{ lock ( services_ ) services_[typeof(T)] = service; }
	}

	public interface IModule : IDisposable
	{
		void Initialize();
		void Integrate();
		void IntegratePresentation();
		void Disintegrate();
	}

	public interface IModuleAppearance
	{
		string Description { get; }
		string DisplayName { get; }
		string ImageResourceName { get; }
		Uri ModuleUri { get; }
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class ModuleAppearanceAttribute : Attribute
	{
		public ModuleAppearanceAttribute( Type t ) { AppearanceType = t; }
		public Type AppearanceType { get; }
	}

	public class ModuleReference
	{
		public ModuleReference( Type t ) { ModuleType = t; }
		public Type ModuleType { get; }
	}

	public class ModuleTrust
	{
		public ModuleTrust( string name ) { Name = name; }
		public string Name { get; }
	}

	public class PluginIdentifier
	{
		public PluginIdentifier( string name, Version version ) { Name = name; Version = version; }
		public string Name { get; }
		public Version Version { get; }
	}

	public abstract class Plugin
	{
		public abstract string Name { get; }
		public abstract string AppVersion { get; }
		public abstract string Description { get; }
		public abstract string ImageResourceName { get; }
		public abstract Uri PluginUri { get; }
		public abstract IEnumerable<ModuleReference> Modules { get; }
		public abstract PluginIdentifier PluginId { get; }
		public abstract ModuleTrust Trust { get; }
		public abstract string Author { get; }
		public abstract string Contact { get; }
		public abstract IEnumerable<PluginIdentifier> Dependencies { get; }
	}
}

namespace Slb.Ocean.Data.Hosting
{
	public interface IDomainObject { }
}

namespace Slb.Ocean.Petrel.UI
{
	public class NameInfo
	{
		public NameInfo( string name, string description, System.Drawing.Color color ) { Name = name; Description = description; Color = color; }
		public string Name { get; }
		public string Description { get; }
		public System.Drawing.Color Color { get; }
	}

	// What Petrel's tree shows of an object: its name, description and colour.
	public interface INameInfoSource { NameInfo NameInfo { get; } }
}

namespace Slb.Ocean.Basics
{
	public struct Index2
	{
		public Index2( int i, int j ) { I = i; J = j; }
		public int I { get; set; }
		public int J { get; set; }
	}

	public struct Index3
	{
		public Index3( int i, int j, int k ) { I = i; J = j; K = k; }
		public int I { get; set; }
		public int J { get; set; }
		public int K { get; set; }
	}
}

namespace Slb.Ocean.Geometry
{
	public partial class Point2
	{
		public Point2( double x, double y ) { X = x; Y = y; }
		public static Point2 Zero => new Point2( 0, 0 );
		public double X { get; set; }
		public double Y { get; set; }
	}

	public partial class Point3
	{
		public Point3( double x, double y, double z ) { X = x; Y = y; Z = z; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	public partial class Vector3
	{
		public Vector3( double x, double y, double z ) { X = x; Y = y; Z = z; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	public interface IPoint3Set : IEnumerable<Point3>
	{
		int Count { get; }
	}

	public partial class Point3Set : IPoint3Set
	{
		readonly List<Point3> pts_;
		public Point3Set( IEnumerable<Point3> pts ) { pts_ = pts.ToList(); }
		public int Count => pts_.Count;
		public Point3 this[int idx] => pts_[idx];
		public IEnumerator<Point3> GetEnumerator() { return pts_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return pts_.GetEnumerator(); }
	}

	public interface IPolyline3 : IEnumerable<Point3>
	{
		int PointCount { get; }
		bool IsClosed { get; }
	}

	public partial class Polyline3 : IPolyline3
	{
		readonly List<Point3> pts_;
		public Polyline3( IEnumerable<Point3> pts, bool closed = false ) { pts_ = pts.ToList(); IsClosed = closed; }
		public int PointCount => pts_.Count;
		public bool IsClosed { get; }
		public Point3 this[int idx] => pts_[idx];
		public IEnumerator<Point3> GetEnumerator() { return pts_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return pts_.GetEnumerator(); }
	}
}

namespace Slb.Ocean.Units
{
	public interface IUnitMeasurement { string Name { get; } }
	public interface IUnit { string Symbol { get; } }

	public partial class UnitMeasurement : IUnitMeasurement, IUnit
	{
		public UnitMeasurement( string name, string symbol ) { Name = name; Symbol = symbol; }
		public string Name { get; }
		public string Symbol { get; }
	}
}
