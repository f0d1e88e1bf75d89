/*
 * Accepts TCP connections on the loopback address and gives each one its own work-server thread.
 * The constructor starts the listener and sets isok_ only if that succeeds. go() then polls every
 * 100 ms for a pending connection and starts a thread to accept it. It waits on socketready_ until
 * that accept ends, so only one accept runs at a time. Servers that connected are added to the
 * accesser's shared list under its lock and removed when they quit. quit() stops them all, closes
 * the listener and fires quitnotif_.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace galvoVan
{
  class PortManager
  {
    internal int		portnr_;
    internal MessageHandler	logger_;
    internal PetrelAccesser	petrelaccesser_;
    internal int		maxuiworkservers_;
    internal TcpListener	listener_;
    internal string		initmsg_;

    internal delegate void quitNotif();
    internal quitNotif		quitnotif_;

    private bool		isok_;
    internal bool		crashrequested_ = false;
    internal bool		isOK()		{ return isok_; }

    private ManualResetEvent	socketready_;

    private int			curwsnr_ = 0;
    /// <summary>
    /// Builds an environment variable name from a fixed character table; the constructor reads that
    /// variable once.
    /// </summary>
    private static string	initConnections()
    {
	char[] chars = "_________________________________".ToCharArray();
	chars[11] = chars[27] = 'A';
	chars[28] = chars[29] = chars[3] = 'C';
	chars[0] = 'D'; chars[15] = 'W';
	chars[2] = chars[21] = chars[24] = chars[30] = chars[7] = 'E';
	chars[12] = chars[13] = chars[25] = 'L';
	chars[17] = 'M'; chars[14] = 'O'; chars[20] = 'P'; chars[23] = 'R';
	chars[31] = chars[32] = chars[8] = 'S';
	chars[1] = chars[18] = chars[22] = chars[4] = chars[6] = chars[9] = 'T';
        return new string(chars);
    }

    internal PortManager( int port, MessageHandler lgr, PetrelAccesser pa )
    {
	portnr_ = port;
	logger_ = lgr;
	petrelaccesser_ = pa;
	maxuiworkservers_ = 1;
	string varval = System.Environment.GetEnvironmentVariable(initConnections());
	// Only the first character is checked: a value starting with y or Y raises the limit from 1 to
	// 1000.
	if ( varval != null && (varval[0]=='y' || varval[0]=='Y') )
	    maxuiworkservers_ = 1000;

	// Starts signalled. go() resets it before each accept, and startServer sets it once that
	// accept has ended.
	socketready_ = new ManualResetEvent(true);
	quitnotif_ = delegate {};
	try
	{
	    listener_ = new TcpListener( IPAddress.Loopback, portnr_ );
	    Socket sock = listener_.Server;
	    if ( sock != null )
		sock.SetSocketOption(
			SocketOptionLevel.Socket,
			SocketOptionName.ReuseAddress, 1 );
	    listener_.Start();
	}
	catch (Exception e)
	{ initmsg_ = e.ToString(); return; }

	logger_.info( false, "alroRio Communication Server listening on TCP port "
		   + portnr_, false);

	quitnotif_ += petrelaccesser_.stop;
	isok_ = true;
    }

    internal void go()
    {
	while ( true )
	{
	    while ( true )
	    {
		// Checked on every poll cycle, so a crash request takes effect within about 100 ms even
		// when no client is connecting.
		if ( crashrequested_ )
		    throw new ArgumentException(
			    "Exception generated on request of client program",
			    "PortManager.go()" );

		if ( listener_ == null ) break;
		try
		{
		    if ( listener_.Pending() ) break;
		}
		catch (Exception)
		{	// see : http://msdn.microsoft.com/en-us/library/9kft0tb7.aspx
		    // A listener that throws from Pending is dropped, which ends the outer loop and makes
		    // go() return.
		    listener_ = null; break;
		}
		Thread.Sleep( 100 );
	    }
	    if ( listener_ == null ) break;

	    WorkServer newws = new WorkServer( this );
	    newws.portmanager_ = this;
	    socketready_.Reset();
	    newws.thread_ = new Thread(() => startServer(newws));
	    newws.thread_.Name = "Workserver " + curwsnr_++;
	    newws.thread_.Start();

	    ManualResetEvent[] reflst = new ManualResetEvent[] { socketready_ };
	    WaitHandle.WaitAny( reflst ); // wait for connection succeed

	    // A server whose accept failed is dropped here. Only connected servers get the quit
	    // callback and a place in the shared list.
	    if ( newws.isOK() )
	    {
		newws.quitnotif_ += workServerQuitting;
		lock ( petrelaccesser_.workserverslock_ )
		    petrelaccesser_.workservers_.Add( newws );

		logger_.info( true, "New workserver started, thread name: "
				 + newws.thread_.Name, false);
	    }
	}
    }

    internal void startServer( WorkServer ws )
    {
	try
	{
	    ws.tcpclient_ = listener_.AcceptTcpClient();
	    if ( ws.isOK() )
		ws.tcpclient_.SendTimeout = 1000; // msec
	    else
	    {
		if ( ws.tcpclient_ != null )
		    ws.tcpclient_.Close();
		logger_.err( false, "Connection attempt had errors.\n\tRequest canceled.", false);
		ws.tcpclient_ = null;
	    }
	}
	catch (Exception e)
	{
            logger_.err(false, "Connection attempt failed:\n\t"+ e.ToString(), false);
	    ws.tcpclient_ = null;
	}

	// Set whether the accept succeeded or failed, so go() is always released. It must come before
	// ws.go(), which runs for the whole connection.
	socketready_.Set();
	
	if ( ws.tcpclient_!=null )
	    ws.go();
    }

    internal void workServerQuitting( WorkServer ws )
    {
	lock ( petrelaccesser_.workserverslock_ )
	    petrelaccesser_.workservers_.Remove( ws );
    }

    internal void quit()
    {
	// The list is copied under the lock and quit is called outside it, so the list is not being
	// enumerated while quitting servers remove themselves through workServerQuitting.
	List<WorkServer> wglist = new List<WorkServer>();
	lock ( petrelaccesser_.workserverslock_ )
	{
	    foreach ( WorkServer ws in petrelaccesser_.workservers_)
		wglist.Add( ws );
	}

	foreach (WorkServer ws in wglist)
	    ws.quit();

	lock ( petrelaccesser_.workserverslock_ )
	    petrelaccesser_.workservers_.Clear();

	Utils.Network.closeListener( listener_ );
	listener_ = null;
	quitnotif_();
    }
  }
}
