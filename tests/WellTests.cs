/*
 * Exercises WLL requests through OD on wells built in Petrel. fullWell builds a borehole with a
 * trajectory, two logs, a checkshot and a marker inside a transaction. INF WLL requests then list
 * and describe the well, and REA WLL requests read it back. WRI WLL requests create a well, which
 * is then checked through the protocol and directly in Petrel. Template and catalog setup lives in
 * static fields, so it runs once for all test instances. Writes span several packets: startWrite
 * sets od.reqid_ and must come before send. In a Track write, the first int of each later packet
 * marks its content: 0 track, 1 log, 2 checkshot, 3 time-depth name, 4 markers.
 */
using System;
using System.Linq;
using Slb.Ocean.Catalogs;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Units;
using Xunit;

namespace galvoVan
{
	// OpendTect lists, reads and writes Petrel's wells (WLL INF, REA, WRI)
	[Collection( "Petrel" )]
	public class WellTests
	{
		readonly PetrelFixture f_;
		/// <summary>
		/// Static so the templates outlive each test instance. xUnit builds a new WellTests for
		/// every test, and the constructor uses a null gr_ to do the setup only once.
		/// </summary>
		static Template gr_;
		static DictionaryTemplate facies_;
		/// <summary>
		/// A separate counter from the surface tests' one, so ids from this class start at 90001.
		/// </summary>
		static int lastreqid_ = 90000;

		public WellTests( PetrelFixture f )
		{
			f_ = f;
			f_.onUI( () =>
			{
				if ( gr_ != null ) return;
				// Petrel's catalogue knows GR and GRC as gamma ray channels
				gr_ = new Template( "Gamma ray", TemplateType.GammaRay, new UnitMeasurement( "Gamma ray API", "gAPI" ) );
				facies_ = new DictionaryTemplate( "Facies", TemplateType.Discrete );
				// Both mnemonics map to the same template. That is why reading the GR log lists GR
				// and GRC, and why a written log with alias GRC gets unit gAPI.
				PetrelSystem.TemplateService.ByMnemonic["GR"] = gr_;
				PetrelSystem.TemplateService.ByMnemonic["GRC"] = gr_;
				// Registers GR and GRC as float log channels in a catalog service.
				CoreSystem.AddService<ILogChannelCatalog>( new LogChannelCatalog()
					.add( "GR", "SLB", typeof(float) ).add( "GRC", "SLB", typeof(float) ) );
			} );
		}

		/// <summary>
		/// Fetched from the fixture's current project on every use, so it follows a project switch
		/// such as the one in looseBoreholeFoldersAreListedWithoutAMainOne.
		/// </summary>
		WellRoot root => WellRoot.Get( f_.project );

		// A well at (1000,2000) with KB 25, going down 100 m, then 50 m east; a GR log, a facies log,
		// a checkshot and a marker on "Top A"
		Borehole fullWell( string name, bool withtrack = true )
		{
			// Everything is created in one transaction on root, and the borehole is returned from
			// it.
			return f_.inTransaction( root, () =>
			{
				Borehole bh = root.GetOrCreateBoreholeCollection().CreateBorehole( name );
				bh.WellHead = new Point2( 1000, 2000 );
				bh.WorkingReferenceLevel = new ReferenceLevel( "KB", 25, "Kelly bushing" );
				bh.UWI = "UWI-" + name;
				if ( withtrack )
				{
					TrajectoryCollection tc = bh.Trajectory.TrajectoryCollection;
					XyzTrajectory surv = tc.CreateTrajectory<XyzTrajectory>( "Survey" );
					// z = 25 at the head equals the KB. The second record is 100 m lower, and the
					// third is 50 m east at the same z, giving a 150 m path.
					surv.Records = new[] { new Point3(1000,2000,25), new Point3(1000,2000,-75), new Point3(1050,2000,-75) }
							.Select( p => new XyzTrajectoryRecord(p) ).ToArray();
					tc.DefinitiveSurvey = surv;
				}
				LogVersionCollection lvc = root.LogVersionCollection;
				bh.Logs.CreateWellLog( lvc.CreateWellLogVersion( "GR", gr_ ) ).Samples =
					new[] { new WellLogSample( 10, 50 ), new WellLogSample( 20, 80 ), new WellLogSample( 30, 60 ) };
				bh.Logs.createDictionaryWellLog( lvc.createDictionaryWellLogVersion( "Facies", facies_ ) ).Samples =
					new[] { new DictionaryWellLogSample( 10, 1 ), new DictionaryWellLogSample( 20, 3 ) };
				bh.Logs.CreateCheckShot( lvc.CreateCheckShotVersion( "CS" ) ).CheckShotSamples =
					new[] { new CheckShotSample( 100, 0.2 ), new CheckShotSample( 0, 0 ) };
				// Each well gets its own marker collection, named after the well, holding one
				// marker at 42 on the Top A interface.
				MarkerCollection mc = root.CreateMarkerCollection( "Tops " + name );
				Interface top = mc.CreateInterface();
				top.Name = "Top A";
				mc.CreateMarker( bh, top, 42 );
				return bh;
			} );
		}

