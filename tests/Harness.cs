// Test harness: Petrel's part (the example host's start sequence on a UI thread) and OpendTect's part
// (a client that talks to the plug-in's server over TCP on the loopback with the plug-in's own packets).
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Xunit;

namespace galvoVan
{
	/// <summary>
	/// Test classes in this xUnit collection share one fixture, so one host and one port, and their
	/// tests run one after another.
	/// </summary>
	[CollectionDefinition( "Petrel" )]
	public class PetrelCollection : ICollectionFixture<PetrelFixture> { }

	public class PetrelFixture : IDisposable
	{
		internal readonly PetrelHost host_ = new PetrelHost();
		public Project project;

		public PetrelFixture()
		{
			// The project is loaded on an STA thread that then runs a message loop, so onUI can
			// hand work to it. The constructor waits until the load is done. IsBackground lets the
			// test process end even if quit never stops the loop.
			ManualResetEvent loaded = new ManualResetEvent( false );
			Thread ui = new Thread( () =>
			{
				project = host_.load( "Test project" );
				loaded.Set();
				Application.Run();
			} );
			ui.SetApartmentState( ApartmentState.STA );
			ui.IsBackground = true;
			ui.Start();
			loaded.WaitOne();
		}

		public void onUI( Action a ) { host_.onUI( a ); }
		public T onUI<T>( Func<T> f ) { return host_.onUI( f ); }

		// Runs make on the UI thread in a transaction that locked obj, as plug-ins and hosts change objects
		public T inTransaction<T>( object obj, Func<T> make )
		{
			return onUI( () =>
			{
				using ( ITransaction t = DataManager.NewTransaction() )
				{
					t.Lock( obj );
					T ret = make();
					t.Commit();
					return ret;
				}
			} );
		}

		public T inSeismic<T>( Func<SeismicProject,T> make )
		{
			SeismicProject sp = onUI( () => SeismicRoot.Get( project ).SeismicProject );
			return inTransaction( sp, () => make( sp ) );
		}

		public void Dispose() { host_.onUI( host_.quit ); }
	}

	// OpendTect's side of the connection
	internal class OD : IDisposable
	{
		internal readonly TcpClient client_;
		internal readonly MessageHandler log_ = new Quiet();
		internal int reqid_;
		internal readonly List<NetworkRequestPacket> received_ = new List<NetworkRequestPacket>();
		/// <summary>
		/// Ids are shared by every OD through this static, so receive can skip packets that answer
		/// an earlier request or another connection.
		/// </summary>
		static int lastreqid_ = 100;

		internal OD( bool handshake = true )
		{
			int before = connections();
			client_ = new TcpClient( "127.0.0.1", Communication.portNr() );
			client_.ReceiveTimeout = 30000;
			// Waits at most 500 x 10 ms = 5 s.
			for ( int i=0; i<500 && connections() <= before; i++ )	// until the plug-in has taken the connection
				Thread.Sleep( 10 );
			if ( handshake )
				Assert.Equal( "13", ok( request( "PRV1" ) ).getString() );
		}

		internal NetworkRequestPacket request( string req )
		{
			reqid_ = Interlocked.Increment( ref lastreqid_ );
			received_.Clear();
			Assert.True( NetworkRequestPacket.createStringPacket( reqid_, req, -1 ).write( client_, log_ ) );
			return receiveEnd();
		}

		internal void send( NetworkRequestPacket pkt )
		{
			pkt.id_ = reqid_;
			Assert.True( pkt.write( client_, log_ ) );
		}

		// The next packet for the current request; what comes late for an earlier one is passed over
		internal NetworkRequestPacket receive()
		{
			NetworkRequestPacket pkt = NetworkRequestPacket.createEmpty();
			do Assert.True( pkt.read( client_, log_ ), "no packet received" );
			while ( pkt.id_ != reqid_ );
			return pkt;
		}

		// The packet that ends the request; the ones before it stay in received_
		internal NetworkRequestPacket receiveEnd()
		{
			while ( true )
			{
				NetworkRequestPacket pkt = receive();
				// -4 ends a request that succeeded and -8 one that failed, with the message as
				// payload.
				if ( pkt.subid_ == -4 || pkt.subid_ == -8 )
					return pkt;
				received_.Add( pkt );
			}
		}

		internal static NetworkRequestPacket.Interpreter ok( NetworkRequestPacket pkt )
		{
			Assert.True( pkt.subid_ == -4, "request failed: " + (pkt.subid_ == -8 ? pkt.getPayloadAsString() : pkt.subid_.ToString()) );
			return new NetworkRequestPacket.Interpreter( pkt );
		}

		internal static string failed( NetworkRequestPacket pkt )
		{
			Assert.Equal( -8, pkt.subid_ );
			return pkt.getPayloadAsString();
		}

		// Closes, and waits until the plug-in has let go of this connection, as OpendTect's next one expects
		public void Dispose()
		{
			int before = connections();
			client_.Close();
			// With no connection counted before closing, there is nothing to wait for.
			for ( int i=0; i<500 && before > 0 && connections() >= before; i++ )
				Thread.Sleep( 10 );
		}

		static int connections()
		{
			PetrelAccesser pa = Module.petrelaccesser_;
			if ( pa == null ) return 0;
			// Read under the plug-in's own lock, because its network threads change this list.
			lock ( pa.workserverslock_ ) return pa.workservers_.Count;
		}

		internal class Quiet : MessageHandler
		{
			internal override void info( bool dbg, string msg, bool popup ) { }
			internal override void err( bool dbg, string msg, bool popup ) { Console.WriteLine( "OD: " + msg ); }
		}
	}
}
