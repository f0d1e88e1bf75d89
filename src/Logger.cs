/*
 * Sends log and error text either to the console or to a file opened when the handler is built.
 * Debug messages get a marker prefix and errors get an error label. Each handler also keeps the
 * latest error text for the calling thread, which callers read back through lastErrMsg.
 */
using System.IO;
using System;

namespace galvoVan
{

abstract class MessageHandler
{
    /// <summary>
    /// ThreadLocal keeps one last-error value per thread, so work threads never overwrite each
    /// other's message; a thread that never set one reads null.
    /// </summary>
    private System.Threading.ThreadLocal<string> lasterrmsg_
	 = new System.Threading.ThreadLocal<string>();

    abstract internal void info( bool dbg, string msg, bool popup=false );
    abstract internal void err( bool dbg, string errmsg, bool popup=false );
    internal string lastErrMsg()	{ return lasterrmsg_.Value; }
    internal void setLastErrMsg( string msg )
			    { lasterrmsg_.Value = msg; }
}


class ConsoleMessageHandler : MessageHandler
{
    internal override void info( bool dbg, string msg, bool popup )
    {
	Console.WriteLine( (dbg?"[D] ":"") + msg );
    }
    internal override void err( bool dbg, string msg, bool popup )
    {
	Console.WriteLine( (dbg ? "[D] ERROR: " : "ERROR: ") + msg );
	setLastErrMsg( msg );
    }
}


class FileMessageHandler : MessageHandler
{
    internal StreamWriter wrr;

    internal FileMessageHandler( string fnm )
    {
	// If the file cannot be opened, wrr stays null and every later info or err call returns
	// without writing.
	try { wrr = new StreamWriter(fnm); }
	catch (Exception) { wrr = null; }
    }

    internal override void info( bool dbg, string msg, bool popup )
    {
	if ( wrr==null) return;
	try { wrr.WriteLine( (dbg?"[D] ":"") + msg ); wrr.Flush(); }
	catch (Exception) {}
    }

    internal override void err( bool dbg, string msg, bool popup )
    {
	// With no open writer this returns before setLastErrMsg, so the last error is left unchanged.
	if ( wrr==null) return;
	try
	{
	    wrr.WriteLine( (dbg ? "[D] ERROR: " : "ERROR: ") + msg );
	    wrr.Flush();
	}
	catch (Exception) {}
	setLastErrMsg( msg );
    }

}

} // namespace galvoVan
