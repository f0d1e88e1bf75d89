/*
 * Exercises the SFC requests for horizons, height-field grids, fault sticks, structured surfaces
 * and 2D horizons. Each test builds Petrel objects through the fixture, then sends WRI, INF and
 * REA SFC requests through OD, with fields joined by backquotes. Replies are checked value by
 * value in the order an Interpreter reads them, so the assertions must follow each reply's layout
 * exactly. Requests that span several packets go through Exchange: begin stores a fresh id in
 * od.reqid_, and next stamps every following packet with that id. For that reason begin must come
 * before next on a given od.
 */
using System;
using System.Linq;
using System.Threading;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Xunit;
using Filler = galvoVan.NetworkRequestPacket.SimpleFiller;

namespace galvoVan
{
	// Requests that OpendTect follows with packets of their own, and the project's objects they work on
	internal static class Exchange
	{
		/// <summary>
		/// Shared by all callers of begin, so ids start at 500001. Interlocked.Increment gives each
		/// request a distinct id even if two threads call begin at once.
		/// </summary>
		static int lastreqid_ = 500000;

		// Sends a new request and returns the first reply (an acknowledgement, or the end)
		internal static NetworkRequestPacket begin( OD od, string req )
		{
			// Stored on od so that next, called afterwards, sends its packets under the same
			// request id.
			od.reqid_ = Interlocked.Increment( ref lastreqid_ );
			Assert.True( NetworkRequestPacket.createStringPacket( od.reqid_, req, -1 ).write( od.client_, od.log_ ) );
			// For a request that takes more packets, this reply is expected to carry subid -2. A
			// request that fails at once returns the failure here instead, as the failure test
			// shows.
			return od.receive();
		}

		// Sends the next packet of the request (the last one ends it) and returns the reply
		internal static NetworkRequestPacket next( OD od, Filler f, bool last )
		{
			NetworkRequestPacket pkt = f.get( od.reqid_ );
			// -2 means more packets follow and -4 means this one is the last. In the fault read,
			// the reply to a -2 packet carries -2 and the reply to the -4 packet carries -4.
			pkt.subid_ = (short)(last ? -4 : -2);
			od.send( pkt );
			return od.receive();
		}

		internal static InterpretationCollection interpretations( PetrelFixture f, string name )
		{ return f.inSeismic( sp => sp.CreateInterpretationCollection( name ) ); }

		/// <summary>
		/// List requests return the whole object tree as one string, so the tests only search it
		/// with Contains.
		/// </summary>
		internal static string tree( OD od, string req ) { return OD.ok( od.request( req ) ).getString(); }
	}

	/// <summary>
	/// Tests in the same xUnit collection share the fixture and run one after another, not in
	/// parallel.
	/// </summary>
	[Collection( "Petrel" )]
	public class SurfaceTests
	{
		readonly PetrelFixture f_;
		public SurfaceTests( PetrelFixture f ) { f_ = f; }

		// A 3D survey: inlines 100-104 along I, crosslines 200-206 (step 2) along J, 25 m apart
		SeismicCollection survey( string name )
		{
			return f_.inSeismic( sp => sp.createSeismicCollection( name, new SpatialLatticeInfo(
					new LatticeInfo( 5, 4, 1000, 2000, 1100, 2000, 1000, 2075, 100, 200, 104, 206, true ), null ) ) );
		}

		/// <summary>
		/// Reads a count, then that many floats. REA SFC replies that carry only z values or
		/// property values use this layout.
		/// </summary>
		static float[] floats( NetworkRequestPacket.Interpreter rd )
		{ return Enumerable.Range( 0, rd.getInt() ).Select( i => rd.getFloat() ).ToArray(); }

		/// <summary>
		/// Unlike floats, the count is not read here. The caller passes it, having read it already
		/// or knowing it from the test data.
		/// </summary>
		static double[] doubles( NetworkRequestPacket.Interpreter rd, int sz )
		{ return Enumerable.Range( 0, sz ).Select( i => rd.getDouble() ).ToArray(); }

