// Stand-in for Petrel's Ocean well domain (Slb.Ocean.Petrel.DomainObject.Well, Slb.Ocean.Petrel.Well) and the
// log channel catalog (Slb.Ocean.Catalogs): the well root, borehole folders, boreholes with their well head,
// reference levels and trajectory, logs, dictionary logs, checkshots, time-depth relations and markers.
// Petrel itself is not rebuilt here; this keeps a project's well data in memory and does what each member names.
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.Well
{
	// The project's well domain: the main borehole folder, the global log versions and the marker collections.
	public partial class WellRoot : StubObject
	{
		BoreholeCollection bhcoll_;
		readonly BoreholeCollection nullcoll_;
		readonly List<MarkerCollection> mcs_ = new List<MarkerCollection>();

		WellRoot( Project prj ) : base( "Wells" )
		{
			Parent = prj;
			nullcoll_ = new BoreholeCollection( "" ) { Parent = this };
			LogVersionCollection = new LogVersionCollection { Parent = this };
		}

		public static WellRoot Get( Project prj ) { return prj?.getRoot( () => new WellRoot(prj) ); }

		public bool HasBoreholeCollection => bhcoll_ != null;
		// Petrel answers an empty folder while the project has no wells.
		public BoreholeCollection BoreholeCollection => bhcoll_ ?? nullcoll_;
		public BoreholeCollection GetOrCreateBoreholeCollection()
		{
			if ( bhcoll_ == null )
			{
				DataManager.checkLocked( this );
				bhcoll_ = new BoreholeCollection( "Wells" ) { Parent = this };
			}
			return bhcoll_;
		}

		public LogVersionCollection LogVersionCollection { get; }

		public IEnumerable<MarkerCollection> MarkerCollections => mcs_.ToList();
		public MarkerCollection CreateMarkerCollection( string name )
		{ DataManager.checkLocked( this ); return adopt( mcs_, new MarkerCollection(name) ); }
	}

	public partial class BoreholeCollection : StubObject, IEnumerable<Borehole>
	{
		readonly List<Borehole> bhs_ = new List<Borehole>();
		readonly List<BoreholeCollection> colls_ = new List<BoreholeCollection>();
		public BoreholeCollection( string name ) : base( name ) { }

		public int Count => bhs_.Count;
		public int BoreholeCollectionCount => colls_.Count;
		public IEnumerable<BoreholeCollection> BoreholeCollections => colls_.ToList();
		public BoreholeCollection CreateBoreholeCollection( string name )
		{ DataManager.checkLocked( this ); return adopt( colls_, new BoreholeCollection(name) ); }
		public Borehole CreateBorehole( string name )
		{ DataManager.checkLocked( this ); return adopt( bhs_, new Borehole(name) ); }

		public IEnumerator<Borehole> GetEnumerator() { return bhs_.ToList().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public partial class ReferenceLevel
	{
		public ReferenceLevel( string name, double offset, string description )
		{ Name = name; Offset = offset; Description = description; }
		public string Name { get; }
		// Elevation of the level above the project's datum.
		public double Offset { get; }
		public string Description { get; }
	}

	public partial class Borehole : StubObject
	{
		Point2 wellhead_ = new Point2( 0, 0 );
		ReferenceLevel wrl_;
		IList<ReferenceLevel> reflvls_ = new List<ReferenceLevel>();
		WellLog activetdr_;
		CheckShot activecs_;

		internal Borehole( string name ) : base( name )
		{
			Trajectory = new Trajectory { Parent = this };
			LogCollection = new LogCollection( "Well logs" ) { Parent = this };
			Logs = new Logs( this );
		}

		public BoreholeCollection BoreholeCollection => Parent as BoreholeCollection;
		public string UWI { get; set; } = "";
		public Point2 WellHead
		{
			get { return wellhead_; }
			set { DataManager.checkLocked( this ); wellhead_ = value; }
		}
		public ReferenceLevel WorkingReferenceLevel
		{
			get { return wrl_; }
			set { DataManager.checkLocked( this ); wrl_ = value; }
		}
		public IList<ReferenceLevel> ReferenceLevels
		{
			get { return reflvls_; }
			set { DataManager.checkLocked( this ); reflvls_ = value; }
		}

		public Trajectory Trajectory { get; }
		public LogCollection LogCollection { get; }
		public Logs Logs { get; }

		public int GetMarkerCount( MarkerCollection mc ) { return GetMarkers( mc ).Count(); }
		public IEnumerable<Marker> GetMarkers( MarkerCollection mc )
		{ return mc == null ? Enumerable.Empty<Marker>() : mc.markers_.Where( m => m.Borehole == this ).ToList(); }

		// The relation in use: the one last made from a checkshot; its checkshot, else the first one made.
		public WellLog GetActiveTimeDepthRelation() { return activetdr_; }
		public CheckShot GetActiveCheckShot() { return activecs_ ?? Logs.CheckShots.FirstOrDefault(); }

		// A time-depth log from a checkshot: one-way time at each checkshot depth.
		public WellLog CreateTimeDepthRelationLog( WellLogVersion version, CheckShot cs )
		{
			WellLog log = Logs.CreateWellLog( version );
			log.Samples = cs.SortedCheckShotSamples.Select( s => new WellLogSample( s.MD, (float)(s.TWT / 2) ) ).ToArray();
			activetdr_ = log;
			activecs_ = cs;
			return log;
		}

		// Values at each record of the definitive survey in a domain: Z of a record is its elevation; TVD and
		// MD are from the working reference level, with the well vertical from there to the first record.
		double[] valuesAlongTrack( Domain dom )
		{
			List<Point3> pts = Trajectory.points();
			double wrl = wrl_ == null || double.IsNaN( wrl_.Offset ) ? 0 : wrl_.Offset;
			double[] ret = new double[pts.Count];
			for ( int idx=0; idx<pts.Count; idx++ )
			{
				Point3 pt = pts[idx];
				if ( dom == Domain.INDEX ) ret[idx] = idx;
				else if ( dom == Domain.X ) ret[idx] = pt.X;
				else if ( dom == Domain.Y ) ret[idx] = pt.Y;
				else if ( dom == Domain.TVD_WRL ) ret[idx] = wrl - pt.Z;
				else if ( dom == Domain.MD )
				{
					if ( idx == 0 ) { ret[idx] = wrl - pt.Z; continue; }
					Point3 prev = pts[idx-1];
					double dx = pt.X-prev.X, dy = pt.Y-prev.Y, dz = pt.Z-prev.Z;
					ret[idx] = ret[idx-1] + Math.Sqrt( dx*dx + dy*dy + dz*dz );
				}
				else
					throw new ArgumentException( "Borehole transform does not support domain " + dom );
			}
			return ret;
		}

		// Maps values of one domain to another along the trajectory, interpolating between records;
		// a value outside the track gives NaN.
		public void Transform( Domain from, double[] values, double[] result, Domain to )
		{
			if ( values == null || result == null || result.Length < values.Length )
				throw new ArgumentException( "Transform needs a result array as long as its input" );
			double[] src = valuesAlongTrack( from );
			double[] dest = valuesAlongTrack( to );
			if ( src.Length < 1 )
				throw new InvalidOperationException( "Borehole " + Name + " has no trajectory" );

			for ( int ival=0; ival<values.Length; ival++ )
			{
				double v = values[ival];
				result[ival] = double.NaN;
				if ( src.Length == 1 && v == src[0] )
					result[ival] = dest[0];
				for ( int idx=0; idx<src.Length-1; idx++ )
				{
					double s0 = src[idx], s1 = src[idx+1];
					if ( v < Math.Min(s0,s1) || v > Math.Max(s0,s1) )
						continue;
					double frac = s1 == s0 ? 0 : (v-s0) / (s1-s0);
					result[ival] = dest[idx] + frac * (dest[idx+1]-dest[idx]);
					break;
				}
			}
		}
	}

	public partial class Trajectory : StubObject
	{
		internal Trajectory() : base( "Trajectory" ) { TrajectoryCollection = new TrajectoryCollection { Parent = this }; }
		public TrajectoryCollection TrajectoryCollection { get; }
		internal List<Point3> points()
		{
			XyzTrajectory surv = TrajectoryCollection.DefinitiveSurvey;
			return surv == null ? new List<Point3>() : surv.records_.Select( r => r.Point ).ToList();
		}
		public IPolyline3 TrajectoryPolyline => new Polyline3( points() );
		public int TrajectoryPolylineRecordCount => points().Count;
	}

	public partial class TrajectoryCollection : StubObject
	{
		readonly List<XyzTrajectory> survs_ = new List<XyzTrajectory>();
		XyzTrajectory definitive_;
		internal TrajectoryCollection() : base( "Trajectories" ) { }

		public T CreateTrajectory<T>( string name ) where T : XyzTrajectory
		{
			DataManager.checkLocked( this );
			T surv = (T)Activator.CreateInstance( typeof(T), true );
			surv.Name = name;
			adopt( survs_, (XyzTrajectory)surv );
			return surv;
		}
		public XyzTrajectory DefinitiveSurvey
		{
			get { return definitive_; }
			set
			{
				DataManager.checkLocked( this );
				if ( value != null && !survs_.Contains(value) )
					throw new ArgumentException( "Survey is not in this borehole's trajectory collection" );
				definitive_ = value;
			}
		}
	}

	public enum CalculationAlgorithmType { MinimumCurvature = 0, Tangential = 1, Linearization = 2 }

	public partial class XyzTrajectorySettings
	{
		public XyzTrajectorySettings( CalculationAlgorithmType alg ) { CalculationAlgorithm = alg; }
		public CalculationAlgorithmType CalculationAlgorithm { get; }
	}

	public partial class XyzTrajectoryRecord
	{
		public XyzTrajectoryRecord( Point3 pt ) { Point = pt; }
		public Point3 Point { get; }
	}

	// An explicit survey: X, Y and elevation Z at each record (the stand-in joins records with straight lines).
	public partial class XyzTrajectory : StubObject
	{
		internal List<XyzTrajectoryRecord> records_ = new List<XyzTrajectoryRecord>();
		XyzTrajectorySettings settings_;
		protected XyzTrajectory() { }
		/// <summary>
		/// Settings are only stored: the track always joins records with straight lines, whichever
		/// calculation algorithm is chosen, where Petrel computes the path between records with
		/// that algorithm.
		/// </summary>
		public XyzTrajectorySettings Settings
		{
			get { return settings_; }
			set { DataManager.checkLocked( this ); settings_ = value; }
		}
		public IEnumerable<XyzTrajectoryRecord> Records
		{
			get { return records_.ToList(); }
			set { DataManager.checkLocked( this ); records_ = value.ToList(); }
		}
	}

	// The log versions of the project (Petrel's "Global well logs"): a borehole's logs are made from them.
	public partial class LogVersionCollection : StubObject
	{
		readonly List<StubObject> versions_ = new List<StubObject>();
		internal LogVersionCollection() : base( "Global well logs" ) { }
		public WellLogVersion CreateWellLogVersion( string name, Template templ )
		{ DataManager.checkLocked( this ); return (WellLogVersion)adopt( versions_, new WellLogVersion(name,templ) ); }
		public CheckShotVersion CreateCheckShotVersion( string name )
		{ DataManager.checkLocked( this ); return (CheckShotVersion)adopt( versions_, new CheckShotVersion(name) ); }
		public DictionaryWellLogVersion createDictionaryWellLogVersion( string name, DictionaryTemplate templ )
		{ DataManager.checkLocked( this ); return (DictionaryWellLogVersion)adopt( versions_, new DictionaryWellLogVersion(name,templ) ); }
	}

	public partial class WellLogVersion : StubObject
	{
		internal WellLogVersion( string name, Template templ ) : base( name ) { Template = templ; }
		public Template Template { get; }
	}

	public partial class DictionaryWellLogVersion : StubObject
	{
		internal DictionaryWellLogVersion( string name, DictionaryTemplate templ ) : base( name ) { DictionaryTemplate = templ; }
		public DictionaryTemplate DictionaryTemplate { get; }
	}

	public partial class CheckShotVersion : StubObject
	{
		internal CheckShotVersion( string name ) : base( name ) { }
	}

	// A folder of a borehole's logs.
	public partial class LogCollection : StubObject
	{
		internal readonly List<WellLog> logs_ = new List<WellLog>();
		internal readonly List<DictionaryWellLog> diclogs_ = new List<DictionaryWellLog>();
		readonly List<LogCollection> colls_ = new List<LogCollection>();
		internal LogCollection( string name ) : base( name ) { }

		public Borehole Borehole
		{
			get
			{
				object obj = Parent;
				while ( obj is LogCollection lc ) obj = lc.Parent;
				return obj as Borehole;
			}
		}
		public int WellLogCount => logs_.Count;
		public int DictionaryWellLogCount => diclogs_.Count;
		public int LogCollectionCount => colls_.Count;
		public IEnumerable<WellLog> WellLogs => logs_.ToList();
		public IEnumerable<DictionaryWellLog> DictionaryWellLogs => diclogs_.ToList();
		public IEnumerable<LogCollection> LogCollections => colls_.ToList();
	}

	// The logs of one borehole: new logs go into its main log folder; checkshots are kept apart.
	public partial class Logs
	{
		readonly Borehole bh_;
		readonly List<CheckShot> css_ = new List<CheckShot>();
		internal Logs( Borehole bh ) { bh_ = bh; }

		public int CheckShotCount => css_.Count;
		public IEnumerable<CheckShot> CheckShots => css_.ToList();

		public WellLog CreateWellLog( WellLogVersion version )
		{
			DataManager.checkLocked( bh_ );
			return bh_.LogCollection.adoptLog( bh_.LogCollection.logs_, new WellLog(version) );
		}
		public CheckShot CreateCheckShot( CheckShotVersion version )
		{
			DataManager.checkLocked( bh_ );
			CheckShot cs = new CheckShot( version ) { Parent = bh_ };
			css_.Add( cs );
			return cs;
		}
		public DictionaryWellLog createDictionaryWellLog( DictionaryWellLogVersion version )
		{
			DataManager.checkLocked( bh_ );
			return bh_.LogCollection.adoptLog( bh_.LogCollection.diclogs_, new DictionaryWellLog(version) );
		}
	}

	public partial class LogCollection
	{
		internal T adoptLog<T>( List<T> lst, T log ) where T : StubObject { return adopt( lst, log ); }
	}

	public struct WellLogSample
	{
		public WellLogSample( double md, float value ) { MD = md; Value = value; }
		public double MD { get; }
		public float Value { get; }
	}

	public partial class WellLog : StubObject
	{
		WellLogSample[] samples_ = new WellLogSample[0];
		internal WellLog( WellLogVersion version ) : base( version.Name ) { WellLogVersion = version; }
		public WellLogVersion WellLogVersion { get; }
		public LogCollection LogCollection => Parent as LogCollection;
		public Borehole Borehole => LogCollection?.Borehole;
		public int SampleCount => samples_.Length;
		public IEnumerable<WellLogSample> Samples
		{
			get { return samples_.ToList(); }
			set { DataManager.checkLocked( this ); samples_ = value.OrderBy( s => s.MD ).ToArray(); }
		}
	}

	public struct DictionaryWellLogSample
	{
		public DictionaryWellLogSample( double md, int value ) { MD = md; Value = value; }
		public double MD { get; }
		public int Value { get; }
	}

	public partial class DictionaryWellLog : StubObject
	{
		DictionaryWellLogSample[] samples_ = new DictionaryWellLogSample[0];
		internal DictionaryWellLog( DictionaryWellLogVersion version ) : base( version.Name ) { DictionaryWellLogVersion = version; }
		public DictionaryWellLogVersion DictionaryWellLogVersion { get; }
		public int SampleCount => samples_.Length;
		public IEnumerable<DictionaryWellLogSample> Samples
		{
			get { return samples_.ToList(); }
			set { DataManager.checkLocked( this ); samples_ = value.OrderBy( s => s.MD ).ToArray(); }
		}
	}

	public struct CheckShotSample
	{
		public CheckShotSample( double md, double twt ) { MD = md; TWT = twt; }
		public double MD { get; }
		public double TWT { get; }
	}

	public partial class CheckShot : StubObject
	{
		CheckShotSample[] samples_ = new CheckShotSample[0];
		internal CheckShot( CheckShotVersion version ) : base( version.Name ) { }
		public int SampleCount => samples_.Length;
		public IEnumerable<CheckShotSample> CheckShotSamples
		{
			get { return samples_.ToList(); }
			set { DataManager.checkLocked( this ); samples_ = value.ToArray(); }
		}
		public IEnumerable<CheckShotSample> SortedCheckShotSamples => samples_.OrderBy( s => s.MD ).ToList();
	}

	// What a marker picks: a horizon, an interface or a fault of a marker collection.
	public abstract partial class Surface : StubObject
	{
		protected Surface() { }
	}

	public partial class Interface : Surface { internal Interface() { } }

	public partial class Fault : Surface { internal Fault() { } }

	public partial class MarkerCollection : StubObject
	{
		readonly List<Surface> surfs_ = new List<Surface>();
		internal readonly List<Marker> markers_ = new List<Marker>();
		internal MarkerCollection( string name ) : base( name ) { }

		public int MarkerCount => markers_.Count;
		public Marker this[int idx] => markers_[idx];
		public Interface CreateInterface() { DataManager.checkLocked( this ); return (Interface)adopt( surfs_, new Interface() ); }
		public Fault CreateFault() { DataManager.checkLocked( this ); return (Fault)adopt( surfs_, new Fault() ); }
		public Marker CreateMarker( Borehole bh, Surface surf, double md )
		{
			DataManager.checkLocked( this );
			if ( surf != null && !surfs_.Contains(surf) )
				throw new ArgumentException( "Surface is not in marker collection " + Name );
			return adopt( markers_, new Marker(bh,surf,md) );
		}
	}

	public partial class Marker : StubObject
	{
		internal Marker( Borehole bh, Surface surf, double md ) { Borehole = bh; Surface = surf; MD = md; }
		public Borehole Borehole { get; }
		public Surface Surface { get; }
		public MarkerCollection MarkerCollection => Parent as MarkerCollection;
		public double MD { get; }
	}
}

namespace Slb.Ocean.Catalogs
{
	// One log channel of Petrel's catalogue: its mnemonic (Code), the catalogue it comes from and its value type.
	public interface ILogChannel
	{
		string Code { get; }
		string Namespace { get; }
		Type ValueType { get; }
	}

	public interface ILogChannelCatalog
	{
		IEnumerable<ILogChannel> GetAllLogChannels();
	}

	// The catalogue a host (or a test) registers with CoreSystem.AddService<ILogChannelCatalog>.
	public partial class LogChannelCatalog : ILogChannelCatalog
	{
		class Channel : ILogChannel
		{
			public string Code { get; set; }
			public string Namespace { get; set; }
			public Type ValueType { get; set; }
		}
		readonly List<ILogChannel> channels_ = new List<ILogChannel>();
		public LogChannelCatalog add( string code, string nmspace, Type valtype )
		{
			channels_.Add( new Channel { Code = code, Namespace = nmspace, ValueType = valtype } );
			return this;
		}
		public IEnumerable<ILogChannel> GetAllLogChannels() { return channels_.ToList(); }
	}
}
