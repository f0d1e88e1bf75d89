/*
 * Runs work servers and logging from a Windows Forms timer, so all of this work happens on the
 * Petrel UI thread. On each tick it copies the server list under its lock, runs one work block per
 * server, and then drains the queued log messages into PetrelLogger. If any server reports pending
 * work, the next tick comes after 1 ms instead of 50 ms. go starts the ticking, and stop ends the
 * loop and disposes the timer.
 */
namespace galvoVan {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using Slb.Ocean.Petrel.DomainObject.Well;
    using Slb.Ocean.Geometry;
    using Slb.Ocean.Core;

    class PetrelAccesser : IDisposable {
	private const int waittimebusy_ = 1;
	private const int waittimeidle_ = 50;

	internal bool		         keepgoing_;
	internal object		         workserverslock_ = new object();
	internal object		         loggerentrieslock_ = new object();
	internal List<WorkServer>        workservers_;
	/// <summary>
	/// Each entry is (is error, message, show as popup box).
	/// </summary>
	internal List<Tuple<bool,string,bool>>	loggerentries_;

	private System.Windows.Forms.Timer	timer_;

	internal PetrelAccesser() {
	    workservers_ = new List<WorkServer>();
	    loggerentries_ = new List<Tuple<bool,string,bool> >();
	    keepgoing_ = true;
	    timer_ = new System.Windows.Forms.Timer();
	}


	private void handleLoggerQueue() {
	    List<Tuple<bool,string,bool>> logentries;
	    lock( loggerentrieslock_ ) {
		// a popup's modal loop runs this again: take the entries before showing them
		logentries = new List<Tuple<bool,string,bool>>( loggerentries_ );
		loggerentries_.Clear();
	    }
	    foreach( Tuple<bool,string,bool> logentry in logentries ) {
		string str = logentry.Item2;
		if( String.IsNullOrWhiteSpace( str ) )
		    continue;

		bool err = logentry.Item1;
		bool popup = logentry.Item3;
		if( err ) {
		    if( popup )
			PetrelLogger.ErrorBox( str );
		    else
			PetrelLogger.Error( str );
		} else {
		    if( popup )
			PetrelLogger.InfoBox( str );
		    else
			PetrelLogger.Info( str );
		}
	    }
	}


	private void timerCB( Object sender, EventArgs eea ) {
	    if( !keepgoing_ ) 
		return;

	    int nritems = 0;
	    List<WorkServer> workserverscopy;
	    lock( workserverslock_ ) {
		// Working on a copy lets the shared list change under its lock while the servers run.
		workserverscopy = new List<WorkServer>(workservers_);
	    }

	    // Next line will move through the work servers.
	    // If the server has something to do, it will return > 0

	    foreach( WorkServer ws in workserverscopy ) {
		int wsretval = 0;
		try {
		    wsretval =  ws.doNextWorkBlock();
		} catch ( Exception e1 ) {
		    // A server that throws has its current work package disposed with the exception text
		    // and counts as idle, so one failure does not stop the other servers.
		    ws.disposeCurrentWP( e1.ToString() );
		    PetrelLogger.Info("alroRioPetrel:\n" + e1.ToString());
		    wsretval = 0;
		}
		nritems += wsretval;
	    }
	    handleLoggerQueue();   // only on Petrel UI thread
	    // stop may have run during this tick and already disposed the timer, so in that case the
	    // interval is left alone.
	    if( !keepgoing_ ) 
		return;


	    timer_.Interval = (nritems > 0) ?  waittimebusy_ : waittimeidle_;
	}



	internal void go() {
	    timer_.Tick += new EventHandler( timerCB );
	    timer_.Interval = waittimeidle_;
	    timer_.Start();
	}


	internal void stop() {
	    keepgoing_ = false;
	    Dispose();
	}


	public void Dispose() {
	    if( timer_ != null ) {
		timer_.Stop();
		timer_.Dispose();
	    }
	}


	/// <summary>
	/// Blank messages are dropped. The rest wait under the lock until the next tick shows them.
	/// </summary>
	internal void addLogMsg( bool err, string logmsg, bool popup ) {
	    if( String.IsNullOrWhiteSpace( logmsg ) )
		return;

	    Tuple<bool,string,bool> logentry = new Tuple<bool,string,bool>(err,logmsg,popup);
	    lock( loggerentrieslock_ ) {
		loggerentries_.Add( logentry );
	    }
	}


    } // end class

} //namespace