		T first<T>( Borehole bh ) where T : class
		{
			// Logs, dictionary logs and markers are cast to object so they can be concatenated
			// into one sequence. OfType then picks the first item of type T, and First throws if
			// the well has none.
			return f_.onUI( () => bh.LogCollection.WellLogs.Cast<object>().Concat( bh.LogCollection.DictionaryWellLogs )
						.Concat( root.MarkerCollections.SelectMany( mc => bh.GetMarkers(mc) ) ).OfType<T>().First() );
		}

		static string str( NetworkRequestPacket pkt ) { return OD.ok( pkt ).getString(); }

		// A tree node: droid`type`subtype`name`...
		static void hasNode( string tree, StubObject obj, string name )
		{ Assert.Matches( "(^|`)" + obj.Droid + "`" + obj.GetType().Name + "`[A-Z0-9]*`" + name + "`", tree ); }

		static float[] floats( NetworkRequestPacket.Interpreter rd, int nr )
		{ return Enumerable.Range( 0, nr ).Select( i => rd.getFloat() ).ToArray(); }

		[Fact]
		public void looseBoreholeFoldersAreListedWithoutAMainOne()
		{
			Project prj = f_.project;
			try
			{
				// Opens a project named Loose wells and adds a standalone BoreholeCollection to
				// it. The list request must still show that collection.
				BoreholeCollection loose = f_.onUI( () => PetrelProject.open( "Loose wells" ).add( new BoreholeCollection( "Loose" ) ) );
				using ( var od = new OD() )
					hasNode( str( od.request( "INF WLL List`Borehole" ) ), loose, "Loose" );
			}
			finally { f_.onUI( () => PetrelProject.open( prj ) ); }
		}

		[Fact]
		public void infoListsAndDescribesWells()
		{
			Borehole w1 = fullWell( "W1" );
			Borehole w2 = fullWell( "W2" );
			// Each well was built by fullWell with one GR log, one facies log and one marker, so
			// first picks these.
			WellLog gr1 = first<WellLog>( w1 ), gr2 = first<WellLog>( w2 );
			DictionaryWellLog fac = first<DictionaryWellLog>( w1 );
			Marker mrk = first<Marker>( w1 );
			using ( var od = new OD() )
			{
				hasNode( str( od.request( "INF WLL List`Borehole" ) ), w1, "W1" );
				string logs = str( od.request( "INF WLL List`WellLog`" + w1.Droid ) );
				hasNode( logs, gr1, "GR" );
				hasNode( logs, fac, "Facies" );
				hasNode( str( od.request( "INF WLL List`Marker`" + w1.Droid ) ), mrk, "Top A" );

				var rd = OD.ok( od.request( "INF WLL Info`Borehole`" + w1.Droid ) );
				// Head x and y come first, then two floats, 1e30 and the KB of 25, then the UWI
				// set by fullWell.
				Assert.Equal( new double[] { 1000, 2000 }, new[] { rd.getDouble(), rd.getDouble() } );
				Assert.Equal( new float[] { 1e30f, 25 }, new[] { rd.getFloat(), rd.getFloat() } );
				Assert.Equal( "UWI-W1", rd.getString() );

				// gr1 belongs to w1, not w2, and the marker is checked against w1 the same way.
				Assert.True( OD.ok( od.request( "INF WLL IsSubObj`WellLog`" + w1.Droid + "`" + gr1.Droid ) ).getBool() );
				Assert.False( OD.ok( od.request( "INF WLL IsSubObj`WellLog`" + w2.Droid + "`" + gr1.Droid ) ).getBool() );
				Assert.True( OD.ok( od.request( "INF WLL IsSubObj`Marker`" + w1.Droid + "`" + mrk.Droid ) ).getBool() );
				// gr1 comes from w1, and the log in w2 that matches it is gr2; both were made with
				// the GR name and template.
				Assert.Equal( new[] { gr2.Droid.ToString() },
					OD.ok( od.request( "INF WLL GetSimilar`WellLog`" + w2.Droid + "`" + gr1.Droid ) ).getStringArr() );
				OD.ok( od.request( "INF WLL Init`Borehole`" + w1.Droid ) );

				// A well list written as a count of 2 followed by both droids.
				string both = "`2`" + w1.Droid + "`" + w2.Droid;
				// Both wells share the GR and Facies logs and the Top A marker because fullWell
				// made them alike.
				Assert.Equal( new[] { "GR", "Facies" }, OD.ok( od.request( "INF WLL CommonLogsForWells`Borehole" + both ) ).getStringArr() );
				Assert.Equal( new[] { "Top A" }, OD.ok( od.request( "INF WLL CommonMrkrForWells`Borehole" + both ) ).getStringArr() );
				string logtree = str( od.request( "INF WLL CommonLogTree`Borehole" + both ) );
				Assert.Contains( gr1.Droid + "`WellLog", logtree );
				Assert.Contains( gr2.Droid + "`WellLog", logtree );
				Assert.Contains( mrk.Droid + "`Marker", str( od.request( "INF WLL CommonMrkrTree`Borehole" + both ) ) );
			}
		}