		[Fact]
		public void horizon3DAndItsPropertiesAreWrittenListedDescribedAndRead()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "Horizons" );
			SeismicCollection sc = survey( "Survey 3D" );
			// Three nodes are written: (100,200), (101,202) and (104,206). Inline 103 and
			// crossline 204 stay empty and are read back below to show how holes are returned.
			int[] inls = { 100, 101, 104 }, crls = { 200, 202, 206 };
			using ( var od = new OD() )
			{
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Geometry`HorizonInterpretation`" + ic.Droid + "`Top`" + sc.Droid + "`hor3d`T`" ).subid_ );
				// Inlines, crosslines and z values go in one packet as three arrays of equal
				// length. The final reply holds two droids: the horizon interpretation first, then
				// its 3D grid.
				var rd = OD.ok( Exchange.next( od, new Filler().add( inls ).add( crls ).add( new double[] { 1500, 1510, 1520 } ), true ) );
				string hor = rd.getString(), hor3d = rd.getString();
				Assert.Contains( hor, Exchange.tree( od, "INF SFC List`HorizonInterpretation`3D" ) );

				// The property is written on the 3D grid, using the hor3d droid returned by the
				// write above.
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Data`HorizonInterpretation`" + hor3d + "`Amplitude`hor3d" ).subid_ );
				OD.ok( Exchange.next( od, new Filler().add( inls ).add( crls ).add( new float[] { 1, 2, 3 } ), true ) );
				// Adds a discrete property directly in Petrel, in a locked transaction on the UI
				// thread. The info reply below must therefore list a property that was not made
				// through the protocol.
				DictionaryHorizonProperty3D facies = f_.onUI( () =>
				{
					HorizonInterpretation3D h3d = (HorizonInterpretation3D)DataManager.Resolve( new Droid( hor3d ) );
					using ( ITransaction t = DataManager.NewTransaction() )
					{
						t.Lock( h3d );
						DictionaryHorizonProperty3D p = h3d.CreateDictionaryProperty( new DictionaryTemplate( "Facies", TemplateType.Discrete ) );
						// On this lattice, index (4,3) is inline 100 + 4 = 104 and crossline 200 +
						// 3 * 2 = 206, the last node written.
						p[4,3] = 7;
						t.Commit();
						return p;
					}
				} );

				// The trailing numbers are passed as they stand. The reply gives, in order: the z
				// domain, the grid droid, the inline and crossline ranges with steps, the z range,
				// then the properties.
				rd = OD.ok( od.request( "INF SFC Info`HorizonInterpretation`" + hor + "`hor3d`100`104`1`200`206`2`0`0`0`0`0`0" ) );
				Assert.Equal( (int)Utils.ZDomain.Type.TIME, rd.getInt() );
				Assert.Equal( hor3d, rd.getString() );
				Assert.Equal( new[] { 100, 104, 1, 200, 206, 2 }, Enumerable.Range( 0, 6 ).Select( i => rd.getInt() ) );
				// 1500 and 1520 are the smallest and largest z values written.
				Assert.Equal( new[] { 1500f, 1520f }, new[] { rd.getFloat(), rd.getFloat() } );
				// Two properties follow, each as a name, a droid and an int. The int is 0 for
				// Amplitude and 1 for Facies, the same value later passed as the last field of
				// that property's REA SFC Data request.
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( "Amplitude", rd.getString() );
				string amp = rd.getString();
				Assert.Equal( 0, rd.getInt() );
				Assert.Equal( new[] { "Facies", facies.Droid.ToString() }, new[] { rd.getString(), rd.getString() } );
				Assert.Equal( 1, rd.getInt() );

				// Four read positions, including (103,204), which was never written.
				Filler where = new Filler().add( new[] { 100, 101, 103, 104 } ).add( new[] { 200, 202, 204, 206 } );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`HorizonInterpretation`" + hor3d + "`hor3d" ).subid_ );
				// The written nodes return their z values, and the unwritten node (103,204)
				// returns 1e30.
				Assert.Equal( new[] { 1500f, 1510f, 1e30f, 1520f }, floats( OD.ok( Exchange.next( od, where, true ) ) ) );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Data`HorizonInterpretation`" + amp + "`hor3d`0" ).subid_ );
				Assert.Equal( new[] { 1f, 2f, 1e30f, 3f }, floats( OD.ok( Exchange.next( od, where, true ) ) ) );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Data`HorizonInterpretation`" + facies.Droid + "`hor3d`1" ).subid_ );
				// The dictionary property returns -1 at nodes without a value. At (104,206) it
				// returns 7, the value set through p[4,3].
				Assert.Equal( new[] { -1f, -1f, -1f, 7f }, floats( OD.ok( Exchange.next( od, where, true ) ) ) );
			}
		}

		[Fact]
		public void heightFieldSurfaceIsWrittenOnItsOwnLatticeListedDescribedAndRead()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "Grids" );
			using ( var od = new OD() )
			{
				// 3 x 2 nodes, 10 m apart, from (0,0)
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Geometry`RegularHeightFieldSurface`" + ic.Droid + "`Grid`D``3`2`0`0`20`0`0`10`1`1`3`2" ).subid_ );
				// Node indices (0,0), (1,1) and (2,1) get z values 500, 510 and 520. The first
				// string of the final reply is the new surface's droid.
				string grid = OD.ok( Exchange.next( od, new Filler().add( new[] { 0, 1, 2 } ).add( new[] { 0, 1, 1 } ).add( new double[] { 500, 510, 520 } ), true ) ).getString();
				Assert.Contains( grid, Exchange.tree( od, "INF SFC List`RegularHeightFieldSurface`3D" ) );

				var rd = OD.ok( od.request( "INF SFC Info`RegularHeightFieldSurface`" + grid ) );
				// This surface is reported as DEPTH, whereas the horizon above reports TIME.
				Assert.Equal( (int)Utils.ZDomain.Type.DEPTH, rd.getInt() );
				Assert.Equal( "Grid", rd.getString() );
				// Index ranges with their steps: 0 to 2 by 1 on the first axis and 0 to 1 by 1 on
				// the second.
				Assert.Equal( new[] { 0, 2, 1, 0, 1, 1 }, Enumerable.Range( 0, 6 ).Select( i => rd.getInt() ) );
				// For this surface the z range comes back as two 1e30 values, not as 500 and 520.
				Assert.Equal( new[] { 1e30f, 1e30f }, new[] { rd.getFloat(), rd.getFloat() } );
				Assert.Equal( new[] { 10d, 10d }, new[] { rd.getDouble(), rd.getDouble() } );

				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`RegularHeightFieldSurface`" + grid ).subid_ );
				// Asks for nodes (0,0), (2,1) and (1,0). The reply gives a count, then x, y and z
				// values.
				rd = OD.ok( Exchange.next( od, new Filler().add( new[] { 0, 2, 1 } ).add( new[] { 0, 1, 0 } ), true ) );
				Assert.Equal( 3, rd.getInt() );
				// x is 10 times the first index (0, 20, 10), and y is 10 times the second index
				// (0, 10, 0).
				Assert.Equal( new[] { 0d, 20, 10 }, doubles( rd, 3 ) );
				Assert.Equal( new[] { 0d, 10, 0 }, doubles( rd, 3 ) );
				// Node (1,0) was never written, so its z is 1e30.
				Assert.Equal( new[] { 500f, 520f, 1e30f }, new[] { rd.getFloat(), rd.getFloat(), rd.getFloat() } );
			}
		}

		/// <summary>
		/// Checks one stick packet: a point count, then that many x values, y values and z values.
		/// The Interpreter is built straight from the packet because stick replies are not passed
		/// through OD.ok.
		/// </summary>
		static void assertStick( NetworkRequestPacket pkt, double[] xs, double[] ys, double[] zs )
		{
			var rd = new NetworkRequestPacket.Interpreter( pkt );
			Assert.Equal( xs.Length, rd.getInt() );
			Assert.Equal( xs, doubles( rd, xs.Length ) );
			Assert.Equal( ys, doubles( rd, xs.Length ) );
			Assert.Equal( zs, doubles( rd, xs.Length ) );
		}

		[Fact]
		public void faultSticksAreWrittenListedDescribedAndReadOnePerPacket()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "Faults" );
			// Two sticks are to be written, of 2 and 3 points. The project stick set below has a
			// single stick with the same x and y as the first.
			double[] xs1 = { 1, 2 }, ys1 = { 3, 4 }, zs1 = { 100, 200 }, xs2 = { 5, 6, 7 }, ys2 = { 8, 9, 10 }, zs2 = { 300, 400, 500 };
			PolylineSet fss = f_.onUI( () =>
			{
				using ( ITransaction t = DataManager.NewTransaction() )
				{
					t.Lock( ic );
					PolylineSet pls = ic.CreatePolylineSet( "Sticks" );
					pls.Type = PolylineType.FaultStickSet;
					// Petrel z is -100 and -200 here, and reading the set below returns 100 and
					// 200, matching zs1.
					pls.Polylines = new[] { new Polyline3( new[] { new Point3( 1, 3, -100 ), new Point3( 2, 4, -200 ) } ) };
					t.Commit();
					return pls;
				}
			} );
			using ( var od = new OD() )
			{
				// Writes a new fault into ic under the name Fault A. The other fields are passed
				// as they stand.
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Geometry`FaultInterpretation`NONE`" + ic.Droid + "`Fault A`T`FaultSet`Faults" ).subid_ );
				// Each stick goes in its own packet. The first is acknowledged with -2, and the
				// reply to the second, last packet holds the new fault's droid.
				Assert.Equal( -2, Exchange.next( od, new Filler().add( xs1 ).add( ys1 ).add( zs1 ), false ).subid_ );
				string flt = OD.ok( Exchange.next( od, new Filler().add( xs2 ).add( ys2 ).add( zs2 ), true ) ).getString();
				// The written fault is listed under NONE, and the stick set made in Petrel under
				// POLYFSS.
				Assert.Contains( flt, Exchange.tree( od, "INF SFC List`FaultInterpretation`NONE" ) );
				Assert.Contains( fss.Droid.ToString(), Exchange.tree( od, "INF SFC List`FaultInterpretation`POLYFSS" ) );

				var rd = OD.ok( od.request( "INF SFC Info`FaultInterpretation`NONE`" + flt ) );
				// z domain and stick count: TIME and 2 for the written fault, DEPTH and 1 for the
				// project set.
				Assert.Equal( new[] { (int)Utils.ZDomain.Type.TIME, 2 }, new[] { rd.getInt(), rd.getInt() } );
				rd = OD.ok( od.request( "INF SFC Info`FaultInterpretation`POLYFSS`" + fss.Droid ) );
				Assert.Equal( new[] { (int)Utils.ZDomain.Type.DEPTH, 1 }, new[] { rd.getInt(), rd.getInt() } );

				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`FaultInterpretation`NONE`" + flt ).subid_ );
				// Reading also goes one stick per packet. Each empty packet sent fetches the next
				// stick, and the reply's subid is -4 for the last one.
				NetworkRequestPacket stick = Exchange.next( od, new Filler(), false );
				Assert.Equal( -2, stick.subid_ );
				assertStick( stick, xs1, ys1, zs1 );
				stick = Exchange.next( od, new Filler(), true );
				Assert.Equal( -4, stick.subid_ );
				assertStick( stick, xs2, ys2, zs2 );

				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`FaultInterpretation`POLYFSS`" + fss.Droid ).subid_ );
				stick = Exchange.next( od, new Filler(), true );
				Assert.Equal( -4, stick.subid_ );
				assertStick( stick, xs1, ys1, zs1 );
			}
		}

		[Fact]
		public void structuredSurfaceAnd2DHorizonInTheProjectAreListedDescribedAndRead()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "Imported" );
			// Builds, in one seismic-project call: a 2 x 2 structured surface, a 2D line whose
			// traces are read back as 101 to 103, and a 2D horizon picked at trace indices 0 and 2
			// of that line.
			var made = f_.inSeismic( sp =>
			{
				// z runs from -10 to -13 in point order, and the reads below return these values
				// with the sign flipped.
				Point3[] pts = { new Point3( 0, 0, -10 ), new Point3( 1, 0, -11 ), new Point3( 0, 1, -12 ), new Point3( 1, 1, -13 ) };
				StructuredSurface ss = ic.createStructuredSurface( "Structured", new Index2( 2, 2 ), pts );
				SeismicCollection lines = sp.CreateSeismicCollection( "2D survey" );
				SeismicLine2D line = lines.CreateSeismicLine2DCollection( "Line A",
						new Polyline2( new[] { new Point2( 0, 0 ), new Point2( 10, 0 ), new Point2( 20, 0 ) } ),
						new float[] { 1, 2, 3 }, new float[] { 101, 102, 103 }, new Index2( 3, 10 ), 0, 4, typeof(float),
						Domain.ELEVATION_TIME, null, null ).First();
				HorizonInterpretation hor = ic.CreateHorizonInterpretation( "Hor 2D", Domain.ELEVATION_TIME );
				hor.createHorizonInterpretation2D( lines )[line] = new[] { new HorizonInterpretation2DSample( 0, -40 ), new HorizonInterpretation2DSample( 2, -44 ) };
				return Tuple.Create( ss, line, hor );
			} );
			string ss = made.Item1.Droid.ToString(), line = made.Item2.Droid.ToString(), hor = made.Item3.Droid.ToString();
			using ( var od = new OD() )
			{
				Assert.Contains( ss, Exchange.tree( od, "INF SFC List`StructuredSurface`3D" ) );
				var rd = OD.ok( od.request( "INF SFC Info`StructuredSurface`" + ss ) );
				Assert.Equal( (int)Utils.ZDomain.Type.TIME, rd.getInt() );
				Assert.Equal( "Structured", rd.getString() );
				// Seven ints, checked as they stand. The last one, 4, equals the number of points
				// in the surface.
				Assert.Equal( new[] { 0, 2, 1, 0, 2, 1, 4 }, Enumerable.Range( 0, 7 ).Select( i => rd.getInt() ) );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`StructuredSurface`" + ss ).subid_ );
				// The two ints select points from index 1 up to, but not including, 3. That gives
				// points (1,0) and (0,1), with z values 11 and 12.
				rd = OD.ok( Exchange.next( od, new Filler().add( 1 ).add( 3 ), true ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new[] { 1d, 0 }, doubles( rd, 2 ) );
				Assert.Equal( new[] { 0d, 1 }, doubles( rd, 2 ) );
				Assert.Equal( new[] { 11f, 12f }, new[] { rd.getFloat(), rd.getFloat() } );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`StructuredSurface`" + ss ).subid_ );
				// Asking for 3 to 6 on a four-point surface returns only point 3, (1,1) with z 13,
				// rather than a failure.
				rd = OD.ok( Exchange.next( od, new Filler().add( 3 ).add( 6 ), true ) );	// past the last point
				Assert.Equal( 1, rd.getInt() );
				Assert.Equal( new[] { 1d, 1, 13 }, new[] { rd.getDouble(), rd.getDouble(), rd.getFloat() } );

				Assert.Contains( hor, Exchange.tree( od, "INF SFC List`HorizonInterpretation`2D" ) );
				// The reply gives the z domain, the horizon droid, the number of lines, then each
				// line's droid.
				rd = OD.ok( od.request( "INF SFC Info`HorizonInterpretation`" + hor + "`2D" ) );
				Assert.Equal( (int)Utils.ZDomain.Type.TIME, rd.getInt() );
				Assert.Equal( hor, rd.getString() );
				Assert.Equal( 1, rd.getInt() );
				Assert.Equal( line, rd.getString() );
				Assert.Equal( -2, Exchange.begin( od, "REA SFC Geometry`HorizonInterpretation`" + hor + "`2D" ).subid_ );
				// The line to read is named by its droid. The reply gives the pick count, the
				// trace numbers, then the z values.
				rd = OD.ok( Exchange.next( od, new Filler().add( line ), true ) );
				Assert.Equal( 2, rd.getInt() );
				// Picks at trace indices 0 and 2 map to traces 101 and 103, and z values -40 and
				// -44 come back as 40 and 44.
				Assert.Equal( new[] { 101, 103 }, new[] { rd.getInt(), rd.getInt() } );
				Assert.Equal( new[] { 40d, 44d }, doubles( rd, 2 ) );
			}
		}

		[Fact]
		public void failuresOfTheSurfaceRequests()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "For failures" );
			// A seismic collection made without lattice info, so writes that need a lattice from
			// it fail.
			SeismicCollection nolattice = f_.inSeismic( sp => sp.CreateSeismicCollection( "No lattice" ) );
			using ( var od = new OD() )
			{
				// ic is an interpretation collection, so asking for it as a
				// RegularHeightFieldSurface fails with a wrong-type message.
				Assert.Contains( "Droid for wrong type passed - not a RegularHeightFieldSurface",
						 OD.failed( od.request( "INF SFC Info`RegularHeightFieldSurface`" + ic.Droid ) ) );
				Assert.Contains( "Cannot find droid no:such:droid",
						 OD.failed( od.request( "INF SFC Info`StructuredSurface`no:such:droid" ) ) );
				// This write fails at its first reply, so the failure is the packet that begin
				// itself returns.
				Assert.Contains( "No valid collection found", OD.failed( Exchange.begin( od,
						 "WRI SFC Geometry`RegularHeightFieldSurface`" + nolattice.Droid + "`G`T``2`2`0`0`1`0`0`1`1`1`2`2" ) ) );

				// This request is acknowledged first. The failure then arrives as a further reply,
				// read straight away without sending any packet through next.
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Geometry`HorizonInterpretation`" + ic.Droid + "`H`" + nolattice.Droid + "`hor3d`T`" ).subid_ );
				Assert.Contains( "No Seismic lattice found", OD.failed( od.receive() ) );
				// 2D property writes behave the same way: acknowledged, then a failure follows.
				Assert.Equal( -2, Exchange.begin( od, "WRI SFC Data`HorizonInterpretation`" + ic.Droid + "`P`2D" ).subid_ );
				Assert.Contains( "Writing 2D attributes Not implemented yet", OD.failed( od.receive() ) );
			}
		}
	}
}
