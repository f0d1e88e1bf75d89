// Stand-in for Petrel's Ocean API for surfaces and point sets (Slb.Ocean.Petrel.DomainObject.Shapes and the
// interpretation part of Slb.Ocean.Petrel.DomainObject.Seismic): interpretation and survey collections, horizon
// interpretations with their 3D parts (a height field on a seismic lattice, with properties) and 2D parts (samples
// per line), regular height field surfaces, structured surfaces, fault interpretations, point sets and polyline sets.
// Petrel is not rebuilt here: these objects keep their data in memory, in the stand-in project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;

namespace Slb.Ocean.Basics
{
	public struct IndexDouble2
	{
		public IndexDouble2( double i, double j ) { I = i; J = j; }
		public double I { get; set; }
		public double J { get; set; }
	}
}

namespace Slb.Ocean.Petrel.DomainObject.Shapes
{
	public enum PolylineType
	{
		Other = 0, Boundary = 1, Contour = 2, ErosionLine = 3, FaultCenterLine = 4, FaultPolygons = 5,
		FlowLines = 6, GenericMultiZ = 7, GenericSingleZ = 8, Lineaments = 9, MultiZContour = 10,
		FaultStickSet = 11, GenericBoundaryPolygon = 12, TrendLines = 13
	}

	// A point set: its points and their z domain.
	public partial class PointSet : StubObject
	{
		IPoint3Set pts_ = new Point3Set( new Point3[0] );
		Domain dom_ = Domain.ELEVATION_DEPTH;
		public PointSet( string name ) : base( name ) { }
		public IPoint3Set Points
		{
			get { return pts_; }
			set { DataManager.checkLocked( this ); pts_ = new Point3Set( value ); }
		}
		public Domain Domain { get { return dom_; } set { DataManager.checkLocked( this ); dom_ = value; } }
	}

	// One polyline of a polyline set.
	public partial class Polyline : IEnumerable<Point3>
	{
		readonly IPolyline3 line_;
		internal Polyline( IPolyline3 line ) { line_ = line; }
		public IEnumerator<Point3> GetEnumerator() { return line_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return line_.GetEnumerator(); }
	}

	// A set of polylines of one type (fault sticks, boundaries, ...) and their z domain.
	public partial class PolylineSet : StubObject
	{
		List<IPolyline3> lines_ = new List<IPolyline3>();
		Domain dom_ = Domain.ELEVATION_DEPTH;
		PolylineType type_ = PolylineType.Other;
		public PolylineSet( string name ) : base( name ) { }
		public IEnumerable<IPolyline3> Polylines
		{
			get { return lines_.ToList(); }
			set { DataManager.checkLocked( this ); lines_ = value.ToList(); }
		}
		public int PolylineCount => lines_.Count;
		public Polyline GetPolyline( int idx ) { return new Polyline( lines_[idx] ); }
		public Domain Domain { get { return dom_; } set { DataManager.checkLocked( this ); dom_ = value; } }
		public PolylineType Type { get { return type_; } set { DataManager.checkLocked( this ); type_ = value; } }
	}

	// A surface's value at lattice index (I,J); NaN is undefined.
	public partial class RegularHeightFieldSample
	{
		public RegularHeightFieldSample( int i, int j, double value ) { I = i; J = j; Value = value; }
		public int I { get; }
		public int J { get; }
		public double Value { get; }
	}

	// Values on the nodes of a lattice, NaN where undefined.
	public interface IRegularHeightField
	{
		double this[int i, int j] { get; set; }
	}

	// A grid of doubles on a lattice, that its owner lets change only in a transaction.
	internal partial class LatticeGrid : IRegularHeightField
	{
		readonly StubObject owner_;
		readonly double[,] vals_;
		internal LatticeGrid( StubObject owner, SpatialLatticeInfo lattice )
		{
			owner_ = owner;
			Index2 sz = lattice.OriginalLattice.Arrays.SizeIJ;
			vals_ = new double[sz.I, sz.J];
			for ( int i=0; i<sz.I; i++ )
				for ( int j=0; j<sz.J; j++ )
					vals_[i,j] = double.NaN;
		}
		public int SizeI => vals_.GetLength( 0 );
		public int SizeJ => vals_.GetLength( 1 );
		public double this[int i, int j]
		{
			get { return vals_[i,j]; }
			set { DataManager.checkLocked( owner_ ); vals_[i,j] = value; }
		}
		// The defined nodes, as (I, J, value).
		public IEnumerable<RegularHeightFieldSample> defined()
		{
			for ( int i=0; i<SizeI; i++ )
				for ( int j=0; j<SizeJ; j++ )
					if ( !double.IsNaN( vals_[i,j] ) )
						yield return new RegularHeightFieldSample( i, j, vals_[i,j] );
		}
	}

