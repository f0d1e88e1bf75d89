/*
 * Tests the plug-in module's start, stop and connection handling against the shared Petrel
 * fixture. Module calls and host commands run on the UI thread through f_.onUI. The test thread
 * then probes the server, either with a bare TCP connect on Communication.portNr() or with an OD
 * client that exchanges packets. Every test in the "Petrel" collection shares one fixture and one
 * server, so tests that stop or reconfigure the module start it again in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Slb.Ocean.Petrel;
using Xunit;

namespace galvoVan
{
	[Collection( "Petrel" )]
	public class ModuleTests
	{
		readonly PetrelFixture f_;
		public ModuleTests( PetrelFixture f ) { f_ = f; }

		/// <summary>
		/// True when a connection to the plug-in's port can be opened and closed at once; a refused
		/// connect throws SocketException, which counts as no server.
		/// </summary>
		static bool listening()
		{
			try { using ( new TcpClient( "127.0.0.1", Communication.portNr() ) ) return true; }
			catch ( SocketException ) { return false; }
		}

		[Fact]
		public void loadStartsServerRegistersCommandsAndLogs()
		{
			Assert.True( listening() );
			string[] ids = { "alroRio.CommServer.RunOD", "alroRio.CommServer.Settings", "alroRio.CommServer.Stop",
					 "alroRio.CommServer.Start", "alroRio.CommServer.RunML" };
			// Both sides are sorted, so the registered commands must be exactly these five ids in
			// any order.
			Assert.Equal( ids.OrderBy( s => s ), PetrelSystem.CommandManager.Commands.Keys.OrderBy( s => s ) );
			// Single fails unless exactly one configuration was registered, and every id must
			// appear quoted inside it.
			string config = PetrelSystem.ConfigurationService.Configurations.Single();
			Assert.All( ids, id => Assert.Contains( "\"" + id + "\"", config ) );

			string logged = null;
			Action<string> onlog = msg => { if ( msg.Contains( "listening on TCP port" ) ) logged = msg; };
			PetrelLogger.Logged += onlog;
			f_.onUI( () => { Module.stop(); Module.start(); } );
			// Polls up to 100 times 50 ms, about five seconds, for the restart's message; if none
			// comes, logged stays null and the Contains check below fails.
			for ( int i=0; i<100 && logged == null; i++ ) System.Threading.Thread.Sleep( 50 );
			PetrelLogger.Logged -= onlog;
			Assert.Contains( "[alroRio's Data Access for OpendTect]", logged );

			bool loggedduringpopup = false;	// a worker thread logs while a popup is up
			// While the popup's message is being logged, a task logs from another thread and must
			// finish within 2000 ms; if that call waited on the popup, Wait would time out and the
			// flag would stay false.
			onlog = msg => { if ( msg.StartsWith( "[ErrorBox] Popup" ) )
				loggedduringpopup = Task.Run( () => Module.petrelaccesser_.addLogMsg( false, "Worker", false ) ).Wait( 2000 ); };
			PetrelLogger.Logged += onlog;
			Module.petrelaccesser_.addLogMsg( true, "Popup", true );
			for ( int i=0; i<100 && !loggedduringpopup; i++ ) System.Threading.Thread.Sleep( 50 );
			PetrelLogger.Logged -= onlog;
			Assert.True( loggedduringpopup );
		}

		[Fact]
		public void debugLogGoesToFileAndDisintegrateFreesPort()
		{
			f_.onUI( () => { Module.logtofile_ = true; Module.stop(); Module.start(); } );
			try
			{
				// The newest Petrel_*.log in the temp folder counts as this run's file only if it
				// was written within the last minute and its name starts with today's date as
				// day-month-year.
				FileInfo log = new DirectoryInfo( Path.GetTempPath() ).GetFiles( "Petrel_*.log" )
					.OrderBy( fi => fi.LastWriteTime ).Last();
				Assert.True( DateTime.Now - log.LastWriteTime < TimeSpan.FromMinutes( 1 ) );
				Assert.StartsWith( "Petrel_" + DateTime.Now.ToString( "dd-MM-yyyy-" ), log.Name );
				// FileShare.ReadWrite lets the test read the file while the module still has it
				// open for writing.
				using ( var rd = new StreamReader( new FileStream( log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) )
					Assert.Contains( "listening on TCP port " + Communication.portNr(), rd.ReadToEnd() );
				// A fresh Module's Disintegrate must close the listener; the finally block turns
				// file logging off and starts the server again for the other tests.
				f_.onUI( () => new Module().Disintegrate() );
				Assert.False( listening() );
			}
			finally { f_.onUI( () => { Module.logtofile_ = false; Module.start(); } ); }
		}

		[Fact]
		public void stopAndStartCommandsFollowOperationalState()
		{
			// Start is refused while the server runs and Stop is refused once it has stopped; the
			// test ends with the server running again.
			Assert.Equal( "Command not available now: alroRio.CommServer.Start", f_.onUI( () => f_.host_.runCommand( "alroRio.CommServer.Start" ) ) );
			f_.onUI( () => f_.host_.runCommand( "alroRio.CommServer.Stop" ) );
			Assert.False( listening() );
			Assert.Equal( "Command not available now: alroRio.CommServer.Stop", f_.onUI( () => f_.host_.runCommand( "alroRio.CommServer.Stop" ) ) );
			f_.onUI( () => f_.host_.runCommand( "alroRio.CommServer.Start" ) );
			Assert.True( listening() );
		}

		[Fact]
		public void secondUIConnectionIsRefusedUnlessAllowed()
		{
			using ( var od = new OD() )
			using ( var od2 = new OD( false ) )
			{
				// od2 skips the handshake, and its own PRV1 is refused while od holds the
				// connection; od must still be served afterwards.
				Assert.StartsWith( "Other connection(s) active", OD.failed( od2.request( "PRV1" ) ) );
				OD.ok( od.request( "INF PRJ Name`Project" ) );
			}
			// With the variable set and the module restarted, both clients pass the handshake and
			// the second one can query the project.
			Environment.SetEnvironmentVariable( "DTECT_TEST_ALLOW_MT_PETREL_ACCESS", "y" );
			try
			{
				f_.onUI( () => { Module.stop(); Module.start(); } );
				using ( var od = new OD() )
				using ( var od2 = new OD() )
					Assert.Equal( f_.project.Name, OD.ok( od2.request( "INF PRJ Name`Project" ) ).getString() );
			}
			finally
			{
				Environment.SetEnvironmentVariable( "DTECT_TEST_ALLOW_MT_PETREL_ACCESS", null );
				f_.onUI( () => { Module.stop(); Module.start(); } );
			}
		}

		[Fact]
		public void connectionLeftByOpendTectIsClosedAndDropped()
		{
			PetrelAccesser pa = Module.petrelaccesser_;
			OD od = new OD();
			WorkServer ws;
			// The newest work server belongs to this client, since OD's constructor waited until
			// the count of connections rose.
			lock ( pa.workserverslock_ ) ws = pa.workservers_.Last();
			TcpClient server = ws.tcpclient_;
			// The UI thread stays blocked by this call for the whole close and Join, so the work
			// server thread must notice the lost connection and remove itself; Join waits up to
			// ten seconds.
			bool dropped = f_.onUI( () =>	// Petrel's UI thread is busy: the network thread finds the loss itself
			{
				od.client_.Close();
				ws.thread_.Join( 10000 );
				lock ( pa.workserverslock_ ) return !pa.workservers_.Contains( ws );
			} );
			Assert.True( dropped );
			// A closed TcpClient throws ObjectDisposedException from GetStream, which shows the
			// server closed its end.
			Assert.Throws<ObjectDisposedException>( () => server.GetStream() );
		}

		[Fact]
		public void requestWhoseHeaderArrivesInPiecesIsRead()
		{
			using ( var od = new OD() )
			{
				// Setting reqid_ to 7 lets receive() accept the answer, and updatePayloadSize
				// fills the size into buf_ before its bytes are sent by hand.
				NetworkRequestPacket pkt = NetworkRequestPacket.createStringPacket( od.reqid_ = 7, "INF PRJ Name`Project", -1 );
				pkt.updatePayloadSize();
				od.client_.ReceiveTimeout = 5000;
				NetworkStream stream = od.client_.GetStream();
				// Four bytes, a 300 ms pause, then the rest, so the server's first read gets only
				// part of the header; the 5000 ms timeout makes a hang fail sooner than OD's 30 s.
				stream.Write( pkt.buf_, 0, 4 );
				System.Threading.Thread.Sleep( 300 );
				stream.Write( pkt.buf_, 4, pkt.buf_.Length - 4 );
				Assert.Equal( f_.project.Name, OD.ok( od.receiveEnd() ).getString() );
			}
		}

		[Fact]
		public void unknownRequestsFail()
		{
			using ( var od = new OD() )
			{
				// Each request breaks one part: an unknown first word, an unknown second word, ACT
				// where PRJ takes INF, and an unknown name before the backquote; each must end
				// with the failure packet.
				OD.failed( od.request( "XYZ PRJ Name`Project" ) );
				OD.failed( od.request( "INF XYZ Name`Project" ) );
				OD.failed( od.request( "ACT PRJ Name`Project" ) );
				OD.failed( od.request( "INF PRJ Nonsense`Project" ) );
			}
		}
	}
}
