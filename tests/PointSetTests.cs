/*
 * Drives the point-set requests the way OpendTect would: write opens a WRI PTS Data request,
 * requires an acknowledgement with sub-id -2, then sends a count and the x, y and z columns in a
 * second packet. check lists, describes and reads a set back, and only picks the single set of the
 * asked kind from a folder. The theory writes the same three points into four destinations; the
 * fact checks that bad data and a wrong object type are each refused with a single reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Xunit;
using Filler = galvoVan.NetworkRequestPacket.SimpleFiller;

namespace galvoVan
{
	/// <summary>
	/// Tests in the Petrel collection run one after another and share one PetrelFixture.
	/// </summary>
	[Collection( "Petrel" )]
	public class PointSetTests
	{
		readonly PetrelFixture f_;
		public PointSetTests( PetrelFixture f ) { f_ = f; }

		/// <summary>
		/// Three points, (10,1,100), (20,2,200) and (30,3,300), kept as columns in the order they
		/// are sent and read.
		/// </summary>
		static readonly double[] xs_ = { 10, 20, 30 }, ys_ = { 1, 2, 3 }, zs_ = { 100, 200, 300 };

		// Writes the points as OpendTect does; the reply names the parent
		static void write( OD od, string args )
		{
			NetworkRequestPacket ack = Exchange.begin( od, "WRI PTS Data`" + args );
			Assert.True( ack.subid_ == -2, ack.getPayloadAsString() );
			OD.ok( Exchange.next( od, new Filler().add( 3 ).add( xs_ ).add( ys_ ).add( zs_ ), true ) );
		}

		// The set is listed, described and read back point for point
		static void check( OD od, string type, IIdentifiable set, Utils.ZDomain.Type zdom )
		{
			Assert.Contains( set.Droid.ToString(), Exchange.tree( od, "INF PTS List`" + type ) );
			var rd = OD.ok( od.request( "INF PTS Info`" + type + "`" + set.Droid ) );
			// Info answers the z domain as an int, followed by 1; the T or D given at write time
			// decides that domain.
			Assert.Equal( new[] { (int)zdom, 1 }, new[] { rd.getInt(), rd.getInt() } );
			rd = OD.ok( od.request( "REA PTS Data`" + type + "`" + set.Droid + "`0" ) );
			Assert.Equal( 3, rd.getInt() );
			// Data comes back column by column: the count, then all x, all y and all z.
			foreach ( double[] vals in new[] { xs_, ys_, zs_ } )
				Assert.Equal( vals, Enumerable.Range( 0, 3 ).Select( i => rd.getDouble() ) );
		}

		/// <summary>
		/// Single throws unless the folder holds exactly one set of that kind, so a second set in
		/// the same place fails the test.
		/// </summary>
		static IIdentifiable only( string type, IEnumerable<PointSet> pts, IEnumerable<PolylineSet> plss )
		{ return type == "PointSet" ? (IIdentifiable)pts.Single() : plss.Single(); }

		[Theory]
		[InlineData( "PointSet" )]
		[InlineData( "PolylineSet" )]
		public void setsAreWrittenInEachPlaceListedDescribedAndRead( string type )
		{
			InterpretationCollection ic = Exchange.interpretations( f_, type + "s" );
			var places = f_.inSeismic( sp => Tuple.Create( sp, sp.CreateSurveyCollection( type + " survey" ) ) );
			SeismicProject sp_ = places.Item1; SurveyCollection survey = places.Item2;
			using ( var od = new OD() )
			{
				// After the kind come the parent droid, the name, T or D for the z domain, an
				// optional sub-folder name and the parent's type.
				write( od, type + "`" + ic.Droid + "`In interpretation`T``InterpretationCollection" );
				write( od, type + "`" + survey.Droid + "`In survey`D`Sub`SurveyCollection" );
				write( od, type + "`" + sp_.Droid + "`In project`T``SeismicProject" );
				write( od, type + "`" + ic.Droid + "`In sub-folder`T`Sub B`InterpretationCollection" );
				IIdentifiable[] sets = f_.onUI( () =>
				{
					SurveyCollection sub = survey.SurveyCollections.Single( c => c.Name == "Sub" );
					// A set written straight to the seismic project lands in a survey folder named
					// PointSet, for polyline sets as well.
					SurveyCollection dflt = sp_.SurveyCollections.Single( c => c.Name == "PointSet" );
					InterpretationCollection subb = ic.InterpretationCollections.Single( c => c.Name == "Sub B" );
					return new[] { only( type, ic.PointSets, ic.PolylineSets ), only( type, sub.PointSets, sub.PolylineSets ),
						       only( type, dflt.PointSets, dflt.PolylineSets ), only( type, subb.PointSets, subb.PolylineSets ) };
				} );
				Assert.Equal( new[] { "In interpretation", "In survey", "In project", "In sub-folder" }, sets.Select( s => Utils.getNameFor( s ) ) );
				check( od, type, sets[0], Utils.ZDomain.Type.TIME );
				check( od, type, sets[1], Utils.ZDomain.Type.DEPTH );
				check( od, type, sets[2], Utils.ZDomain.Type.TIME );
				// The set in Sub B is checked through the list tree instead: the folder name, four
				// more fields, 1, then the set's droid.
				Assert.Matches( "`Sub B`([^`]*`){4}1`" + sets[3].Droid + "`", Exchange.tree( od, "INF PTS List`" + type ) );
			}
		}

		[Fact]
		public void invalidPointDataIsRefused()
		{
			InterpretationCollection ic = Exchange.interpretations( f_, "Refused" );
			using ( var od = new OD() )
			{
				Assert.Equal( -2, Exchange.begin( od, "WRI PTS Data`PointSet`" + ic.Droid + "`Bad`T``InterpretationCollection" ).subid_ );
				// The header claims 5 points while each column holds only 2 values.
				var bad = new Filler().add( 5 ).add( new double[2] ).add( new double[2] ).add( new double[2] );
				Assert.Contains( "Invalid point data received", OD.failed( Exchange.next( od, bad, true ) ) );
				Assert.Empty( f_.onUI( () => ic.PointSets.ToList() ) );

				Assert.Contains( "not a PointSet", OD.failed( od.request( "INF PTS Info`PointSet`" + ic.Droid ) ) );
				// Leaves time for any second reply to arrive before the socket is checked.
				System.Threading.Thread.Sleep( 300 );
				Assert.Equal( 0, od.client_.Available );	// the failure is the only reply
			}
		}
	}
}