	public abstract partial class Surface : StubObject
	{
		Domain dom_ = Domain.ELEVATION_TIME;
		protected Surface( string name ) : base( name ) { }
		public Domain Domain { get { return dom_; } set { DataManager.checkLocked( this ); dom_ = value; } }
	}

	// A surface whose z values sit on the nodes of its own lattice.
	public partial class RegularHeightFieldSurface : Surface
	{
		readonly LatticeGrid grid_;
		public RegularHeightFieldSurface( string name, SpatialLatticeInfo lattice ) : base( name )
		{
			SpatialLattice = lattice;
			grid_ = new LatticeGrid( this, lattice );
		}
		public SpatialLatticeInfo SpatialLattice { get; }
		public double this[int i, int j] => grid_[i,j];
		public IEnumerable<RegularHeightFieldSample> Samples
		{
			get { return grid_.defined().ToList(); }
			set { foreach ( RegularHeightFieldSample s in value ) grid_[s.I, s.J] = s.Value; }
		}
		public Point2 PositionAtIndex( IndexDouble2 idx )
		{
			double[] xs = { idx.I }; double[] ys = { idx.J };
			SpatialLattice.OriginalLattice.Operations.IndexToXY( xs, ys );
			return new Point2( xs[0], ys[0] );
		}
	}