		[Fact]
		public void readGivesTrackLogsTimeDepthAndMarkers()
		{
			Borehole w = fullWell( "W-read" );
			Borehole notrack = fullWell( "W-notrack", false );
			// A log with no samples on the trackless well, used by the failure checks below.
			WellLog empty = f_.inTransaction( root, () => notrack.Logs.CreateWellLog( root.LogVersionCollection.CreateWellLogVersion( "Empty", gr_ ) ) );
			using ( var od = new OD() )
			{
				// X, Y, TVD and MD (shifted by KB) at each record
				var rd = OD.ok( od.request( "REA WLL Track`Borehole`" + w.Droid ) );
				// Three records. All x values come first, then all y values, then the TVD floats
				// and the MD floats.
				Assert.Equal( 3, rd.getInt() );
				Assert.Equal( new double[] { 1000, 1000, 1050, 2000, 2000, 2000 }, Enumerable.Range( 0, 6 ).Select( i => rd.getDouble() ) );
				// TVD is 25 minus z: 0, 100, 100. MD is path length plus the KB of 25: 0 + 25, 100
				// + 25, 150 + 25.
				Assert.Equal( new float[] { 0, 100, 100, 25, 125, 175 }, floats( rd, 6 ) );

				rd = OD.ok( od.request( "REA WLL Log`WellLog`" + w.Droid + "`" + first<WellLog>( w ).Droid ) );
				Assert.Equal( 3, rd.getInt() );
				Assert.Equal( new float[] { 10, 20, 30 }, rd.getFloatArr() );
				Assert.Equal( new float[] { 50, 80, 60 }, rd.getFloatArr() );
				Assert.Equal( "gAPI", rd.getString() );
				// The aliases are the two mnemonics mapped to gr_; they are sorted before the
				// comparison.
				Assert.Equal( new[] { "GR", "GRC" }, rd.getStringArr().OrderBy( s => s ) );

				rd = OD.ok( od.request( "REA WLL Log`WellLog`" + w.Droid + "`" + first<WellLog>( w ).Droid + "`NeedInfoOnly" ) );
				// NeedInfoOnly returns four floats instead of the samples. First come the first
				// and last MD (10 and 30), then the first and last values (50 and 60); 80, the
				// value between them, is not included.
				Assert.Equal( new float[] { 10, 30, 50, 60 }, floats( rd, 4 ) );

				rd = OD.ok( od.request( "REA WLL Log`DictionaryWellLog`" + w.Droid + "`" + first<DictionaryWellLog>( w ).Droid ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new float[] { 10, 20 }, rd.getFloatArr() );
				Assert.Equal( new float[] { 1, 3 }, rd.getFloatArr() );

				// no time-depth log: the checkshot, sorted by MD
				foreach ( string req in new[] { "D2T", "CSModel" } )
				{
					rd = OD.ok( od.request( "REA WLL " + req + "`Borehole`" + w.Droid ) );
					Assert.Equal( 2, rd.getInt() );
					Assert.Equal( new float[] { 0, 100 }, rd.getFloatArr() );
					Assert.Equal( new float[] { 0, 0.2f }, rd.getFloatArr() );
				}

				// The number of markers requested comes first, then their droids. The reply gives
				// each marker's name and MD.
				rd = OD.ok( od.request( "REA WLL Marker`Borehole`" + w.Droid + "`1`" + first<Marker>( w ).Droid ) );
				Assert.Equal( "Top A", rd.getString() );
				Assert.Equal( 42f, rd.getFloat() );

				// The trackless well and the empty log each fail with a message naming what is
				// empty.
				Assert.Contains( "Track is empty", OD.failed( od.request( "REA WLL Track`Borehole`" + notrack.Droid ) ) );
				Assert.Contains( "Empty is empty", OD.failed( od.request( "REA WLL Log`WellLog`" + notrack.Droid + "`" + empty.Droid ) ) );
			}

			// A borehole with neither a checkshot nor a time-depth log, so both time requests
			// fail.
			Borehole bare = f_.inTransaction( root, () => root.GetOrCreateBoreholeCollection().CreateBorehole( "W-bare" ) );
			using ( var od = new OD() )
			{
				Assert.Contains( "No usable active Depth/Time relation", OD.failed( od.request( "REA WLL D2T`Borehole`" + bare.Droid ) ) );
				Assert.Contains( "CheckShot has no samples", OD.failed( od.request( "REA WLL CSModel`Borehole`" + bare.Droid ) ) );
			}
		}

		// Starts a write request: the plug-in acknowledges it
		static void startWrite( OD od, string req )
		{
			// The id comes from this class's own counter, and send reuses the id stored here.
			od.reqid_ = System.Threading.Interlocked.Increment( ref lastreqid_ );
			od.send( NetworkRequestPacket.createStringPacket( od.reqid_, req, -1 ) );
			// The acknowledgement is asserted here, so a rejected request stops the test at once.
			Assert.Equal( -2, od.receive().subid_ );
		}

		static NetworkRequestPacket send( OD od, NetworkRequestPacket.SimpleFiller f, bool last = false )
		{
			NetworkRequestPacket pkt = f.get( od.reqid_ );
			// -2 means more packets follow; -4 marks the last packet, and the tests expect -4 back
			// only for it.
			pkt.subid_ = last ? (short)-4 : (short)-2;
			od.send( pkt );
			return od.receive();
		}

		static NetworkRequestPacket.SimpleFiller track( int sz )
		{
			// Track packet: 0, the size, four floats passed as they stand, then x, y and z arrays
			// of two values each. Any size other than 2 fails, as shown at the end of the write
			// test.
			return new NetworkRequestPacket.SimpleFiller().add( 0 ).add( sz ).add( 30f ).add( 0f ).add( 0f ).add( 100f )
				.add( new double[] { 500, 500 } ).add( new double[] { 600, 600 } ).add( new double[] { 30, -70 } );
		}

		static NetworkRequestPacket.SimpleFiller log( int sz, string name, bool intrack = false )
		{
			NetworkRequestPacket.SimpleFiller f = new NetworkRequestPacket.SimpleFiller();
			// The leading 1 is only sent inside a Track write. AddLogsToBoreHole packets start
			// with the size.
			if ( intrack ) f.add( 1 );
			// Two samples, at MD 5 and 15 with values 7 and 9, then the log name.
			return f.add( sz ).add( new float[] { 5, 15 } ).add( new float[] { 7, 9 } ).add( name );
		}

		[Fact]
		public void writeMakesWellWithLogCheckshotTimeDepthAndMarkers()
		{
			// Droid of the borehole collection the new well is written into.
			string coll = f_.inTransaction( root, () => root.GetOrCreateBoreholeCollection() ).Droid.ToString();
			using ( var od = new OD() )
			{
				startWrite( od, "WRI WLL Track`Borehole`" + coll + "`W-written`" );
				Assert.Equal( -2, send( od, track( 2 ) ).subid_ );
				// After the name come GAMMA, then an alias count of 2 with XX and GRC. XX is not a
				// registered mnemonic, but GRC is, through the constructor.
				Assert.Equal( -2, send( od, log( 2, "Gamma", true ).add( "GAMMA" ).add( 2 ).add( "XX" ).add( "GRC" ) ).subid_ );
				// 2 marks the checkshot, followed by the sample count of 2, the MDs, the times and
				// the name.
				NetworkRequestPacket.SimpleFiller cs = new NetworkRequestPacket.SimpleFiller().add( 2 ).add( 2 )
					.add( new float[] { 0, 100 } ).add( new float[] { 0, 0.1f } ).add( "CS" );
				Assert.Equal( -2, send( od, cs ).subid_ );
				// 3 with a name asks for a time-depth log called TDR; the reads below show it was
				// made from the checkshot.
				Assert.Equal( -2, send( od, new NetworkRequestPacket.SimpleFiller().add( 3 ).add( "TDR" ) ).subid_ );
				// Markers: 4, a count of 2, their MDs, then their names. Sent as the last packet,
				// so its reply carries -4.
				NetworkRequestPacket.SimpleFiller mrks = new NetworkRequestPacket.SimpleFiller().add( 4 ).add( 2 )
					.add( new float[] { 20, 60 } ).add( "Top X" ).add( "Top Y" );
				Assert.Equal( -4, send( od, mrks, true ).subid_ );
			}

			// The written well is found in Petrel by name; Single throws if there are zero or
			// several.
			Borehole w = f_.onUI( () => root.BoreholeCollection.Single( b => b.Name == "W-written" ) );
			WellLog gamma = first<WellLog>( w );
			Marker[] mrkrs = f_.onUI( () => root.MarkerCollections.SelectMany( mc => w.GetMarkers(mc) ).ToArray() );
			using ( var od = new OD() )
			{
				hasNode( str( od.request( "INF WLL List`Borehole" ) ), w, "W-written" );
				var rd = OD.ok( od.request( "REA WLL Track`Borehole`" + w.Droid ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new double[] { 500, 500, 600, 600 }, Enumerable.Range( 0, 4 ).Select( i => rd.getDouble() ) );
				// The records at z 30 and -70 read back as TVD 0 and 100 and MD 30 and 130.
				Assert.Equal( new float[] { 0, 100, 30, 130 }, floats( rd, 4 ) );

				// the log got the template of its first alias Petrel knows
				hasNode( str( od.request( "INF WLL List`WellLog`" + w.Droid ) ), gamma, "Gamma" );
				rd = OD.ok( od.request( "REA WLL Log`WellLog`" + w.Droid + "`" + gamma.Droid ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new float[] { 5, 15 }, rd.getFloatArr() );
				Assert.Equal( new float[] { 7, 9 }, rd.getFloatArr() );
				Assert.Equal( "gAPI", rd.getString() );

				rd = OD.ok( od.request( "REA WLL CSModel`Borehole`" + w.Droid ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new float[] { 0, 100 }, rd.getFloatArr() );
				Assert.Equal( new float[] { 0, 0.1f }, rd.getFloatArr() );

				// the time-depth log made from the checkshot is the active relation: one-way times sent as two-way
				rd = OD.ok( od.request( "REA WLL D2T`Borehole`" + w.Droid ) );
				Assert.Equal( 2, rd.getInt() );
				Assert.Equal( new float[] { 0, 100 }, rd.getFloatArr() );
				Assert.Equal( new float[] { 0, 0.1f }, rd.getFloatArr() );
				// In Petrel the active relation uses a one-way time template, while D2T returned 0
				// and 0.1, the checkshot's times.
				Assert.Equal( "TimeOneWay", f_.onUI( () => w.GetActiveTimeDepthRelation().WellLogVersion.Template.TemplateType.ToString() ) );

				string mlist = str( od.request( "INF WLL List`Marker`" + w.Droid ) );
				hasNode( mlist, mrkrs[1], "Top Y" );
				// mrkrs[0] is expected to be Top X at MD 20.
				rd = OD.ok( od.request( "REA WLL Marker`Borehole`" + w.Droid + "`2`" + mrkrs[0].Droid + "`" + mrkrs[1].Droid ) );
				Assert.Equal( "Top X", rd.getString() );
				Assert.Equal( 20f, rd.getFloat() );

				// Adds logs to an existing well; Added is passed as it stands.
				startWrite( od, "WRI WLL AddLogsToBoreHole`Borehole`" + w.Droid + "`Added" );
				Assert.Equal( -4, send( od, log( 2, "Sonic" ), true ).subid_ );
				// The added log shows up in the tree with subtype NONE.
				Assert.Contains( "`WellLog`NONE`Sonic`", str( od.request( "INF WLL List`WellLog`" + w.Droid ) ) );

				// sizes that do not match the arrays sent
				startWrite( od, "WRI WLL Track`Borehole`" + coll + "`W-bad`" );
				// track(3) claims 3 points but sends arrays of 2, so the first packet fails.
				Assert.Contains( "Track size does not match", OD.failed( send( od, track( 3 ) ) ) );
				startWrite( od, "WRI WLL AddLogsToBoreHole`Borehole`" + w.Droid + "`Added" );
				// log(5, ...) claims 5 samples but sends 2.
				Assert.Contains( "Log size does not match", OD.failed( send( od, log( 5, "Bad" ), true ) ) );
			}
			// Only Gamma, TDR and Sonic exist, so neither failed write added a log.
			Assert.Equal( 3, f_.onUI( () => w.LogCollection.WellLogCount ) ); // Gamma, TDR, Sonic
		}
	}
}
