/*
 * Exercises the seismic requests against surveys built on a known rotated lattice, so every corner
 * and trace position can be computed with xyAt. One-shot queries go through od.request;
 * multi-packet reads and writes open with start, which gives the connection a fresh request id,
 * and go on with exchange, which sends one packet under that id and demands a reply with a given
 * sub-id. Written objects are then listed, described and read back, each reply decoded field by
 * field in its wire order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Prestack;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Xunit;

namespace galvoVan
{
	// OpendTect lists, describes, reads and writes Petrel's seismic: cubes, 2D lines, wavelets, prestack gathers.
	[Collection( "Petrel" )]
	public class SeismicTests
	{
		readonly PetrelFixture f_;
		public SeismicTests( PetrelFixture f ) { f_ = f; }

		// A survey of 6 x 5 nodes, rotated by 30 degrees, 25 m along I and 12.5 m along J;
		// inlines 100-110 step 2 along I, crosslines 500-516 step 4 along J
		const double x0 = 1000, y0 = 2000;
		static readonly double[] vi = { 25*Math.Cos(Math.PI/6), 25*Math.Sin(Math.PI/6) };
		static readonly double[] vj = { -12.5*Math.Sin(Math.PI/6), 12.5*Math.Cos(Math.PI/6) };
		/// <summary>
		/// Turns inline/crossline into node indices i and j, then into x0,y0 plus i steps of vi and
		/// j of vj. E.g. 110/500 gives i=5, j=0, about (1108.25, 2062.5); 100/516 gives i=0, j=4,
		/// about (975, 2043.30).
		/// </summary>
		static double[] xyAt( int inl, int crl )
		{
			double i = (inl-100)/2.0, j = (crl-500)/4.0;
			return new[] { x0 + i*vi[0] + j*vj[0], y0 + i*vi[1] + j*vj[1] };
		}

		SeismicCollection survey( string name )
		{
			double[] c1 = xyAt( 110, 500 ), c2 = xyAt( 100, 516 );
			LatticeInfo latt = new LatticeInfo( 6, 5, x0, y0, c1[0], c1[1], c2[0], c2[1], 100, 500, 110, 516, true );
			return f_.inSeismic( sp => sp.createSeismicCollection( name, new SpatialLatticeInfo( latt, null ) ) );
		}

		/// <summary>
		/// Shared by all tests; Interlocked keeps each new id distinct even across threads.
		/// </summary>
		static int lastid_ = 90000;
		// Starts a request whose replies come in several packets
		static void start( OD od, string req )
		{
			// Kept on the connection so exchange tags the follow-up packets with the same id.
			od.reqid_ = Interlocked.Increment( ref lastid_ );
			Assert.True( NetworkRequestPacket.createStringPacket( od.reqid_, req, -1 ).write( od.client_, od.log_ ) );
		}

		/// <summary>
		/// Sends one packet built by fill under the current request id with the given sub-id and
		/// reads exactly one reply; any other reply sub-id fails the test, showing the reply's
		/// text.
		/// </summary>
		static NetworkRequestPacket.Interpreter exchange( OD od, short subid, Action<NetworkRequestPacket.SimpleFiller> fill, short expsubid )
		{
			NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
			fill( filler );
			NetworkRequestPacket pkt = filler.get( od.reqid_ );
			pkt.subid_ = subid;
			od.send( pkt );
			NetworkRequestPacket reply = od.receive();
			if ( reply.subid_ != expsubid )
				Assert.Fail( "reply " + reply.subid_ + ": " + reply.getPayloadAsString() );
			return new NetworkRequestPacket.Interpreter( reply );
		}

		/// <summary>
		/// Requires sub-id -2 on the next packet; after a write request its text is the droid of
		/// the new object.
		/// </summary>
		static string ack( OD od )
		{
			NetworkRequestPacket pkt = od.receive();
			if ( pkt.subid_ != -2 )
				Assert.Fail( "no acknowledgement: " + pkt.getPayloadAsString() );
			return pkt.getPayloadAsString();
		}

		static int[] ints( NetworkRequestPacket.Interpreter rd, int n ) { return Enumerable.Range( 0, n ).Select( i => rd.getInt() ).ToArray(); }
		static float[] floats( NetworkRequestPacket.Interpreter rd, int n ) { return Enumerable.Range( 0, n ).Select( i => rd.getFloat() ).ToArray(); }
		static double[] doubles( NetworkRequestPacket.Interpreter rd, int n ) { return Enumerable.Range( 0, n ).Select( i => rd.getDouble() ).ToArray(); }
		/// <summary>
		/// Round-trip format in the invariant culture, so coordinates put into requests keep every
		/// digit and use a decimal point.
		/// </summary>
		static string str( double v ) { return v.ToString( "R", CultureInfo.InvariantCulture ); }

		/// <summary>
		/// Three five-sample traces; the 1e30 in the second comes back as 0.
		/// </summary>
		static readonly float[][] trcs = { new float[] { 1, 2, 3, 4, 5 }, new float[] { -1, 0.5f, 7, 1e30f, 9 }, new float[] { 3, 3, 3, 3, 3 } };

		[Fact]
		public void cubeWrittenIsListedDescribedAndReadBack()
		{
			SeismicCollection coll = survey( "Survey A" );
			// Reaches threads that set no culture of their own, so any culture-dependent number
			// handling would meet a decimal comma; reset in finally.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo( "de-DE" );	// a comma for decimals
			try
			{
				using ( var od = new OD() )
				{
					var ci = OD.ok( od.request( "INF SEI Info`SeismicCollection`" + coll.Droid ) );
					// Only the first flag is checked; the other two are read just to move past
					// them.
					Assert.False( ci.getBool() ); ci.getBool(); ci.getBool();
					Assert.Equal( "Survey A", ci.getString() );
					// Inline start, stop, step, then crossline start, stop, step; the six doubles
					// are the corners 100/500, 110/516 and 100/516.
					Assert.Equal( new[] { 100, 110, 2, 500, 516, 4 }, ints( ci, 6 ) );
					double[] pts = doubles( ci, 6 );
					double[] exp = xyAt( 100, 500 ).Concat( xyAt( 110, 516 ) ).Concat( xyAt( 100, 516 ) ).ToArray();
					for ( int idx=0; idx<6; idx++ )
						Assert.Equal( exp[idx], pts[idx], 6 );

					string latt = "100`110`2`500`516`4`" + string.Join( "`", pts.Select( str ) );
					// After the lattice: T for time, an empty field, z 100 to 116 step 4 (five
					// samples, one per trcs value), 1, the name and the destination survey.
					start( od, "WRI SEI Data`SeismicCube`" + latt + "`T``100`116`4`1`Written cube`" + coll.Droid );
					string droid = ack( od );
					// Traces pair with positions by index: 100/500 gets trcs[0], 104/508 trcs[1],
					// 110/516 trcs[2].
					exchange( od, -4, f => f.add( new[] { 100, 104, 110 } ).add( new[] { 500, 508, 516 } )
								.add( trcs[0] ).add( trcs[1] ).add( trcs[2] ), -4 );

					string list = OD.ok( od.request( "INF SEI List`SeismicCube" ) ).getString();
					Assert.Contains( droid + "`SeismicCube`NONE`Written cube", list );

					var info = OD.ok( od.request( "INF SEI Info`SeismicCube`" + droid ) );
					Assert.Equal( new[] { 0, 7, 100, 110, 2, 500, 516, 4 }, ints( info, 8 ) );
					Assert.Equal( new[] { 100f, 116, 4 }, floats( info, 3 ) );
					Assert.Equal( "Written cube", info.getString() );
					Assert.Equal( coll.Droid.ToString(), info.getString() );

					start( od, "REA SEI Data`SeismicCube`" + droid + "`100`110`2`500`516`4`100.0`116.0`4.0" );
					// The first reply of a read carries the z range of the traces to come.
					Assert.Equal( new[] { 100f, 116, 4 }, floats( new NetworkRequestPacket.Interpreter( od.receive() ), 3 ) );
					var watch = System.Diagnostics.Stopwatch.StartNew();	// a running request is served at the busy pace
					for ( int idx=0; idx<40; idx++ )
						exchange( od, -2, f => f.add( new[] { 104 } ).add( new[] { 508 } ), -2 );
					// 40 round trips under 1.5 s means under 37.5 ms each on average.
					Assert.True( watch.ElapsedMilliseconds < 1500, "40 packets took " + watch.ElapsedMilliseconds + " ms" );
					// 102/500 was never written, so its samples come back as zeros; count and
					// positions echo the request in its order.
					var rd = exchange( od, -4, f => f.add( new[] { 104, 110, 102 } ).add( new[] { 508, 516, 500 } ), -4 );
					Assert.Equal( 3, rd.getInt() );
					Assert.Equal( new[] { 104, 110, 102, 508, 516, 500 }, ints( rd, 6 ) );
					Assert.Equal( new float[] { -1, 0.5f, 7, 0, 9 }, floats( rd, 5 ) );
					Assert.Equal( trcs[2], floats( rd, 5 ) );
					Assert.Equal( new float[5], floats( rd, 5 ) );

					var cd = OD.ok( od.request( "REA SEI Cubedata`SeismicCube`" + droid + "`0`1000" ) );
					Assert.Equal( 3, cd.getInt() );
					int[] ics = ints( cd, 6 );
					// Sorted before comparing, so the order Cubedata lists the traces in does not
					// matter.
					Assert.Equal( new[] { "100/500", "104/508", "110/516" }, Enumerable.Range( 0, 3 ).Select( i => ics[i] + "/" + ics[3+i] ).OrderBy( s => s ) );
					Assert.Equal( new[] { 4, 5 }, ints( cd, 2 ) );
				}
			}
			finally { CultureInfo.DefaultThreadCurrentCulture = null; }
		}

		[Fact]
		public void cubeOnPartOfTheSurveyIsReadAtItsPlace()
		{
			SeismicCollection coll = survey( "Survey B" );
			SeismicCube cube = f_.onUI( () =>
			{
				using ( ITransaction t = DataManager.NewTransaction() )
				{
					t.Lock( coll );
					SeismicCube c = coll.createSeismicCube( "Part", 2, 1, new Index3( 3, 3, 4 ), -200, 8, Domain.ELEVATION_DEPTH );
					ITrace trc = c.GetTrace( 1, 2 );
					for ( int k=0; k<4; k++ ) trc[k] = 10 + k;
					t.Commit();
					return c;
				}
			} );
			using ( var od = new OD() )
			{
				var info = OD.ok( od.request( "INF SEI Info`SeismicCube`" + cube.Droid ) );
				Assert.Equal( new[] { 1, 7, 104, 108, 2, 504, 512, 4 }, ints( info, 8 ) );
				// Elevation -200 with four samples every 8 is reported as depth 200 to 224.
				Assert.Equal( new[] { 200f, 224, 8 }, floats( info, 3 ) );

				start( od, "REA SEI Data`SeismicCube`" + cube.Droid + "`100`120`2`500`520`4`0`500`8" );
				// The request asks far beyond the cube, and the header gives back the cube's own z
				// range.
				Assert.Equal( new[] { 200f, 224, 8 }, floats( new NetworkRequestPacket.Interpreter( od.receive() ), 3 ) );
				var rd = exchange( od, -4, f => f.add( new[] { 106, 110 } ).add( new[] { 512, 516 } ), -4 );	// 110/516: outside the cube
				// Only one of the two asked positions is returned, hence the count of 1.
				Assert.Equal( new[] { 1, 106, 512 }, ints( rd, 3 ) );
				Assert.Equal( new float[] { 10, 11, 12, 13 }, floats( rd, 4 ) );

				var cd = OD.ok( od.request( "REA SEI Cubedata`SeismicCube`" + cube.Droid + "`0`1000" ) );
				Assert.Equal( new[] { 1, 106, 512 }, ints( cd, 3 ) );

				FloatStepInterval up = new FloatStepInterval( 500, 0, -2 );	// upwards, finer than the cube
				// Clips to 200-224 and takes its step of 8 while keeping the downward direction:
				// 500..0 step -2 becomes 224..200 step -8.
				up.limitAvailable( new FloatStepInterval( 200, 224, 8 ) );
				Assert.Equal( new[] { 224f, 200, -8 }, new[] { up.start_, up.stop_, up.step_ } );

				double[] p0 = xyAt( 100, 500 ), p1 = xyAt( 110, 516 ), p2 = xyAt( 100, 516 );
				string latt = "100`110`2`500`516`4`" + string.Join( "`", p0.Concat( p1 ).Concat( p2 ).Select( str ) );
				// The destination droid is the cube itself; the copy appears in that cube's survey
				// and the acknowledgement carries its droid.
				start( od, "WRI SEI Data`SeismicCube`" + latt + "`D``200`224`8`1`Copy`" + cube.Droid );
				string copyid = ack( od );
				exchange( od, -4, f => f.add( new[] { 104, 106 } ).add( new[] { 504, 508 } ).add( trcs[0] ).add( trcs[2] ), -4 );
				SeismicCube copy = f_.onUI( () => coll.SeismicCubes.First( c => c.Name == "Copy" ) );
				Assert.Equal( copy.Droid.ToString(), copyid );
				start( od, "REA SEI Data`SeismicCube`" + copy.Droid + "`100`120`2`500`520`4`0`500`8" );
				od.receive();
				rd = exchange( od, -4, f => f.add( new[] { 104, 106 } ).add( new[] { 504, 508 } ), -4 );
				Assert.Equal( new[] { 2, 104, 106, 504, 508 }, ints( rd, 5 ) );
				// The copy has four z samples, so only the first four of each five-sample trace
				// are kept.
				Assert.Equal( new float[] { 1, 2, 3, 4, 3, 3, 3, 3 }, floats( rd, 8 ) );
			}
		}

		[Fact]
		public void cubeFailures()
		{
			SeismicCollection coll = survey( "Survey C" );
			SeismicCube empty = f_.onUI( () =>
			{
				using ( ITransaction t = DataManager.NewTransaction() )
				{
					t.Lock( coll );
					return coll.createSeismicCube( "Empty", 0, 0, new Index3( 0, 0, 0 ), 0, 4, Domain.ELEVATION_TIME );
				}
			} );
			double[] p0 = xyAt( 100, 500 ), p1 = xyAt( 110, 516 ), p2 = xyAt( 100, 516 );
			// Every corner is moved 10 m in x, so this lattice no longer matches the survey.
			string shifted = "100`110`2`500`516`4`" + string.Join( "`", new[] { p0[0]+10, p0[1], p1[0]+10, p1[1], p2[0]+10, p2[1] }.Select( str ) );
			// Ends in a backquote: the destination droid is appended, or left off below.
			string wrireq = "WRI SEI Data`SeismicCube`" + shifted + "`T``100`116`4`1`Cube`";
			using ( var od = new OD() )
			{
				Assert.Contains( "Empty cube", OD.failed( od.request( "INF SEI Info`SeismicCube`" + empty.Droid ) ) );
				Assert.Contains( "not a SeismicCube", OD.failed( od.request( "INF SEI Info`SeismicCube`" + coll.Droid ) ) );
				Assert.Contains( "does not match the destination", OD.failed( od.request( wrireq + coll.Droid ) ) );

				Project prj = f_.project;
				try
				{
					// In a project with no seismic collection a write without a destination is
					// refused; finally reopens the fixture's project for the other tests.
					f_.onUI( () => PetrelProject.open( "No seismic" ) );
					Assert.Contains( "Please create a Seismic Collection", OD.failed( od.request( wrireq ) ) );
				}
				finally { f_.onUI( () => PetrelProject.open( prj ) ); }
			}
		}

		[Fact]
		public void lineWrittenIsListedDescribedAndReadBack()
		{
			SeismicCollection coll = f_.inSeismic( sp => sp.CreateSeismicCollection( "Lines 2D" ) );
			SeismicCollection empty = f_.inSeismic( sp => sp.CreateSeismicCollection( "No lines" ) );
			using ( var od = new OD() )
			{
				// Trace numbers 1 to 3 step 1, the fields 0, 0, 1, z 100 to 116 step 4, name and
				// parent, then the point count and trace number, x, y for each point.
				start( od, "WRI SEI Data`SeismicLine2D`T``1`3`1`0`0`1`100`116`4`Line A`" + coll.Droid
					   + "`3`1`5000`6000`2`5030`6040`3`5060`6080" );
				string droid = ack( od );
				// No inlines for a 2D line; trace 3 gets trcs[2] and trace 1 trcs[0].
				exchange( od, -4, f => f.add( new int[0] ).add( new[] { 3, 1 } ).add( trcs[2] ).add( trcs[0] ), -4 );

				Assert.Contains( droid + "`SeismicLine2D`NONE`Line A`Y", OD.ok( od.request( "INF SEI List`SeismicLine2D" ) ).getString() );
				Assert.Contains( coll.Droid + "`SeismicCollection`NONE`Lines 2D`Y",
						 OD.ok( od.request( "INF SEI List`SeismicCollection`2D" ) ).getString() );

				var info = OD.ok( od.request( "INF SEI Info`SeismicLine2D`" + droid ) );
				Assert.Equal( "Line A", info.getString() );
				Assert.Equal( 3, info.getInt() );
				for ( int idx=0; idx<3; idx++ )
				{
					// Each point comes back as x, y and trace number, in trace order.
					Assert.Equal( new[] { 5000.0 + 30*idx, 6000.0 + 40*idx }, doubles( info, 2 ) );
					Assert.Equal( idx+1, info.getInt() );
				}
				Assert.Equal( new float[] { 1, 2, 3 }, info.getFloatArr() );
				Assert.Equal( 0, info.getInt() );
				Assert.Equal( new[] { 100f, 116, 4 }, floats( info, 3 ) );

				var lset = DataManager.Resolve( new Droid( droid ) ) as SeismicLine2D;
				var li = OD.ok( od.request( "INF SEI Info`SeismicLine2DCollection`" + lset.SeismicLine2DCollection.Droid ) );
				Assert.Equal( new[] { "Line A", droid }, new[] { li.getString(), li.getString() } );

				var i2d = OD.ok( od.request( "INF SEI Info2D`SeismicCollection`" + coll.Droid ) );
				// Points are 30 apart in x and 40 in y, and sqrt(30*30 + 40*40) = 50.
				Assert.Equal( 50f, i2d.getFloat() );
				Assert.Equal( new[] { 100f, 116, 4 }, floats( i2d, 3 ) );
				Assert.Equal( 1, i2d.getInt() );
				// The first and last points of the only line, 5000/6000 and 5060/6080.
				Assert.Equal( new[] { 5000.0, 6000, 5060, 6080 }, doubles( i2d, 4 ) );
				Assert.Contains( "The selected Collection is empty", OD.failed( od.request( "INF SEI Info2D`SeismicCollection`" + empty.Droid ) ) );

				start( od, "REA SEI Data`SeismicLine2D`" + droid + "`1`3`1`0`0`1`100`116`4" );
				od.receive();
				var rd = exchange( od, -4, f => f.add( new int[0] ).add( new[] { 1, 3 } ), -4 );
				// Count, the trace numbers as ints, again as floats, all x, all y, then the
				// samples per trace.
				Assert.Equal( new[] { 2, 1, 3 }, ints( rd, 3 ) );
				Assert.Equal( new float[] { 1, 3 }, floats( rd, 2 ) );
				Assert.Equal( new[] { 5000.0, 5060, 6000, 6080 }, doubles( rd, 4 ) );
				Assert.Equal( trcs[0], floats( rd, 5 ) );
				Assert.Equal( trcs[2], floats( rd, 5 ) );
			}
		}

		[Fact]
		public void lineTracesAreFoundPastAnInvalidOne()
		{
			SeismicCollection coll = f_.inSeismic( sp => sp.CreateSeismicCollection( "Lines from 0" ) );
			using ( var od = new OD() )
			{
				// Trace numbers start at 0 here, and trace 0 gets a position but no samples.
				start( od, "WRI SEI Data`SeismicLine2D`T``0`2`1`0`0`1`100`116`4`Line B`" + coll.Droid
					   + "`3`0`5000`6000`1`5030`6040`2`5060`6080" );
				string droid = ack( od );
				exchange( od, -4, f => f.add( new int[0] ).add( new[] { 1, 2 } ).add( trcs[0] ).add( trcs[2] ), -4 );

				start( od, "REA SEI Data`SeismicLine2D`" + droid + "`0`2`1`0`0`1`100`116`4" );
				od.receive();
				var rd = exchange( od, -4, f => f.add( new int[0] ).add( new[] { 2, 1 } ), -4 );
				// The two traces come back in the asked order 2, 1, each with its own position and
				// samples.
				Assert.Equal( new[] { 2, 2, 1 }, ints( rd, 3 ) );
				Assert.Equal( new float[] { 2, 1 }, floats( rd, 2 ) );
				Assert.Equal( new[] { 5060.0, 5030, 6080, 6040 }, doubles( rd, 4 ) );
				Assert.Equal( trcs[2], floats( rd, 5 ) );
				Assert.Equal( trcs[0], floats( rd, 5 ) );
			}
		}

		[Fact]
		public void waveletWrittenIsListedReadAndOverwritten()
		{
			Wavelet empty = f_.inSeismic( sp => sp.CreateWavelet( "No samples" ) );
			using ( var od = new OD() )
			{
				start( od, "WRI SEI New`Wavelet`Ricker`" );
				string droid = ack( od );
				// A 1 in the first field is refused below as not a time wavelet; 4 and 2 come back
				// below.
				exchange( od, -2, f => f.add( 0 ).add( 4f ).add( 2 ).add( new[] { -0.5f, 1, 2, 1, -0.5f } ), -4 );

				Assert.Contains( droid + "`Wavelet`NONE`Ricker", OD.ok( od.request( "INF SEI List`Wavelet" ) ).getString() );

				var rd = OD.ok( od.request( "REA SEI Data`Wavelet`" + droid ) );
				Assert.Equal( 0, rd.getInt() );
				Assert.Equal( 4f, rd.getFloat() );
				Assert.Equal( new[] { 3, 8 }, ints( rd, 2 ) );
				// Eight samples come back, one zero before the five sent and two after; the 2 sent
				// reads back as 3, shifted by that leading zero.
				Assert.Equal( new[] { 0, -0.5f, 1, 2, 1, -0.5f, 0, 0 }, floats( rd, 8 ) );

				start( od, "WRI SEI Overwrite`Wavelet`" + droid );
				ack( od );
				exchange( od, -2, f => f.add( 0 ).add( 2f ).add( 0 ).add( new[] { 1f, 0.5f } ), -4 );
				rd = OD.ok( od.request( "REA SEI Data`Wavelet`" + droid ) );
				// The overwrite replaces the 4 with 2 and the samples with 1 and 0.5, this time
				// without padding.
				Assert.Equal( new[] { 0, 2 }, new[] { rd.getInt(), (int)rd.getFloat() } );
				Assert.Equal( new[] { 0, 2 }, ints( rd, 2 ) );
				Assert.Equal( new[] { 1, 0.5f }, floats( rd, 2 ) );

				start( od, "WRI SEI Overwrite`Wavelet`" + droid );
				ack( od );
				Assert.Contains( "Can only write time wavelets",
					exchange( od, -2, f => f.add( 1 ).add( 2f ).add( 0 ).add( new[] { 1f } ), -8 ).pkt_.getPayloadAsString() );

				Assert.Contains( "Empty Wavelet", OD.failed( od.request( "REA SEI Data`Wavelet`" + empty.Droid ) ) );
			}
		}

		[Fact]
		public void prestackGathersAreListedDescribedAndRead()
		{
			PrestackDataSet ds = f_.onUI( () =>
			{
				// Samples from 0 every 4, three of them as the geometry reply's 0, 8, 4 shows; the
				// first gather has two traces, the second one, 25 apart in x at y 200.
				PrestackDataSet d = f_.project.add( new PrestackDataSet( "Gathers", Domain.ELEVATION_TIME, 0, 4, 3, 25 ) );
				d.addGather( new Point2( 100, 200 ), new[] { new float[] { 1, 2, 3 }, new float[] { 4, 5, 6 } },
					     new double[] { 50, 150 }, new double[] { 10, 20 } );
				d.addGather( new Point2( 125, 200 ), new[] { new float[] { 7, 8, 9 } }, new double[] { 75 }, new double[] { 30 } );
				return d;
			} );
			using ( var od = new OD() )
			{
				Assert.Contains( ds.Droid + "`PrestackDataSet`NONE`Gathers", OD.ok( od.request( "INF SEI List`PrestackDataSet" ) ).getString() );
				Assert.Equal( 0, OD.ok( od.request( "INF SEI Info`PrestackDataSet`" + ds.Droid ) ).getInt() );
				var geom = OD.ok( od.request( "INF SEI Geometry`PrestackDataSet`" + ds.Droid ) );
				Assert.Equal( new[] { 0f, 8, 4 }, floats( geom, 3 ) );
				Assert.Equal( 2, geom.getInt() );
				// All gather x values, then all y values.
				Assert.Equal( new[] { 100.0, 125, 200, 200 }, doubles( geom, 4 ) );

				start( od, "REA SEI Data`PrestackDataSet`" + ds.Droid );
				ack( od );
				// 123/205 lies nearest the gather at 125/200, which is the one returned.
				var rd = exchange( od, -2, f => f.add( 123.0 ).add( 205.0 ), -2 );
				Assert.Equal( new[] { 125.0, 200 }, doubles( rd, 2 ) );
				Assert.Equal( new[] { 0f, 4 }, floats( rd, 2 ) );
				Assert.Equal( new[] { 2, 3 }, ints( rd, 2 ) );
				// Two rows of five: the single trace's 75, 30 and samples 7, 8, 9, then a row of
				// zeros.
				Assert.Equal( new float[] { 75, 30, 7, 8, 9, 0, 0, 0, 0, 0 }, floats( rd, 10 ) );
				rd = exchange( od, -4, f => f.add( 500.0 ).add( 500.0 ), -4 );
				// A point far from both gathers gets 1e30 for both coordinates instead of a
				// gather.
				Assert.Equal( new[] { 1e30, 1e30 }, doubles( rd, 2 ) );
			}
		}
	}
}