	// A surface of points on a grid of size SizeIJ, which need not be regular.
	public partial class StructuredSurface : Surface
	{
		readonly List<Point3> pts_;
		public StructuredSurface( string name, Index2 size, IEnumerable<Point3> pts ) : base( name )
		{
			SizeIJ = size;
			pts_ = pts.ToList();
		}
		public Index2 SizeIJ { get; }
		public int SampleCount => pts_.Count;
		public IEnumerable<Point3> Points => pts_.ToList();
	}
}

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
	// Holds the shape objects of a folder of the seismic tree (collections of interpretation, survey and seismic).
	internal partial class ShapeItems
	{
		readonly StubObject owner_;
		internal readonly List<StubObject> items_ = new List<StubObject>();
		internal ShapeItems( StubObject owner ) { owner_ = owner; }
		internal IEnumerable<T> all<T>() { return items_.OfType<T>().ToList(); }
		internal int count<T>() { return items_.OfType<T>().Count(); }
		internal T add<T>( T obj ) where T : StubObject
		{
			DataManager.checkLocked( owner_ );
			obj.Parent = owner_;
			items_.Add( obj );
			return obj;
		}
	}

	// A folder of interpretations: horizons, faults, surfaces, point and polyline sets, sub-folders.
	public partial class InterpretationCollection : StubObject
	{
		readonly ShapeItems items_;
		readonly List<Collection> colls_ = new List<Collection>();
		public InterpretationCollection( string name ) : base( name ) { items_ = new ShapeItems( this ); }
		public IEnumerable<InterpretationCollection> InterpretationCollections => items_.all<InterpretationCollection>();
		public int InterpretationCollectionCount => items_.count<InterpretationCollection>();
		public IEnumerable<HorizonInterpretation> HorizonInterpretations => items_.all<HorizonInterpretation>();
		public int HorizonInterpretationCount => items_.count<HorizonInterpretation>();
		public IEnumerable<FaultInterpretation> FaultInterpretations => items_.all<FaultInterpretation>();
		public int FaultInterpretationCount => items_.count<FaultInterpretation>();
		public IEnumerable<RegularHeightFieldSurface> RegularHeightFieldSurfaces => items_.all<RegularHeightFieldSurface>();
		public int RegularHeightFieldSurfaceCount => items_.count<RegularHeightFieldSurface>();
		public IEnumerable<StructuredSurface> StructuredSurfaces => items_.all<StructuredSurface>();
		public int StructuredSurfaceCount => items_.count<StructuredSurface>();
		public IEnumerable<PointSet> PointSets => items_.all<PointSet>();
		public int PointSetCount => items_.count<PointSet>();
		public IEnumerable<PolylineSet> PolylineSets => items_.all<PolylineSet>();
		public int PolylineSetCount => items_.count<PolylineSet>();
		public IEnumerable<Collection> Collections => colls_.ToList();
		public int CollectionCount => colls_.Count;

		public InterpretationCollection CreateInterpretationCollection( string name ) { return items_.add( new InterpretationCollection(name) ); }
		public HorizonInterpretation CreateHorizonInterpretation( string name, Domain dom ) { return items_.add( new HorizonInterpretation(name, dom) ); }
		public FaultInterpretation CreateFaultInterpretation( string name, Domain dom ) { return items_.add( new FaultInterpretation(name, dom) ); }
		public RegularHeightFieldSurface CreateRegularHeightFieldSurface( string name, SpatialLatticeInfo lattice ) { return items_.add( new RegularHeightFieldSurface(name, lattice) ); }
		public PointSet CreatePointSet( string name ) { return items_.add( new PointSet(name) ); }
		public PolylineSet CreatePolylineSet( string name ) { return items_.add( new PolylineSet(name) ); }
		// What a Petrel user does when importing a structured surface into this folder.
		public StructuredSurface createStructuredSurface( string name, Index2 size, IEnumerable<Point3> pts ) { return items_.add( new StructuredSurface(name, size, pts) ); }
	}

	// A folder of the seismic project for survey data: seismic collections, point and polyline sets, sub-folders.
	public partial class SurveyCollection : StubObject
	{
		readonly ShapeItems items_;
		public SurveyCollection( string name ) : base( name ) { items_ = new ShapeItems( this ); }
		public IEnumerable<SurveyCollection> SurveyCollections => items_.all<SurveyCollection>();
		public int SurveyCollectionCount => items_.count<SurveyCollection>();
		public IEnumerable<SeismicCollection> SeismicCollections => items_.all<SeismicCollection>();
		public int SeismicCollectionCount => items_.count<SeismicCollection>();
		public IEnumerable<PointSet> PointSets => items_.all<PointSet>();
		public int PointSetCount => items_.count<PointSet>();
		public IEnumerable<PolylineSet> PolylineSets => items_.all<PolylineSet>();
		public int PolylineSetCount => items_.count<PolylineSet>();
		public SurveyCollection CreateSurveyCollection( string name ) { return items_.add( new SurveyCollection(name) ); }
		public PointSet CreatePointSet( string name ) { return items_.add( new PointSet(name) ); }
		public PolylineSet CreatePolylineSet( string name ) { return items_.add( new PolylineSet(name) ); }
	}

	public partial class SeismicProject
	{
		ShapeItems shapeitems_;
		ShapeItems shapeItems => shapeitems_ ?? (shapeitems_ = new ShapeItems( this ));
		public IEnumerable<InterpretationCollection> InterpretationCollections => shapeItems.all<InterpretationCollection>();
		public int InterpretationCollectionCount => shapeItems.count<InterpretationCollection>();
		public IEnumerable<SurveyCollection> SurveyCollections => shapeItems.all<SurveyCollection>();
		public int SurveyCollectionCount => shapeItems.count<SurveyCollection>();
		public InterpretationCollection CreateInterpretationCollection( string name ) { return shapeItems.add( new InterpretationCollection(name) ); }
		public SurveyCollection CreateSurveyCollection( string name ) { return shapeItems.add( new SurveyCollection(name) ); }
	}

	public partial class SeismicRoot
	{
		ShapeItems shapeitems_;
		ShapeItems shapeItems => shapeitems_ ?? (shapeitems_ = new ShapeItems( this ));
		public IEnumerable<InterpretationCollection> InterpretationCollections => shapeItems.all<InterpretationCollection>();
		public int InterpretationCollectionCount => shapeItems.count<InterpretationCollection>();
		public InterpretationCollection CreateInterpretationCollection( string name ) { return shapeItems.add( new InterpretationCollection(name) ); }
	}

	public partial class SeismicCollection
	{
		ShapeItems shapeitems_;
		ShapeItems shapeItems => shapeitems_ ?? (shapeitems_ = new ShapeItems( this ));
		public IEnumerable<PointSet> PointSets => shapeItems.all<PointSet>();
		public int PointSetCount => shapeItems.count<PointSet>();
		public IEnumerable<PolylineSet> PolylineSets => shapeItems.all<PolylineSet>();
		public int PolylineSetCount => shapeItems.count<PolylineSet>();
		public PointSet CreatePointSet( string name ) { return shapeItems.add( new PointSet(name) ); }
		public PolylineSet CreatePolylineSet( string name ) { return shapeItems.add( new PolylineSet(name) ); }
	}

	// A horizon: its z domain, its 3D parts (one per seismic survey) and 2D parts.
	public partial class HorizonInterpretation : StubObject
	{
		readonly ShapeItems parts_;
		public HorizonInterpretation( string name, Domain dom ) : base( name ) { Domain = dom; parts_ = new ShapeItems( this ); }
		public Domain Domain { get; }
		public IEnumerable<HorizonInterpretation3D> HorizonInterpretation3Ds => parts_.all<HorizonInterpretation3D>();
		public int HorizonInterpretation3DCount => parts_.count<HorizonInterpretation3D>();
		public IEnumerable<HorizonInterpretation2D> HorizonInterpretation2Ds => parts_.all<HorizonInterpretation2D>();
		public int HorizonInterpretation2DCount => parts_.count<HorizonInterpretation2D>();
		public HorizonInterpretation3D CreateHorizonInterpretation3D( SeismicCollection coll )
		{
			if ( coll == null || coll.SpatialLattice == null ) throw new ArgumentException( "No seismic collection with a lattice" );
			return parts_.add( new HorizonInterpretation3D( this, coll.SpatialLattice ) );
		}
		// What a Petrel user does when interpreting this horizon on the 2D lines of a seismic collection.
		public HorizonInterpretation2D createHorizonInterpretation2D( SeismicCollection coll ) { return parts_.add( new HorizonInterpretation2D( this, coll ) ); }
	}

	public partial class HorizonInterpretation3DSample
	{
		public HorizonInterpretation3DSample( int i, int j, double value ) { I = i; J = j; Value = value; }
		public int I { get; }
		public int J { get; }
		public double Value { get; }
	}

	// A horizon's part on a seismic survey: a height field on the survey's lattice, and properties on it.
	public partial class HorizonInterpretation3D : StubObject
	{
		readonly LatticeGrid field_;
		readonly ShapeItems props_;
		internal HorizonInterpretation3D( HorizonInterpretation hor, SpatialLatticeInfo lattice ) : base( hor.Name )
		{
			SpatialLattice = lattice;
			field_ = new LatticeGrid( this, lattice );
			props_ = new ShapeItems( this );
		}
		public SpatialLatticeInfo SpatialLattice { get; }
		public IRegularHeightField RegularHeightField => field_;
		public IEnumerable<HorizonInterpretation3DSample> Samples
			=> field_.defined().Select( s => new HorizonInterpretation3DSample( s.I, s.J, s.Value ) ).ToList();
		public int SampleCount => field_.defined().Count();
		public IEnumerable<HorizonProperty3D> HorizonProperty3Ds => props_.all<HorizonProperty3D>();
		public int HorizonProperty3DCount => props_.count<HorizonProperty3D>();
		public IEnumerable<DictionaryHorizonProperty3D> DictionaryHorizonProperty3Ds => props_.all<DictionaryHorizonProperty3D>();
		public int DictionaryHorizonProperty3DCount => props_.count<DictionaryHorizonProperty3D>();
		public HorizonProperty3D CreateProperty( Template templ ) { return props_.add( new HorizonProperty3D( templ, SpatialLattice ) ); }
		public DictionaryHorizonProperty3D CreateDictionaryProperty( DictionaryTemplate templ ) { return props_.add( new DictionaryHorizonProperty3D( templ, SpatialLattice ) ); }
	}

	// A continuous property of a 3D horizon, on its lattice.
	public partial class HorizonProperty3D : StubObject
	{
		readonly LatticeGrid vals_;
		internal HorizonProperty3D( Template templ, SpatialLatticeInfo lattice ) : base( templ.Name )
		{
			SpatialLattice = lattice;
			vals_ = new LatticeGrid( this, lattice );
		}
		public SpatialLatticeInfo SpatialLattice { get; }
		public double this[int i, int j] { get { return vals_[i,j]; } set { vals_[i,j] = value; } }
	}

	// A discrete (dictionary) property of a 3D horizon: a code per node, -1 where undefined.
	public partial class DictionaryHorizonProperty3D : StubObject
	{
		readonly int[,] vals_;
		internal DictionaryHorizonProperty3D( DictionaryTemplate templ, SpatialLatticeInfo lattice ) : base( templ.Name )
		{
			SpatialLattice = lattice;
			Index2 sz = lattice.OriginalLattice.Arrays.SizeIJ;
			vals_ = new int[sz.I, sz.J];
			for ( int i=0; i<sz.I; i++ )
				for ( int j=0; j<sz.J; j++ )
					vals_[i,j] = -1;
		}
		public SpatialLatticeInfo SpatialLattice { get; }
		public int this[int i, int j] { get { return vals_[i,j]; } set { DataManager.checkLocked( this ); vals_[i,j] = value; } }
	}

	public partial class HorizonInterpretation2DSample
	{
		public HorizonInterpretation2DSample( int traceidx, double value ) { TraceIndex = traceidx; Value = value; }
		public int TraceIndex { get; }
		public double Value { get; }
	}

	// A horizon's part on the 2D lines of a seismic collection: samples per line.
	public partial class HorizonInterpretation2D : StubObject
	{
		readonly Dictionary<SeismicLine2D,List<HorizonInterpretation2DSample>> samples_
					= new Dictionary<SeismicLine2D,List<HorizonInterpretation2DSample>>();
		internal HorizonInterpretation2D( HorizonInterpretation hor, SeismicCollection coll ) : base( hor.Name )
		{
			HorizonInterpretation = hor;
			SeismicCollection = coll;
		}
		public HorizonInterpretation HorizonInterpretation { get; }
		public SeismicCollection SeismicCollection { get; }
		public IEnumerable<LineGeometry> LineGeometries => samples_.Keys.Select( l => l.LineGeometry ).ToList();
		public int GetSampleCount( SeismicLine2D line ) { return samples_.TryGetValue( line, out var s ) ? s.Count : 0; }
		public IEnumerable<HorizonInterpretation2DSample> this[SeismicLine2D line]
		{
			get { return samples_.TryGetValue( line, out var s ) ? s.ToList() : new List<HorizonInterpretation2DSample>(); }
			set { DataManager.checkLocked( this ); samples_[line] = value.ToList(); }
		}
	}

	// One stick of a fault interpretation.
	public partial class FaultInterpretationPolyline
	{
		public FaultInterpretationPolyline( Polyline3 line ) { Polyline = line; }
		public Polyline3 Polyline { get; }
	}

	// A fault interpreted as sticks, and their z domain.
	public partial class FaultInterpretation : StubObject
	{
		List<FaultInterpretationPolyline> sticks_ = new List<FaultInterpretationPolyline>();
		public FaultInterpretation( string name, Domain dom ) : base( name ) { Domain = dom; }
		public Domain Domain { get; }
		public IEnumerable<FaultInterpretationPolyline> GetPolylines() { return sticks_.ToList(); }
		public void SetPolylines( IEnumerable<FaultInterpretationPolyline> sticks ) { DataManager.checkLocked( this ); sticks_ = sticks.ToList(); }
	}
}

