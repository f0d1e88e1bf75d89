/*
 * Defines a binary packet format for exchanging requests over a TCP connection, with helpers to
 * build, send, receive and decode packets. Each packet is a 10-byte header (payload size, request
 * id, sub-id) followed by a payload, and the sub-id marks the begin, continuation, successful end
 * or failed end of a request. A sender builds a payload in one of two ways: SimpleFiller stacks
 * typed pieces, and RawFiller writes at explicit offsets into a pre-sized packet. The sender then
 * calls write; a receiver calls read and walks the payload in order with Interpreter. Values use
 * BitConverter's host byte order, and strings are a 4-byte length followed by ASCII bytes.
 */
namespace galvoVan
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Collections.Generic;

    using static galvoVan.Utils;

    /// <summary>
    /// A packet owns one byte array, buf_, holding header and payload together; the header
    /// properties read and write buf_ in place, so the array must exist before they are used.
    /// </summary>
    internal class NetworkRequestPacket
    {
	internal const short protocol_version = 13;

	/// <summary>
	/// Header layout: bytes 0-3 hold the payload size, 4-7 the request id and 8-9 the sub-id, so
	/// the payload starts at byte 10.
	/// </summary>
	internal const int header_nrbytes = 10;
	/// <summary>
	/// Largest payload size read will accept: 1024^3 bytes, checked before anything is allocated.
	/// </summary>
	internal const int maxreceive_nrbytes = 1024*1024*1024;
	internal const int payloadnrbytes_offset = 0;
	internal const int id_offset = 4;
	internal const int subid_offset = 8;

	internal const short begin_subid = -1;		// reference: begin; id is request id (to be expected in replies)
	/// <summary>
	/// Sub-id for a packet in the middle of a request; it is the default for every factory and
	/// constructor that takes a sub-id.
	/// </summary>
	internal const short moretodo_subid = -2;
	internal const short end_success_subid = -4;	// OK, reply parsed OK; id is request id; reason for querying OD side
	internal const short end_error_subid = -8;	// failure

	/// <summary>
	/// Whole wire image, header first; read replaces it with a new array sized from the incoming
	/// header.
	/// </summary>
	internal byte[]		buf_;

	/// <summary>
	/// Header accessors decode and encode straight in buf_ with BitConverter, so they follow the
	/// host byte order.
	/// </summary>
	internal int		id_
			    {
				get { return BitConverter.ToInt32( buf_, id_offset ); }
				set { Buffer.BlockCopy( BitConverter.GetBytes(value), 0,
							buf_, id_offset, 4 ); }
			    }
	internal short		subid_
			    {
				get { return BitConverter.ToInt16( buf_, subid_offset ); }
				set { Buffer.BlockCopy( BitConverter.GetBytes(value), 0,
							buf_, subid_offset, 2 ); }
			    }
	/// <summary>
	/// The size field is set only through updatePayloadSize, which derives it from the array
	/// length.
	/// </summary>
	internal int		payloadsize_
			    {
				get { return BitConverter.ToInt32( buf_, payloadnrbytes_offset ); }
				private set { Buffer.BlockCopy( BitConverter.GetBytes(value), 0,
							    buf_, payloadnrbytes_offset, 4 ); }
			    }
	/// <summary>
	/// True only for the success end marker; an error end packet (end_error_subid) does not count.
	/// </summary>
	internal bool isLast() { return subid_ == end_success_subid; }

	/// <summary>
	/// Header-only packet whose request id is 0.
	/// </summary>
	internal static NetworkRequestPacket createEmpty(short subid=moretodo_subid)
	{ return new NetworkRequestPacket( subid ); }

	/// <summary>
	/// Begin packets carry no payload; the id is the request id that replies are expected to carry.
	/// </summary>
	internal static NetworkRequestPacket createStartPacket( int reqid )
	{ return new NetworkRequestPacket( reqid, true ); }

	// empty string can be sent as "" or null
	internal static NetworkRequestPacket createEndPacket( int reqid, string msg )
	{
	    // With a null message the packet stays header-only, with payload size 0; an empty string
	    // instead gets a 4-byte zero length, making the payload 4 bytes.
	    NetworkRequestPacket pkt = new NetworkRequestPacket( reqid, false );
	    if ( msg != null )
		pkt.setPayload( msg );
	    return pkt;
	}

	internal static NetworkRequestPacket createErrorEndPacket( int reqid, string errmsg )
	{
	    // A null, empty or whitespace-only message is replaced, so an error end packet always
	    // carries some text.
	    if ( string.IsNullOrWhiteSpace(errmsg) )
		errmsg = "Network error occurred";

	    return new NetworkRequestPacket( reqid, errmsg, end_error_subid );
	}

	internal static NetworkRequestPacket createBinaryPacket( int reqid, byte[] bytes, short subid=moretodo_subid )
	{ return new NetworkRequestPacket( reqid, bytes, subid ); }

	internal static NetworkRequestPacket createStringPacket( int reqid, string str, short subid=moretodo_subid )
	{ return new NetworkRequestPacket( reqid, str, subid ); }

	internal static NetworkRequestPacket createDirectAccessPacket( int reqid, int payloadnrbytes, short subid=moretodo_subid )
	{ return new NetworkRequestPacket( reqid, payloadnrbytes, subid ); }


	private NetworkRequestPacket( short subid=moretodo_subid )
	{ initHeader( 0, subid ); }

	private NetworkRequestPacket( int reqid, bool isstart )
	{ initHeader( reqid, isstart ? begin_subid : end_success_subid ); }

	/// <summary>
	/// String payloads get a 4-byte length prefix ahead of the ASCII bytes.
	/// </summary>
	private NetworkRequestPacket( int reqid, string str, short subid=moretodo_subid )
	{
	    // setBufData must run first: initHeader allocates only when buf_ is null, and it then
	    // writes the header into the array that already holds the payload.
	    setBufData( System.Text.Encoding.ASCII.GetBytes(str), true );
	    initHeader( reqid, subid );
	}

	private NetworkRequestPacket( int reqid, byte[] bytes, short subid=moretodo_subid )
	{
	    setBufData( bytes, false );
	    initHeader( reqid, subid );
	}

	/// <summary>
	/// Allocates the header plus payloadnrbytes zeroed bytes, for fillers that write into buf_
	/// directly.
	/// </summary>
	private NetworkRequestPacket( int reqid, int payloadnrbytes, short subid=moretodo_subid )
	{
	    buf_ = new byte[payloadnrbytes+header_nrbytes];
	    initHeader( reqid, subid );
	}

	/// <summary>
	/// Creates a header-only array when no payload was set, then writes id and sub-id and
	/// recomputes the size field from the array length.
	/// </summary>
	private void initHeader( int id, short subid )
	{
	    if ( buf_ == null )
		buf_ = new byte[header_nrbytes];

	    id_ = id;
	    subid_ = subid;
	    updatePayloadSize();
	}

	// for strings, the first 4 bytes is the string lenght. Thus such packets create the impression
	// they are 'one step longer'
	protected void setBufData( byte[] bytes, bool isstring )
	{
	    // Size example: a 3-character string gives 10 header + 4 length + 3 text = 17 bytes,
	    // payload size 7; a null byte array gives just the 10-byte header.
	    int bytnr = bytes == null ? 0 : bytes.Length;
	    int totalsz = bytnr + header_nrbytes;
	    int strmodnr = isstring ? 4 : 0; // for string length for client
	    totalsz += strmodnr;
	    // A new array is made only when the size changes, and the old header bytes are copied into
	    // it so id and sub-id survive.
	    if ( buf_ == null || buf_.Length != totalsz )
	    {
		byte[] newbuf = buf_;
		buf_ = new byte[ totalsz ];
		if ( newbuf != null )
		    Buffer.BlockCopy( newbuf, 0, buf_, 0, header_nrbytes );
	    }

	    // With no input bytes nothing is copied, not even the string length prefix.
	    if ( bytnr > 0 )
	    {
		if ( isstring )
		    Buffer.BlockCopy( /*src*/BitConverter.GetBytes(bytnr), 0,
				      /*dest*/buf_, header_nrbytes, 4 );

		Buffer.BlockCopy( /*src*/bytes, 0, /*dest*/buf_, strmodnr+header_nrbytes, bytnr );
	    }
	    updatePayloadSize();
	}

	internal byte[] getPayload()
	{
	    // Returns a copy of everything after the header (length prefix included for string
	    // packets), or null when the payload is empty.
	    int nrbytes = buf_.Length - header_nrbytes;
	    if ( nrbytes < 1 )
		return null;

	    byte[] raw = new byte[nrbytes];
	    Buffer.BlockCopy( buf_, header_nrbytes, raw, 0, nrbytes );
	    return raw;
	}

	internal string getPayloadAsString()
	{
	    // Reads a 4-byte length at the payload start and then that many ASCII bytes, so the packet
	    // must have been built as a string packet.
	    string str;
	    getFromBuf( buf_, header_nrbytes, out str );
	    return str;
	}

	internal void setPayload( byte[] bytes )
	{ setBufData( bytes, false ); }

	internal void setPayload( string str )
	{
	    // Sized for the 4-byte length plus one byte per character; this path leaves the size field
	    // alone, and write recomputes it before sending.
	    int newbufsz =  header_nrbytes + 4 + ( string.IsNullOrEmpty(str) ? 0 : str.Length );
	    if ( buf_.Length != newbufsz )
	    {
		byte[] oldbuf = buf_;
		buf_ = new byte[newbufsz];
		// Only the header is carried into the resized array; putInBuf then writes the length and
		// the text.
		Buffer.BlockCopy( oldbuf, 0, buf_, 0, header_nrbytes );
	    }

	    putInBuf( buf_, str, header_nrbytes );
	}

	internal void updatePayloadSize()
	{ payloadsize_ = buf_.Length - header_nrbytes; }

	//////////////////////////////////////////////////
	// I/O functions

	internal static bool dbglogging_ = true;

	/// <summary>
	/// Builds a line of the form '-&lt;ms of day&gt;&lt;oper&gt; sz=&lt;total bytes&gt;
	/// ID=&lt;id&gt;', adds a tag for begin, end or failure packets, and logs it as a debug
	/// message.
	/// </summary>
	internal void logTraffic( MessageHandler logger, string oper )
	{
	    string begenddesc = "";
	    if ( subid_ == begin_subid )
		begenddesc = " [begin]";
	    else if ( subid_ == end_success_subid )
		begenddesc = " [end]";
	    else if ( subid_ == end_error_subid )
		begenddesc = " [FAILURE]";

	    string dbgmsg = "-";
	    dbgmsg += TimeInfo.milliSeconds;
	    dbgmsg += oper;
	    dbgmsg += " sz=" + buf_.Length;
	    dbgmsg += " ID=" + id_;
	    dbgmsg += begenddesc;
	    logger.info( true, dbgmsg, false );
	}

	internal bool write( TcpClient client, MessageHandler logger )
	{
	    // Returns false without sending when the client is disconnected, buf_ is missing or the
	    // stream cannot write; an exception from Write is logged and also gives false.
	    if ( !client.Connected ) return false;

	    if ( buf_ == null )
	    {
		logger.err( true, "TcpPacket.write: Attempt to write unallocated buf_", false );
		return false;
	    }

	    NetworkStream stream = client.GetStream();
	    if ( stream == null || !stream.CanWrite )
	    {
		logger.err( false, "Stream unavailable for packet write. TcpClient may have gone down.", false );
		return false;
	    }

	    try
	    {
		// The size field is refreshed first so that a payload replaced through setPayload(string)
		// is described correctly.
		updatePayloadSize();
		stream.Write( buf_, 0, buf_.Length );
	    }
	    catch ( Exception e )
	    {
		logger.err( false, e.ToString(), false );
		return false;
	    }

	    // Traffic is logged only after a successful write.
	    if ( dbglogging_ )
		logTraffic( logger, "Wrote" );

	    return true;
	}

	internal bool read( TcpClient client, MessageHandler logger )
	{
	    if ( !client.Connected ) return false;

	    // The header goes into its own array first, because the payload size it holds decides how
	    // large buf_ must be.
	    byte[] payloadszbuf = new byte[header_nrbytes];
	    NetworkStream stream = client.GetStream();
	    try
	    {
		int nrhdrbytes = 0;
		// Stream.Read may return fewer bytes than asked, so the loop repeats until all 10 header
		// bytes are in; a return of 0 or less ends the read with false.
		while ( nrhdrbytes < header_nrbytes )
		{
		    int nrbytesread = stream.Read( payloadszbuf, nrhdrbytes, header_nrbytes - nrhdrbytes );
		    if ( nrbytesread <= 0 )
		    {
			logger.err( false, "Stream unavailable during packet header read. TcpClient may have gone down.", false );
			return false;
		    }
		    nrhdrbytes += nrbytesread;
		}
	    }
	    catch ( Exception e )
	    {
		logger.err( false, "Cannot read packet header:\n" + e.ToString(), false );
		return false;
	    }
	    int payloadsz = BitConverter.ToInt32( payloadszbuf, payloadnrbytes_offset );
	    // A zero or negative size is treated as an empty payload; sizes above maxreceive_nrbytes
	    // are rejected before allocation.
	    if ( payloadsz <= 0 )
		payloadsz = 0;
	    else if ( payloadsz > maxreceive_nrbytes )
	    {
		logger.err( true, "Oversized packet found: " + payloadsz + " bytes", false );
		return false;
	    }

	    try
	    {
		buf_ = new byte[ payloadsz + header_nrbytes ];
		int remaining = payloadsz;
		while ( remaining > 0 )
		{
		    if ( !stream.CanRead )
		    {
			logger.err( false, "Stream unavailable during packet read. TcpClient may have gone down.", false );
			return false;
		    }

		    // Offset of the next free byte: with payloadsz 100 and 60 bytes still to come, reading
		    // resumes at 10 + 100 - 60 = 50.
		    int bufidx = header_nrbytes + payloadsz - remaining;
		    int nrbytesread = stream.Read( buf_, bufidx, remaining );
		    if ( nrbytesread <= 0 )
		    {
			logger.err( false, "Stream unavailable during packet read. TcpClient may have gone down.", false );
			return false;
		    }
		    remaining -= nrbytesread;
		}
		// The saved header is copied into the new array only after the whole payload has arrived.
		Buffer.BlockCopy( payloadszbuf, 0, buf_, 0, header_nrbytes );
	    }
	    catch ( Exception e )
	    {
		logger.err( false, "Cannot read packet:" + e.ToString(), false );
		return false;
	    }

	    if ( dbglogging_ )
		logTraffic( logger, "Read" );

	    return true;
	}


	//////////////////////////////////////////////////

	////////////////////////////////////////////////////////////////
	//
	// Tried and tested - leave it as is.
	// Be sure to make changes in corresponding C++ code too
	//
	////////////////////////////////////////////////////////////////

	internal abstract class Filler
	{
	    /// <summary>
	    /// Produces a finished packet stamped with the given request id.
	    /// </summary>
	    internal abstract NetworkRequestPacket get( int reqid );
	}

	/// <summary>
	/// Collects typed values as separate Piece buffers and keeps a running byte total; get
	/// concatenates the pieces after the header in the order they were added.
	/// </summary>
	internal class SimpleFiller : Filler
	{
	    /// <summary>
	    /// Serialised form of one value: ints and bools as 4 bytes (bools as 0 or 1), floats as 4,
	    /// doubles as 8, strings as a length plus ASCII; array constructors put an element count
	    /// first when withsz is true.
	    /// </summary>
	    internal class Piece
	    {
		internal byte[] buf_;

		internal Piece( bool val )		{ buf_ = new byte[ nrBytesInBuf(1) ];
						  putInBuf( buf_, val ? 1 : 0, 0 ); }
		internal Piece( int val )		{ buf_ = new byte[ nrBytesInBuf(val) ];
						  putInBuf( buf_, val, 0 ); }
		internal Piece( float val )		{ buf_ = new byte[ nrBytesInBuf(val) ];
						  putInBuf( buf_, val, 0 ); }
		internal Piece( double val )		{ buf_ = new byte[ nrBytesInBuf(val) ];
						  putInBuf( buf_, val, 0 ); }
		internal Piece( string val )		{ buf_ = new byte[ nrBytesInBuf(val) ];
						  putInBuf( buf_, val, 0 ); }

		internal Piece( int[] val, bool withsz=true )
					    { int bufpos = prepBuf(nrBytesInBuf(val),withsz,val.Length);
					      putInBuf( buf_, val, bufpos ); }
		internal Piece( float[] val, bool withsz=true )
					    { int bufpos = prepBuf(nrBytesInBuf(val),withsz,val.Length);
					      putInBuf( buf_, val, bufpos ); }
		internal Piece( double[] val, bool withsz=true )
					    { int bufpos = prepBuf(nrBytesInBuf(val),withsz,val.Length);
					      putInBuf( buf_, val, bufpos ); }
		/// <summary>
		/// For {'ab','c'} the strings take (4+2) + (4+1) = 11 bytes, plus the 4-byte count, 15 in
		/// all.
		/// </summary>
		internal Piece( string[] val, bool withsz=true )
					    { int bufpos = prepBuf(nrBytesInBuf(val),withsz,val.Length);
					      putInBuf( buf_, val, bufpos ); }

		/// <summary>
		/// Allocates sz bytes, plus 4 for the count when withsz is set, writes the count and
		/// returns where the elements start; int[3] with a count gives 4 + 12 = 16 bytes, elements
		/// from offset 4.
		/// </summary>
		private int prepBuf( int sz, bool withsz, int nrelems )
		{
		    int bufstrt = 0;
		    int newbufsz = sz;
		    if ( withsz ) { bufstrt = 4; newbufsz += bufstrt; }
		    buf_ = new byte[ newbufsz ];
		    if ( withsz ) putInBuf( buf_, nrelems, 0 );

		    return bufstrt;
		}
	    }

	    internal SimpleFiller()
	    {
		totsz_ = 0;
		pieces_ = new List<Piece>();
	    }

	    /// <summary>
	    /// Only names starting with '!' change, and then every '!' becomes '_': '!a!b' turns into
	    /// '_a_b', while 'a!b' stays as it is.
	    /// </summary>
	    internal string modifyName(string str)
	    {
		string ret = str;
		if ( str.StartsWith("!") )
		    ret = str.Replace("!","_");

		return ret;
	    }

	    internal SimpleFiller add( bool b )	{ return add(new Piece(b)); }
	    internal SimpleFiller add( int i )	{ return add(new Piece(i)); }
	    internal SimpleFiller add( float f ){ return add(new Piece(f)); }
	    internal SimpleFiller add( double d ){ return add(new Piece(d)); }
	    /// <summary>
	    /// Strings pass through modifyName unless modstr is false.
	    /// </summary>
	    internal SimpleFiller add( string s, bool modstr=true )
				    { if ( modstr )
					return add(new Piece(modifyName(s)));
				      else
					return add(new Piece(s));
				    }

	    internal SimpleFiller add( int[] iarr )
				    { return add(new Piece(iarr,true)); }
	    internal SimpleFiller add( float[] farr )
				    { return add(new Piece(farr,true)); }
	    internal SimpleFiller add( double[] darr )
				    { return add(new Piece(darr,true)); }
	    internal SimpleFiller add( string[] sarr )
				    { return add(new Piece(sarr,true)); }

	    /// <summary>
	    /// Every add overload ends here and returns the filler, so calls can be chained.
	    /// </summary>
	    internal SimpleFiller add( Piece p )
	    {
		pieces_.Add( p );
		totsz_ += p.buf_.Length;
		return this;
	    }

	    internal override NetworkRequestPacket get( int reqid )
	    {
		// totsz_ equals the sum of all piece lengths, so the pieces fill the payload exactly; the
		// packet keeps the default moretodo sub-id.
		NetworkRequestPacket ret = NetworkRequestPacket.createDirectAccessPacket( reqid, totsz_ );
		int bufpos = header_nrbytes;
		foreach ( Piece p in pieces_ )
		{
		    Buffer.BlockCopy( p.buf_, 0, ret.buf_, bufpos, p.buf_.Length );
		    bufpos += p.buf_.Length; // byte array 
		}
		return ret;
	    }

	    internal List<Piece>	pieces_;
	    int				totsz_;
	}

	/// <summary>
	/// Writes values at caller-managed offsets into one packet allocated up front with pktsz
	/// payload bytes; the caller must size it to fit everything that will be written.
	/// </summary>
	internal class RawFiller : Filler
	{
	    internal RawFiller( int pktsz )
	    { pkt_ = NetworkRequestPacket.createDirectAccessPacket( 0, pktsz ); }

	    /// <summary>
	    /// First writable offset, just past the header; pass it as the starting bnr.
	    /// </summary>
	    internal int startPos() // or length if you wish
	    { return header_nrbytes; }

	    /// <summary>
	    /// Each putAt writes at bnr and advances it by the value's size, so passing the same
	    /// variable to chained calls lays values out back to back; unlike SimpleFiller, arrays get
	    /// no element count.
	    /// </summary>
	    internal RawFiller putAt( ref int bnr, bool val ) { initInt ( ref bnr, val? 1: 0 ); return this; }
	    internal RawFiller putAt( ref int bnr, int val )  { initInt ( ref bnr, val ); return this; }
	    internal RawFiller putAt( ref int bnr, float val ){ putInBuf( pkt_.buf_, val, bnr );
								bnr += sizeFor(val);
								return this; }
	    internal RawFiller putAt( ref int bnr, double val ){ putInBuf( pkt_.buf_, val, bnr );
								bnr += sizeFor(val);
								return this; }
	    internal RawFiller putAt( ref int bnr, string val ){ putInBuf( pkt_.buf_, val, bnr );
								bnr += sizeFor(val);
								return this; }

	    internal RawFiller putAt( ref int bnr, int[] arr ){  putInBuf( pkt_.buf_, arr, bnr );
								 bnr += sizeFor(arr);
								 return this; }
	    internal RawFiller putAt( ref int bnr, float[] arr ){  putInBuf( pkt_.buf_, arr, bnr );
								   bnr += sizeFor(arr);
								   return this; }
	    internal RawFiller putAt( ref int bnr, double[] arr ){  putInBuf( pkt_.buf_, arr, bnr );
								    bnr += sizeFor(arr);
								    return this; }
	    internal RawFiller putAt( ref int bnr, string[] arr ){  putInBuf( pkt_.buf_, arr, bnr );
								    bnr += sizeFor(arr);
								    return this; }

	    /// <summary>
	    /// Byte sizes matching what putAt writes: bools are stored as 4-byte ints, and strings take
	    /// 4 plus their length.
	    /// </summary>
	    internal static int	sizeFor( bool v )	{ return 4; }
	    internal static int	sizeFor( int v )	{ return 4; }
	    internal static int	sizeFor( float v )	{ return 4; }
	    internal static int	sizeFor( double v )	{ return 8; }
	    internal static int	sizeFor( string v )	{ return nrBytesInBuf(v); }
	    internal static int	sizeFor( int[] v )	{ return v==null ? 0 : v.Length * 4; }
	    internal static int	sizeFor( float[] v )	{ return v==null ? 0 : v.Length * 4; }
	    internal static int	sizeFor( double[] v )	{ return v==null ? 0 : v.Length * 8; }
	    internal static int	sizeFor( string[] v )	{ return nrBytesInBuf(v); }

	    /// <summary>
	    /// Stamps the request id on the one packet and returns that same object on every call.
	    /// </summary>
	    internal override NetworkRequestPacket get( int reqid )
	    { pkt_.id_ = reqid; return pkt_; }

	    private void initInt( ref int bnr, int val ) { putInBuf(pkt_.buf_,val,bnr); bnr += sizeFor(val); }

	    internal NetworkRequestPacket	pkt_;
	}

	/// <summary>
	/// Reads values back in the order they were written, starting right after the header; curpos_
	/// advances by each value's size.
	/// </summary>
	internal class Interpreter
	{
	    internal int			curpos_;
	    internal NetworkRequestPacket	pkt_;

	    internal Interpreter( NetworkRequestPacket p )
					{ pkt_=p; curpos_ = header_nrbytes; }

	    internal bool   getBool()	{ return getInt() != 0; }
	    internal int    getInt()
			    { int val = BitConverter.ToInt32( pkt_.buf_, curpos_ ); curpos_ += 4;
			      return val; }
	    internal float  getFloat()
			    { float val = BitConverter.ToSingle( pkt_.buf_, curpos_ ); curpos_ += 4;
			      return val; }
	    internal double getDouble()
			    { double val = BitConverter.ToDouble( pkt_.buf_, curpos_ ); curpos_ += 8;
			      return val; }
	    internal string getString()
			    { int sz = getInt();
			      string str = System.Text.Encoding.ASCII.GetString( pkt_.buf_, curpos_, sz );
			      curpos_ += sz; return str; }

	    internal int[] getIntArr()
			    { int nrelems = getInt();
			      int szcount = curpos_ + (nrelems*4);
			      // If the declared count would run past the end of the buffer, an empty array is
			      // returned and curpos_ stays just after the count.
			      if ( szcount > pkt_.buf_.Length )
			      { return new int[0]; }
			      int[] arr = new int[nrelems];
			      getFromBuf( pkt_.buf_, curpos_, arr );
			      curpos_ += nrelems * 4;
			      return arr; }
	    internal float[] getFloatArr()
			    { int nrelems = getInt();
			      // The array is allocated from the count read from the packet and filled by a raw
			      // byte copy.
			      float[] arr = new float[nrelems];
			      getFromBuf( pkt_.buf_, curpos_, arr );
			      curpos_ += nrelems * 4; return arr; }
	    internal double[] getDoubleArr()
			    { int nrelems = getInt();
			      double[] arr = new double[nrelems];
			      getFromBuf( pkt_.buf_, curpos_, arr );
			      curpos_ += nrelems * 8; return arr; }
	    internal string[] getStringArr()
			    { int nrelems = getInt();
			      string[] arr = new string[nrelems];
			      for ( int idx=0; idx<nrelems; idx++ )
				arr[idx] = getString();
			      return arr; }

	}

	/// <summary>
	/// Static helpers shared by the fillers, the interpreter and the packet itself: nrBytesInBuf
	/// gives serialised sizes, while putInBuf and getFromBuf copy between values and a byte array
	/// at an offset.
	/// </summary>
	protected static int nrBytesInBuf( int val )
	    { return 4; }

	protected static int nrBytesInBuf( int[] val )
	    { return val==null ? 0 : val.Length * 4; }

	protected static void putInBuf( byte[] buf, int val, int start )
	    { Buffer.BlockCopy( BitConverter.GetBytes(val), 0, buf, start, 4 ); }

	protected static void putInBuf( byte[] buf, int[] arr, int start )
	{
	    if ( arr == null ) return;
	    // Null or empty arrays write nothing; otherwise the elements' raw bytes are copied as they
	    // are, with no count.
	    int nr = arr.GetLength(0); if ( nr < 1 ) return;
	    Buffer.BlockCopy( /*src*/arr, 0, /*dest*/buf, start, nr * 4 ); // yikes, this is C!
	}

	protected static void getFromBuf( byte[] buf, int start, out int val )
	    { val = BitConverter.ToInt32( buf, start ); }

	protected static void getFromBuf( byte[] buf, int start, int[] arr )
	{
	    if ( arr == null ) return;
	    // The caller sizes arr beforehand, and exactly arr.Length elements' worth of bytes is
	    // copied from start.
	    int nrbytes = nrBytesInBuf(arr);
	    if ( nrbytes > 0 )
		Buffer.BlockCopy( /*src*/buf, start, /*dest*/arr, 0, nrbytes ); // yikes, this is C!
	}

	protected static int nrBytesInBuf( float val )
	    { return 4; }

	protected static int nrBytesInBuf( float[] val )
	    { return val==null ? 0 : val.Length * 4; }

	protected static void putInBuf( byte[] buf, float val, int start )
	    { Buffer.BlockCopy( BitConverter.GetBytes(val), 0, buf, start, 4 ); }

	protected static void putInBuf( byte[] buf, float[] arr, int start )
	{
	    if ( arr == null ) return;
	    int nr = arr.GetLength(0); if ( nr < 1 ) return;
	    Buffer.BlockCopy( /*src*/arr, 0, /*dest*/buf, start, nr * 4 ); // yikes, this is C!
	}

	protected static void getFromBuf( byte[] buf, int start, out float val )
	    { val = BitConverter.ToSingle( buf, start ); }

	protected static void getFromBuf( byte[] buf, int start, float[] arr )
	{
	    if ( arr == null ) return;
	    int nrbytes = nrBytesInBuf(arr);
	    if ( nrbytes > 0 )
		Buffer.BlockCopy( /*src*/buf, start, /*dest*/arr, 0, nrbytes ); // yikes, this is C!
	}

	protected static int nrBytesInBuf( double val )
	    { return 8; }

	protected static int nrBytesInBuf( double[] val )
	    { return val==null ? 0 : val.Length * 8; }

	protected static void putInBuf( byte[] buf, double val, int start )
	    { Buffer.BlockCopy( BitConverter.GetBytes(val), 0, buf, start, 8 ); }

	protected static void putInBuf( byte[] buf, double[] arr, int start )
	{
	    if ( arr == null ) return;
	    int nr = arr.GetLength(0); if ( nr < 1 ) return;
	    Buffer.BlockCopy( /*src*/arr, 0, /*dest*/buf, start, nr * 8 ); // yikes, this is C!
	}

	protected static void getFromBuf( byte[] buf, int start, out double val )
	    { val = BitConverter.ToDouble( buf, start ); }

	protected static void getFromBuf( byte[] buf, int start, double[] arr )
	{
	    if ( arr == null ) return;
	    int nrbytes = nrBytesInBuf(arr);
	    if ( nrbytes > 0 )
		Buffer.BlockCopy( /*src*/buf, start, /*dest*/arr, 0, nrbytes ); // yikes, this is C!
	}

	/// <summary>
	/// A string takes 4 bytes for its length plus one byte per character; null and empty both give
	/// 4.
	/// </summary>
	protected static int nrBytesInBuf( string val )
	    { return (string.IsNullOrEmpty(val) ? 0 : val.Length) + 4; }
	protected static int nrBytesInBuf( string[] val )
	{
	    int nrbytes = 0;
	    if ( val == null ) return nrbytes;

	    foreach ( string elem in val )
		nrbytes += nrBytesInBuf( elem );
	    return nrbytes;
	}
	protected static void putInBuf( byte[] buf, string val, int start )
	{
	    // Null and empty both write length 0; ASCII encoding yields one byte per character, so len
	    // bytes cover the whole text.
	    int len = string.IsNullOrEmpty(val) ? 0 : val.Length;
	    putInBuf( buf, len, start );
	    if ( val != null )
		Buffer.BlockCopy( System.Text.Encoding.ASCII.GetBytes(val),
				  0, buf, start + 4, len );
	}
	protected static void putInBuf( byte[] buf, string[] arr, int start )
	{
	    // Elements are written back to back, each with its own length, and no element count is
	    // written.
	    int nr = arr==null ? 0 : arr.Length;
	    int bufpos = start;
	    for ( int idx=0; idx<nr; idx++ )
	    {
		string val = arr[idx];
		putInBuf( buf, val, bufpos );
		bufpos += nrBytesInBuf( val );
	    }
	}
	protected static void getFromBuf( byte[] buf, int start, out string val )
	{
	    // Reads the 4-byte length at start and decodes that many ASCII bytes after it.
	    int len; getFromBuf( buf, start, out len );
	    val = System.Text.Encoding.ASCII.GetString( buf, start + 4, len );
	}
	protected static void getFromBuf( byte[] buf, int start, string[] arr )
	{
	    if ( arr == null ) return;
	    int bufpos = start;
	    // arr must already hold the expected number of elements; each string read moves the
	    // position on by 4 plus its length.
	    for ( int idx=0; idx<arr.Length; idx++ )
	    {
		string val = arr[idx];
		getFromBuf( buf, bufpos, out val );
		arr[idx] = val;
		bufpos += nrBytesInBuf( val );
	    }
	}

    }
    /// <summary>
    /// Holds the fixed TCP port number and exposes it through portNr.
    /// </summary>
    internal class Communication
    {
	internal const int port_nr = 37841;	// OpendTect connects here, on the loopback

	internal static int portNr()
	{ return port_nr; }
    }

    /// <summary>
    /// Milliseconds since local midnight, used as the timestamp in traffic logs; the value starts
    /// again from zero each day.
    /// </summary>
    internal class TimeInfo
    {
	internal static long milliSeconds
	{ get { return (long)DateTime.Now.TimeOfDay.TotalMilliseconds; } }
    }
}
