// Stand-in for Petrel's Ocean API for seismic data (Slb.Ocean.Petrel.DomainObject.Seismic and .Prestack, the
// Wavelet of Slb.Ocean.Petrel.DomainObject, Range1, Polyline2 and Point2Extensions): the seismic project and its
// collections, the spatial lattice of a 3D survey (index <-> inline/crossline <-> XY by its geometry), cubes that keep
// their samples, 2D line sets and lines, wavelets, prestack data sets with gathers and their bulk and header views.
// Petrel is not rebuilt here: these objects keep their data in memory, in the stand-in project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace Slb.Ocean.Basics
{
	public partial class Range1<T>
	{
		public Range1( T min, T max ) { Min = min; Max = max; }
		public T Min { get; }
		public T Max { get; }
	}
}

namespace Slb.Ocean.Geometry
{
	public partial class Polyline2 : IEnumerable<Point2>
	{
		readonly List<Point2> pts_;
		public Polyline2( IEnumerable<Point2> pts ) { pts_ = pts.ToList(); }
		public IEnumerator<Point2> GetEnumerator() { return pts_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return pts_.GetEnumerator(); }
		public override string ToString() { return "Polyline2 (" + pts_.Count + " points)"; }
	}

	public static partial class Point2Extensions
	{
		public static double Distance( this Point2 a, Point2 b )
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			return Math.Sqrt( dx*dx + dy*dy );
		}
	}
}

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
	public interface IGeometrySingle
	{
		int SizeI { get; }
		int SizeJ { get; }
		double SpacingI { get; }
		double SpacingJ { get; }
	}

	public partial class LatticeArrays
	{
		internal LatticeArrays( Index2 size ) { SizeIJ = size; }
		public Index2 SizeIJ { get; }
	}

	// A regular grid of nodes (I,J): node (I,J) lies at origin + I*(step along I) + J*(step along J) in XY, which
	// may be rotated and need not be orthogonal; its annotation (inline, crossline) changes linearly with I and J.
	public partial class LatticeInfo : IGeometrySingle
	{
		readonly int ni_, nj_;
		readonly double x0_, y0_, dxi_, dyi_, dxj_, dyj_;
		readonly double inl0_, crl0_, dinl_, dcrl_;
		readonly bool inlalongi_;

		// The XY of the nodes (0,0), (n-1,0) and (0,m-1), and the annotations of nodes (0,0) and (n-1,m-1);
		// inlineAlongI tells whether the inline number changes along I (else along J).
		public LatticeInfo( int sizeI, int sizeJ, double xI0J0, double yI0J0, double xInJ0, double yInJ0,
				    double xI0Jn, double yI0Jn, double inlI0J0, double crlI0J0, double inlInJn, double crlInJn,
				    bool inlineAlongI )
		{
			if ( sizeI < 2 || sizeJ < 2 )
				throw new ArgumentException( "A lattice needs at least two nodes along I and along J" );
			ni_ = sizeI; nj_ = sizeJ;
			x0_ = xI0J0; y0_ = yI0J0;
			dxi_ = (xInJ0 - xI0J0) / (sizeI-1); dyi_ = (yInJ0 - yI0J0) / (sizeI-1);
			dxj_ = (xI0Jn - xI0J0) / (sizeJ-1); dyj_ = (yI0Jn - yI0J0) / (sizeJ-1);
			inlalongi_ = inlineAlongI;
			inl0_ = inlI0J0; crl0_ = crlI0J0;
			dinl_ = (inlInJn - inlI0J0) / ((inlineAlongI ? sizeI : sizeJ) - 1);
			dcrl_ = (crlInJn - crlI0J0) / ((inlineAlongI ? sizeJ : sizeI) - 1);
			if ( det() == 0 || dinl_ == 0 || dcrl_ == 0 )
				throw new ArgumentException( "Degenerate lattice" );
		}

		double det() { return dxi_*dyj_ - dxj_*dyi_; }

		public IGeometrySingle Single => this;
		public LatticeArrays Arrays => new LatticeArrays( new Index2( ni_, nj_ ) );
		public LatticeOperations Operations => new LatticeOperations( this );

		int IGeometrySingle.SizeI => ni_;
		int IGeometrySingle.SizeJ => nj_;
		double IGeometrySingle.SpacingI => Math.Sqrt( dxi_*dxi_ + dyi_*dyi_ );
		double IGeometrySingle.SpacingJ => Math.Sqrt( dxj_*dxj_ + dyj_*dyj_ );

		internal void indexToAnnot( double i, double j, out double inl, out double crl )
		{
			inl = inl0_ + (inlalongi_ ? i : j) * dinl_;
			crl = crl0_ + (inlalongi_ ? j : i) * dcrl_;
		}

		internal void annotToIndex( double inl, double crl, out double i, out double j )
		{
			double a = (inl - inl0_) / dinl_, b = (crl - crl0_) / dcrl_;
			i = inlalongi_ ? a : b;
			j = inlalongi_ ? b : a;
		}

		internal void indexToXY( double i, double j, out double x, out double y )
		{
			x = x0_ + i*dxi_ + j*dxj_;
			y = y0_ + i*dyi_ + j*dyj_;
		}

		internal void xyToIndex( double x, double y, out double i, out double j )
		{
			double dx = x - x0_, dy = y - y0_, d = det();
			i = (dx*dyj_ - dy*dxj_) / d;
			j = (dxi_*dy - dyi_*dx) / d;
		}

		internal bool sameAs( LatticeInfo oth )
		{
			if ( ReferenceEquals(this,oth) ) return true;
			if ( oth == null || oth.ni_ != ni_ || oth.nj_ != nj_ || oth.inlalongi_ != inlalongi_ ) return false;
			double[] mine = { x0_, y0_, dxi_, dyi_, dxj_, dyj_, inl0_, crl0_, dinl_, dcrl_ };
			double[] his = { oth.x0_, oth.y0_, oth.dxi_, oth.dyi_, oth.dxj_, oth.dyj_, oth.inl0_, oth.crl0_, oth.dinl_, oth.dcrl_ };
			for ( int idx=0; idx<mine.Length; idx++ )
				if ( Math.Abs(mine[idx]-his[idx]) > 1e-6 * Math.Max(1, Math.Abs(mine[idx])) ) return false;
			return true;
		}
	}

	// Converts, in place, arrays of positions between index, annotation and XY.
	public partial class LatticeOperations
	{
		readonly LatticeInfo latt_;
		internal LatticeOperations( LatticeInfo latt ) { latt_ = latt; }

		delegate void Conversion( double a, double b, out double c, out double d );
		static void convert( double[] a, double[] b, Conversion conv )
		{
			if ( a == null || b == null || a.Length != b.Length )
				throw new ArgumentException( "Arrays of positions must have the same length" );
			for ( int idx=0; idx<a.Length; idx++ )
				conv( a[idx], b[idx], out a[idx], out b[idx] );
		}

		public void IndexToAnnot( double[] i, double[] j ) { convert( i, j, latt_.indexToAnnot ); }
		public void AnnotToIndex( double[] inl, double[] crl ) { convert( inl, crl, latt_.annotToIndex ); }
		public void IndexToXY( double[] i, double[] j ) { convert( i, j, latt_.indexToXY ); }
		public void XYToIndex( double[] x, double[] y ) { convert( x, y, latt_.xyToIndex ); }
	}

	public partial class SpatialLatticeInfo
	{
		public SpatialLatticeInfo( LatticeInfo lattice, ICoordinateReferenceSystem crs ) { OriginalLattice = lattice; OriginalCRS = crs; }
		public LatticeInfo OriginalLattice { get; }
		public ICoordinateReferenceSystem OriginalCRS { get; }
	}

	public partial class SeismicRoot : StubObject
	{
		SeismicRoot( Project proj ) : base( "Seismic" )
		{
			Parent = proj;
			SeismicProject = new SeismicProject( this );
		}
		public static SeismicRoot Get( Project proj ) { return proj.getRoot( () => new SeismicRoot( proj ) ); }
		public SeismicProject SeismicProject { get; }
	}

	public partial class SeismicProject : StubObject
	{
		readonly List<SeismicCollection> colls_ = new List<SeismicCollection>();
		readonly List<Wavelet> wavelets_ = new List<Wavelet>();
		internal SeismicProject( SeismicRoot root ) : base( "Seismic" ) { Parent = root; }

		public IEnumerable<SeismicCollection> SeismicCollections => colls_.ToList();
		public int SeismicCollectionCount => colls_.Count;
		public IEnumerable<Wavelet> Wavelets => wavelets_.ToList();
		public int WaveletCount => wavelets_.Count;

		// A folder without a lattice: it takes 2D line sets and wavelets.
		public SeismicCollection CreateSeismicCollection( string name )
		{ DataManager.checkLocked( this ); return adopt( colls_, new SeismicCollection( name, null ) ); }
		public Wavelet CreateWavelet( string name ) { DataManager.checkLocked( this ); return adopt( wavelets_, new Wavelet( name ) ); }

		// What a Petrel user does when loading a 3D survey: a collection on the survey's lattice.
		public SeismicCollection createSeismicCollection( string name, SpatialLatticeInfo lattice )
		{ DataManager.checkLocked( this ); return adopt( colls_, new SeismicCollection( name, lattice ) ); }
	}

	public partial class SeismicCollection : StubObject
	{
		readonly List<SeismicCollection> colls_ = new List<SeismicCollection>();
		readonly List<SeismicCube> cubes_ = new List<SeismicCube>();
		readonly List<SeismicLine2DCollection> lsets_ = new List<SeismicLine2DCollection>();
		readonly List<Wavelet> wavelets_ = new List<Wavelet>();

		internal SeismicCollection( string name, SpatialLatticeInfo lattice ) : base( name ) { SpatialLattice = lattice; }

		public SpatialLatticeInfo SpatialLattice { get; }
		// A collection on a lattice holds cubes; one without holds 2D line sets.
		public Type MemberType => SpatialLattice != null ? typeof(SeismicCube) : typeof(SeismicLine2DCollection);

		public IEnumerable<SeismicCollection> SeismicCollections => colls_.ToList();
		public int SeismicCollectionCount => colls_.Count;
		public IEnumerable<SeismicCube> SeismicCubes => cubes_.ToList();
		public int SeismicCubeCount => cubes_.Count;
		public IEnumerable<SeismicLine2DCollection> SeismicLine2DCollections => lsets_.ToList();
		public int SeismicLine2DCollectionCount => lsets_.Count;
		public IEnumerable<Wavelet> Wavelets => wavelets_.ToList();
		public int WaveletCount => wavelets_.Count;

		// A sub-folder on the same lattice
		public SeismicCollection CreateSeismicCollection( string name )
		{ DataManager.checkLocked( this ); return adopt( colls_, new SeismicCollection( name, SpatialLattice ) ); }

		public Wavelet CreateWavelet( string name ) { DataManager.checkLocked( this ); return adopt( wavelets_, new Wavelet( name ) ); }

		bool onMyLattice( SpatialLatticeInfo lattice )
		{ return SpatialLattice != null && lattice != null && SpatialLattice.OriginalLattice.sameAs( lattice.OriginalLattice ); }

		public bool CanCreateSeismicCube( SeismicCube source )
		{ return source != null && onMyLattice( source.SeismicCollection?.SpatialLattice ); }

		// A new cube with the geometry and domain of the source, all samples zero
		public SeismicCube CreateSeismicCube( SeismicCube source, Type valuetype, Template template, Range1<double> valuerange )
		{
			DataManager.checkLocked( this );
			if ( !CanCreateSeismicCube( source ) )
				throw new InvalidOperationException( "Cannot create a cube like " + source?.Name + " in " + Name );
			return adopt( cubes_, new SeismicCube( SpatialLattice.OriginalLattice, source.firstI, source.firstJ,
						source.NumSamplesIJK, source.Origin.Z, source.SampleSpacingIJK.Z, valuetype, source.Domain ) );
		}

		public bool CanCreateSeismicCube( SpatialLatticeInfo lattice, double firstz, int nrsamples, double zstep )
		{ return onMyLattice( lattice ) && nrsamples > 0 && zstep > 0; }

		// A new cube over the whole lattice; firstz is the elevation of its first sample, the next ones lie zstep below
		public SeismicCube CreateSeismicCube( SpatialLatticeInfo lattice, double firstz, int nrsamples, double zstep,
						      Type valuetype, Domain domain, Template template, Range1<double> valuerange )
		{
			DataManager.checkLocked( this );
			if ( !CanCreateSeismicCube( lattice, firstz, nrsamples, zstep ) )
				throw new InvalidOperationException( "Cannot create a cube with this lattice and sampling in " + Name );
			Index2 sz = lattice.OriginalLattice.Arrays.SizeIJ;
			return adopt( cubes_, new SeismicCube( SpatialLattice.OriginalLattice, 0, 0, new Index3( sz.I, sz.J, nrsamples ),
								firstz, zstep, valuetype, domain ) );
		}

		// What a Petrel user does when loading a cube that covers part of the survey (or none of it: an empty cube)
		public SeismicCube createSeismicCube( string name, int firsti, int firstj, Index3 size, double firstz, double zstep, Domain domain )
		{
			DataManager.checkLocked( this );
			SeismicCube cube = adopt( cubes_, new SeismicCube( SpatialLattice.OriginalLattice, firsti, firstj, size, firstz, zstep,
									typeof(float), domain ) );
			cube.Name = name;
			return cube;
		}

		public bool CanCreateSeismicLine2DCollection() { return SpatialLattice == null; }

		// A line set holding one line, whose traces lie at the points of the geometry
		public SeismicLine2DCollection CreateSeismicLine2DCollection( string name, Polyline2 geometry,
				IEnumerable<float> shotpoints, IEnumerable<float> cdps, Index2 size, double firstsampleat,
				double samplingrate, Type valuetype, Domain domain, Template template, Range1<double> valuerange )
		{
			DataManager.checkLocked( this );
			if ( !CanCreateSeismicLine2DCollection() )
				throw new InvalidOperationException( "No 2D lines in the 3D collection " + Name );
			SeismicLine2DCollection lset = adopt( lsets_, new SeismicLine2DCollection( name, domain ) );
			lset.addLine( new SeismicLine2D( name, geometry.ToList(), shotpoints.ToList(), cdps.ToList(), size.J,
							  firstsampleat, samplingrate ) );
			return lset;
		}
	}

	public interface ITrace
	{
		int I { get; }
		int J { get; }
		int Length { get; }
		float this[int k] { get; set; }
	}

	public interface ISubCube
	{
		Index3 MinIJK { get; }
		Index3 MaxIJK { get; }
		float this[Index3 ijk] { get; }
	}

	// Samples of one trace, which change only in a transaction that locked their owner.
	internal class StoredTrace : ITrace
	{
		readonly StubObject owner_;
		readonly float[] vals_;
		internal StoredTrace( StubObject owner, int i, int j, float[] vals ) { owner_ = owner; I = i; J = j; vals_ = vals; }
		public int I { get; }
		public int J { get; }
		public int Length => vals_.Length;
		public float this[int k]
		{
			get { return vals_[k]; }
			set { DataManager.checkLocked( owner_ ); vals_[k] = value; }
		}
	}

	// A 3D cube on the lattice of its collection: NumSamplesIJK traces and samples from node (firstI,firstJ) on.
	public partial class SeismicCube : StubObject
	{
		readonly LatticeInfo lattice_;
		internal readonly int firstI, firstJ;
		readonly float[,][] samples_;
		string comments_ = "";

		internal SeismicCube( LatticeInfo lattice, int firsti, int firstj, Index3 size, double firstz, double zstep,
				      Type valuetype, Domain domain ) : base( "" )
		{
			lattice_ = lattice;
			firstI = firsti; firstJ = firstj;
			NumSamplesIJK = size;
			StorageType = valuetype;
			Domain = domain;
			double x, y;
			lattice.indexToXY( firsti, firstj, out x, out y );
			Origin = new Point3( x, y, firstz );
			IGeometrySingle sgl = lattice.Single;
			SampleSpacingIJK = new Vector3( sgl.SpacingI, sgl.SpacingJ, zstep );
			samples_ = new float[size.I, size.J][];
			for ( int i=0; i<size.I; i++ )
				for ( int j=0; j<size.J; j++ )
					samples_[i,j] = new float[size.K];
		}

		public SeismicCollection SeismicCollection => Parent as SeismicCollection;
		public Domain Domain { get; }
		public Type StorageType { get; }
		public Index3 NumSamplesIJK { get; }
		// XY of the first trace, elevation of the first sample
		public Point3 Origin { get; }
		public Vector3 SampleSpacingIJK { get; }
		public bool IsStorageGood => true;
		public string Comments { get { return comments_; } set { DataManager.checkLocked( this ); comments_ = value; } }
		// Virtual (attribute) cubes computed from this one: Petrel's, none here
		public IEnumerable<SeismicCube> SeismicCubes => new List<SeismicCube>();

		bool isInside( int i, int j ) { return i >= 0 && j >= 0 && i < NumSamplesIJK.I && j < NumSamplesIJK.J; }

		public IEnumerable<ITrace> Traces
		{
			get
			{
				for ( int i=0; i<NumSamplesIJK.I; i++ )
					for ( int j=0; j<NumSamplesIJK.J; j++ )
						yield return new StoredTrace( this, i, j, samples_[i,j] );
			}
		}

		public ITrace GetTrace( int i, int j )
		{ return isInside(i,j) ? new StoredTrace( this, i, j, samples_[i,j] ) : null; }

		public void GetTraceData( int i, int j, float[] data )
		{
			if ( !isInside(i,j) ) throw new ArgumentOutOfRangeException( "Trace " + i + "," + j + " is not in cube " + Name );
			Array.Copy( samples_[i,j], data, Math.Min( data.Length, NumSamplesIJK.K ) );
		}

		public ISubCube GetSubCubeReadOnly( Index3 min, Index3 max )
		{
			if ( min.I < 0 || min.J < 0 || min.K < 0 || max.I >= NumSamplesIJK.I || max.J >= NumSamplesIJK.J
			  || max.K >= NumSamplesIJK.K || min.I > max.I || min.J > max.J || min.K > max.K )
				throw new ArgumentOutOfRangeException( "Sub cube is not inside cube " + Name );
			return new SubCube( this, min, max );
		}

		// A part of the cube, read through the cube's indices
		class SubCube : ISubCube
		{
			readonly SeismicCube cube_;
			internal SubCube( SeismicCube cube, Index3 min, Index3 max ) { cube_ = cube; MinIJK = min; MaxIJK = max; }
			public Index3 MinIJK { get; }
			public Index3 MaxIJK { get; }
			public float this[Index3 ijk]
			{
				get
				{
					if ( ijk.I < MinIJK.I || ijk.J < MinIJK.J || ijk.K < MinIJK.K
					  || ijk.I > MaxIJK.I || ijk.J > MaxIJK.J || ijk.K > MaxIJK.K )
						throw new ArgumentOutOfRangeException( "Index " + ijk.I + "," + ijk.J + "," + ijk.K + " is outside the sub cube" );
					return cube_.samples_[ijk.I,ijk.J][ijk.K];
				}
			}
		}
	}

	public partial class SeismicLine2DCollection : StubObject, IEnumerable<SeismicLine2D>
	{
		readonly List<SeismicLine2D> lines_ = new List<SeismicLine2D>();
		readonly List<SeismicLine2DCollection> subsets_ = new List<SeismicLine2DCollection>();
		string comments_ = "";
		internal SeismicLine2DCollection( string name, Domain domain ) : base( name ) { Domain = domain; }

		internal void addLine( SeismicLine2D line ) { adopt( lines_, line ); }

		public Domain Domain { get; }
		public SeismicCollection SeismicCollection
		{
			get
			{
				object par = Parent;
				while ( par is SeismicLine2DCollection ) par = ((SeismicLine2DCollection)par).Parent;
				return par as SeismicCollection;
			}
		}
		public IEnumerable<SeismicLine2DCollection> SeismicLine2DCollections => subsets_.ToList();
		public int SeismicLine2DCollectionCount => subsets_.Count;
		public bool IsStorageGood => true;
		public string Comments { get { return comments_; } set { DataManager.checkLocked( this ); comments_ = value; } }
		public IEnumerator<SeismicLine2D> GetEnumerator() { return lines_.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	// A 2D line: traces at positions, each with its CDP and shot point numbers and its samples
	public partial class SeismicLine2D : StubObject
	{
		readonly List<Point2> positions_;
		readonly List<float> shotpoints_, cdps_;
		readonly float[][] samples_;

		internal SeismicLine2D( string name, List<Point2> positions, List<float> shotpoints, List<float> cdps,
					int nrsamples, double firstsampleat, double samplingrate ) : base( name )
		{
			if ( shotpoints.Count != positions.Count || cdps.Count != positions.Count )
				throw new ArgumentException( "A line needs a shot point and a CDP for each trace" );
			positions_ = positions; shotpoints_ = shotpoints; cdps_ = cdps;
			FirstSampleAt = firstsampleat;
			SamplingRate = samplingrate;
			samples_ = new float[positions.Count][];
			for ( int idx=0; idx<samples_.Length; idx++ )
				samples_[idx] = new float[nrsamples];
			NumSamplesJK = new Index2( positions.Count, nrsamples );
			LineGeometry = new LineGeometry( positions );
		}

		public SeismicLine2DCollection SeismicLine2DCollection => Parent as SeismicLine2DCollection;
		public int TraceCount => positions_.Count;
		// Traces along J, samples along K
		public Index2 NumSamplesJK { get; }
		// Elevation of the first sample; the next ones lie SamplingRate below
		public double FirstSampleAt { get; }
		public double SamplingRate { get; }
		public double GetCDP( int trcidx ) { return cdps_[trcidx]; }
		public double GetShotPoint( int trcidx ) { return shotpoints_[trcidx]; }
		public Point2 TracePositionAtIndex( int trcidx ) { Point2 p = positions_[trcidx]; return new Point2( p.X, p.Y ); }
		public ITrace GetTrace( int trcidx ) { return new StoredTrace( this, 0, trcidx, samples_[trcidx] ); }
		public LineGeometry LineGeometry { get; }
	}

	// The path of a 2D line's traces, which interpretations on the line share
	public partial class LineGeometry
	{
		internal LineGeometry( List<Point2> positions ) { positions_ = positions; }
		readonly List<Point2> positions_;
	}
}

namespace Slb.Ocean.Petrel.DomainObject
{
	public partial class Wavelet : StubObject
	{
		double[] ampls_ = new double[0];
		Domain domain_ = Domain.ELEVATION_TIME;
		double interval_ = 4, start_ = double.NaN;
		string comments_ = "";
		public Wavelet( string name ) : base( name ) { }

		public IEnumerable<double> Amplitudes
		{ get { return ampls_.ToArray(); } set { DataManager.checkLocked( this ); ampls_ = value.ToArray(); } }
		public int SampleCount => ampls_.Length;
		public Domain Domain { get { return domain_; } set { DataManager.checkLocked( this ); domain_ = value; } }
		public double SamplingInterval { get { return interval_; } set { DataManager.checkLocked( this ); interval_ = value; } }
		// Time of the first sample relative to the wavelet's zero; NaN when unknown
		public double SamplingStart { get { return start_; } set { DataManager.checkLocked( this ); start_ = value; } }
		public string Comments { get { return comments_; } set { DataManager.checkLocked( this ); comments_ = value; } }
	}
}

namespace Slb.Ocean.Petrel.DomainObject
{
	// Wavelets lying loose in an input folder
	public partial class Collection
	{
		public IEnumerable<Wavelet> Wavelets => items_.OfType<Wavelet>().ToList();
		public int WaveletCount => items_.OfType<Wavelet>().Count();
	}

	// Wavelets lying loose at the top of the project
	public partial class Project
	{
		public IEnumerable<Wavelet> Wavelets => rootObjects.OfType<Wavelet>().ToList();
		public int WaveletCount => rootObjects.OfType<Wavelet>().Count();
	}
}

namespace Slb.Ocean.Petrel.DomainObject.Prestack
{
	public partial class HeaderType
	{
		internal HeaderType( string name ) { Name = name; }
		public string Name { get; }
	}

	public static partial class WellKnownHeaderTypes
	{
		public static HeaderType DistanceSourceReceiver { get; } = new HeaderType( "Offset" );
		public static HeaderType Azimuth { get; } = new HeaderType( "Azimuth" );
	}

	public partial class Gather
	{
		internal Gather( int index, Point2 pos, float[][] traces, Dictionary<HeaderType,double[]> headers )
		{ GatherIndex = index; Position = pos; traces_ = traces; headers_ = headers; }
		internal readonly float[][] traces_;
		internal readonly Dictionary<HeaderType,double[]> headers_;
		public int GatherIndex { get; }
		public Point2 Position { get; }
		public bool PositionIsValid => Position != null && !double.IsNaN( Position.X ) && !double.IsNaN( Position.Y );
	}

	// A prestack 3D data set: gathers of traces at positions of a bin grid of size binsize
	public partial class PrestackDataSet : StubObject
	{
		readonly List<Gather> gathers_ = new List<Gather>();
		readonly double binsize_;

		public PrestackDataSet( string name, Domain domain, float firstsampleat, float samplingrate, int tracelength,
					double binsize ) : base( name )
		{
			Domain = domain; FirstSampleAt = firstsampleat; SamplingRate = samplingrate;
			TraceLength = tracelength; binsize_ = binsize;
		}

		// What Petrel does when a prestack data set is loaded: a gather, with the offset and azimuth of each trace
		public Gather addGather( Point2 pos, float[][] traces, double[] offsets, double[] azimuths )
		{
			if ( traces.Length != offsets.Length || traces.Length != azimuths.Length || traces.Any( t => t.Length != TraceLength ) )
				throw new ArgumentException( "Each trace needs TraceLength samples, an offset and an azimuth" );
			Dictionary<HeaderType,double[]> hdrs = new Dictionary<HeaderType,double[]>
			{ { WellKnownHeaderTypes.DistanceSourceReceiver, offsets }, { WellKnownHeaderTypes.Azimuth, azimuths } };
			Gather gather = new Gather( gathers_.Count, pos, traces, hdrs );
			gathers_.Add( gather );
			return gather;
		}

		public Domain Domain { get; }
		public float FirstSampleAt { get; }
		public float SamplingRate { get; }
		public int TraceLength { get; }
		public int GatherCount => gathers_.Count;
		public IEnumerable<Gather> Gathers => gathers_.ToList();
		internal Gather gather( int idx ) { return gathers_[idx]; }
		internal int maxTracesPerGather => gathers_.Count == 0 ? 0 : gathers_.Max( g => g.traces_.Length );

		// The gather of the bin that holds the position; null outside the data set
		public Gather GatherAtPosition( Point2 pos )
		{
			Gather best = null;
			double bestdist = binsize_ / 2;
			foreach ( Gather g in gathers_ )
			{
				double dist = Point2Extensions.Distance( g.Position, pos );
				if ( dist <= bestdist ) { best = g; bestdist = dist; }
			}
			return best;
		}

		public BulkAccess3D BulkAccess => new BulkAccess3D( this );
	}

	public partial class BulkAccess3D
	{
		readonly PrestackDataSet ds_;
		internal BulkAccess3D( PrestackDataSet ds ) { ds_ = ds; }
		public Bulk3DReadView GetBulkView() { return new Bulk3DReadView( ds_ ); }
		public Header3DReadView GetHeaderView( IEnumerable<HeaderType> types ) { return new Header3DReadView( ds_, types.ToList() ); }
	}

	// The traces of the data set: gather (I), trace in the gather (J), sample (K)
	public partial class Bulk3DReadView
	{
		readonly PrestackDataSet ds_;
		internal Bulk3DReadView( PrestackDataSet ds ) { ds_ = ds; }
		public int SizeI => ds_.GatherCount;
		public int SizeJ => ds_.maxTracesPerGather;
		public int SizeK => ds_.TraceLength;
		public void GetTrace( int gatheridx, int trcidx, float[] data )
		{
			float[][] trcs = ds_.gather( gatheridx ).traces_;
			if ( trcidx < 0 || trcidx >= trcs.Length )
				throw new ArgumentOutOfRangeException( nameof(trcidx), "Gather " + gatheridx + " has no trace " + trcidx );
			float[] trc = trcs[trcidx];
			Array.Copy( trc, data, Math.Min( trc.Length, data.Length ) );
		}
	}

	// Header values of the traces of the data set, for the header types asked: NaN where a gather has no such trace
	public partial class Header3DReadView
	{
		readonly PrestackDataSet ds_;
		readonly List<HeaderType> types_;
		internal Header3DReadView( PrestackDataSet ds, List<HeaderType> types ) { ds_ = ds; types_ = types; }
		public double this[int gatheridx, int trcidx, int typeidx]
		{
			get
			{
				Gather g = ds_.gather( gatheridx );
				double[] vals;
				if ( trcidx >= g.traces_.Length || !g.headers_.TryGetValue( types_[typeidx], out vals ) )
					return double.NaN;
				return vals[trcidx];
			}
		}
	}
}