namespace Slb.Ocean.Petrel.DomainObject
{
	// The shape objects of an input folder.
	public partial class Collection
	{
		public IEnumerable<PointSet> PointSets => items_.OfType<PointSet>().ToList();
		public int PointSetCount => items_.OfType<PointSet>().Count();
		public IEnumerable<PolylineSet> PolylineSets => items_.OfType<PolylineSet>().ToList();
		public int PolylineSetCount => items_.OfType<PolylineSet>().Count();
		public IEnumerable<RegularHeightFieldSurface> RegularHeightFieldSurfaces => items_.OfType<RegularHeightFieldSurface>().ToList();
		public int RegularHeightFieldSurfaceCount => items_.OfType<RegularHeightFieldSurface>().Count();
		public IEnumerable<StructuredSurface> StructuredSurfaces => items_.OfType<StructuredSurface>().ToList();
		public int StructuredSurfaceCount => items_.OfType<StructuredSurface>().Count();
		public RegularHeightFieldSurface CreateRegularHeightFieldSurface( string name, SpatialLatticeInfo lattice )
		{ DataManager.checkLocked( this ); return add( new RegularHeightFieldSurface(name, lattice) ); }
	}

	// The shape objects that lie loose at the top of the project.
	public partial class Project
	{
		public int PointSetCount => rootObjects.OfType<PointSet>().Count();
		public IEnumerable<PolylineSet> PolylineSets => rootObjects.OfType<PolylineSet>().ToList();
		public int PolylineSetCount => rootObjects.OfType<PolylineSet>().Count();
		public int RegularHeightFieldSurfaceCount => rootObjects.OfType<RegularHeightFieldSurface>().Count();
		public int StructuredSurfaceCount => rootObjects.OfType<StructuredSurface>().Count();
	}
}
