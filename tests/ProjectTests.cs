/*
 * Checks the project-level queries against a live Petrel project. Each test builds what it needs
 * through the shared fixture, on the UI thread or inside a transaction, then opens a connection,
 * sends INF PRJ or INF ALL requests and reads the reply fields in their wire order. OD.ok and
 * OD.failed split replies into data and failure text. One test stops the server on purpose and
 * starts it again, so the tests after it still find a running server.
 */
using System;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Xunit;

namespace galvoVan
{
	[Collection( "Petrel" )]
	public class ProjectTests
	{
		readonly PetrelFixture f_;
		public ProjectTests( PetrelFixture f ) { f_ = f; }

		/// <summary>
		/// Creates a project folder with a known description and colour inside a transaction;
		/// BasicInfo must echo all three.
		/// </summary>
		Collection folder( string name )
		{
			return f_.inTransaction( f_.project, () =>
			{
				Collection c = f_.project.CreateCollection( name );
				c.Description = "made by a test";
				c.Color = System.Drawing.Color.FromArgb( 10, 20, 30 );
				return c;
			} );
		}

		[Fact]
		public void nameBasicInfoAndTypeOfObjects()
		{
			Collection c = folder( "Folder A" );
			using ( var od = new OD() )
			{
				Assert.Equal( f_.project.Name, OD.ok( od.request( "INF PRJ Name`Project" ) ).getString() );

				var rd = OD.ok( od.request( "INF PRJ BasicInfo`Obj`" + c.Droid ) );
				Assert.Equal( "Folder A", rd.getString() );
				Assert.Equal( "made by a test", rd.getString() );
				// The colour comes back as three ints, red, green and blue, with no alpha.
				Assert.Equal( new[] { 10, 20, 30 }, new[] { rd.getInt(), rd.getInt(), rd.getInt() } );

				Assert.Equal( "Collection", OD.ok( od.request( "INF PRJ DroidType`Obj`" + c.Droid ) ).getString() );
				Assert.Contains( "Droid not present", OD.failed( od.request( "INF PRJ DroidType`Obj`no:such:droid" ) ) );
			}
		}

		[Fact]
		public void treeCurrentGivesFirstSelectedOfType()
		{
			Collection c = folder( "Selected" );
			f_.onUI( () => PetrelProject.Inputs.select( c ) );
			using ( var od = new OD() )
			{
				Assert.Equal( c.Droid + "`Collection", OD.ok( od.request( "INF PRJ TreeCurrent`Input`Collection" ) ).getString() );
				// When the tree asked holds no selected object of that type, the droid part is
				// empty and the type reads Unknown.
				Assert.Equal( "`Unknown", OD.ok( od.request( "INF PRJ TreeCurrent`Active`Collection" ) ).getString() );
				Assert.Equal( "`Unknown", OD.ok( od.request( "INF PRJ TreeCurrent`Input`Borehole" ) ).getString() );
			}
		}

		SeismicCollection survey( string name )
		{
			return f_.inSeismic( sp => sp.CreateSeismicCollection( name ) );
		}

		[Fact]
		public void currentSeismicSelectionOrAllCollections()
		{
			SeismicCollection a = survey( "Survey A" ), b = survey( "Survey B" );
			using ( var od = new OD() )
			{
				// Before b is selected in the active tree the reply holds both new surveys;
				// afterwards it holds b alone.
				string[] all = OD.ok( od.request( "INF PRJ CurrSel_SeisColl`Project" ) ).getStringArr();
				Assert.Contains( a.Droid.ToString(), all );
				Assert.Contains( b.Droid.ToString(), all );
				f_.onUI( () => PetrelProject.ActiveTree.select( b ) );
				Assert.Equal( new[] { b.Droid.ToString() }, OD.ok( od.request( "INF PRJ CurrSel_SeisColl`Project" ) ).getStringArr() );
			}
		}

		[Fact]
		public void latLongAndSRD()
		{
			// Set on the UI thread; SRD later reports this 25 with the unit meter.
			f_.onUI( () => f_.project.ReferenceElevationTime = 25 );
			using ( var od = new OD() )
			{
				// UTM zone 31N: easting 500000 on the equator is at 3 degrees east
				var rd = OD.ok( od.request( "INF PRJ LatLong`XYZ`500000`0`12" ) );
				Assert.Equal( 0, rd.getDouble(), 6 );
				Assert.Equal( 3, rd.getDouble(), 6 );
				Assert.Equal( 12, rd.getDouble(), 6 );
				// A non-numeric easting makes the request fail.
				Assert.Contains( "Valid X and Y needed", OD.failed( od.request( "INF PRJ LatLong`XYZ`east`0`0" ) ) );

				rd = OD.ok( od.request( "INF PRJ SRD`Project" ) );
				Assert.Equal( 25f, rd.getFloat() );
				Assert.Equal( "meter", rd.getString() );
			}
		}

		[Fact]
		public void genExceptionStopsTheServer()
		{
			using ( var od = new OD() )
			{
				// Written directly with request id 1, and no reply is read; the loop then polls up
				// to 100 times every 50 ms, about 5 s, for the module to stop.
				NetworkRequestPacket.createStringPacket( 1, "INF PRJ GenException`Project", -1 ).write( od.client_, od.log_ );
				for ( int i=0; i<100 && Module.isOperational(); i++ ) System.Threading.Thread.Sleep( 50 );
			}
			Assert.False( Module.isOperational() );
			// Restarted so the tests that follow still have a server.
			f_.onUI( () => Module.start() );
		}

		[Fact]
		public void treeListsLooseObjectsAndTypesPresent()
		{
			SeismicCollection sc = survey( "Tree survey" );
			f_.inSeismic( sp => sp.CreateWavelet( "Tree wavelet" ) );
			Wavelet w = f_.inTransaction( sc, () => sc.CreateWavelet( "Survey wavelet" ) );
			SeismicRoot sr = f_.onUI( () => SeismicRoot.Get( f_.project ) );
			// Two interpretation folders under the seismic root, each given one point set, all
			// created in one transaction on the root.
			InterpretationCollection[] ics = f_.inTransaction( sr, () => new[] { "Root A", "Root B" }.Select( nm =>
			{
				InterpretationCollection ic = sr.CreateInterpretationCollection( nm );
				ic.CreatePointSet( "Points of " + nm );
				return ic;
			} ).ToArray() );
			using ( var od = new OD() )
			{
				string tree = OD.ok( od.request( "INF ALL List`All" ) ).getString();
				// The tree opens with the project entry: an empty droid, the type Project, NONE,
				// then the project name.
				Assert.StartsWith( "`Project`NONE`" + f_.project.Name + "`", tree );
				// The survey entry ends with N, NONE, NONE, Y, 1 and is followed directly by its
				// one wavelet.
				Assert.Contains( sc.Droid + "`SeismicCollection`NONE`Tree survey`N`NONE`NONE`Y`1`" + w.Droid + "`Wavelet`", tree );
				Assert.Contains( "`Wavelet`NONE`Tree wavelet`", tree );
				foreach ( InterpretationCollection ic in ics )	// each with its own point set only
					Assert.Matches( ic.Droid + "`InterpretationCollection`[A-Z]*`" + ic.Name + "`N`NONE`NONE`Y`1`", tree );
				string[] types = OD.ok( od.request( "INF ALL TypePresent`All" ) ).getStringArr();
				// TypePresent lists the AllObjects entry together with each type found, here
				// including Wavelet.
				Assert.Contains( "AllObjects", types );
				Assert.Contains( "Wavelet", types );
			}
		}
	}
}
