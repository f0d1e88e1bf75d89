/*
 * Shared static helpers for the plug-in. They give null-tolerant access to first elements and to
 * the name, description and colour of Petrel objects. They also match types by class name, list
 * the primary project's root objects, convert coordinates to longitude/latitude, handle undefined
 * numbers and classify Z domains. Finally, they write colours into network packets and probe TCP
 * connections. Most helpers return a neutral value (null, an empty string, Color.Empty, false or
 * an empty list) instead of throwing when the input or the project is missing.
 */
namespace galvoVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Net.Sockets;

    using Slb.Ocean.Core;
    using Slb.Ocean.Data.Hosting;
    using Slb.Ocean.Geometry;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.Shapes;

    internal partial class Utils
    {
	internal static void Swap<T>( ref T a, ref T b )
	{ T tmp = a; a = b; b = tmp; }

	internal static bool isEmpty( string str )
	{ return string.IsNullOrWhiteSpace( str ); }

	internal static T getFirst<T>( IEnumerable<T> objs ) where T : class
	{ return objs == null ? null : objs.FirstOrDefault(); }

	/// <summary>
	/// Advances the enumerator, so a second call yields the next element, not the first again.
	/// </summary>
	internal static T getFirst<T>( IEnumerator<T> objs ) where T : class
	{ return objs != null && objs.MoveNext() ? objs.Current : null; }

	internal static object getFirst( IEnumerable objs )
	{
	    if ( objs == null ) return null;
	    foreach ( object obj in objs )
		return obj;
	    return null;
	}

	internal static string nameOf<T>( T val ) where T : struct
	{ return val.ToString(); }

	/// <summary>
	/// Fault stick sets and generic boundary polygons have a sub type; every other polyline type
	/// maps to NONE.
	/// </summary>
	internal static SubTypes subTypeOf( PolylineType type )
	{
	    switch ( type )
	    {
	    case PolylineType.FaultStickSet:		return SubTypes.POLYFSS;
	    case PolylineType.GenericBoundaryPolygon:	return SubTypes.GENBOUNDARYPOLY;
	    default:					return SubTypes.NONE;
	    }
	}

	static NameInfo nameInfoOf( object obj )
	{
	    INameInfoSource src = obj as INameInfoSource;
	    return src == null ? null : src.NameInfo;
	}

	internal static string getNameFor( object obj )
	{
	    NameInfo ni = nameInfoOf( obj );
	    return ni == null ? null : ni.Name;
	}

	/// <summary>
	/// Unlike getNameFor, this gives an empty string, not null, when the object has no name info or
	/// no description.
	/// </summary>
	internal static string getDescriptionFor( object obj )
	{
	    NameInfo ni = nameInfoOf( obj );
	    return ni == null || ni.Description == null ? "" : ni.Description;
	}

	internal static Color getColorFor( object obj )
	{
	    NameInfo ni = nameInfoOf( obj );
	    return ni == null ? Color.Empty : ni.Color;
	}

	internal static string getTypeString( object obj )
	{ return obj == null ? "Unknown" : obj.GetType().Name; }

	/// <summary>
	/// Walks from the object's own type up through each base class, comparing simple names without
	/// namespace, so an object also matches the name of any ancestor class; interfaces are not
	/// checked, and null never matches.
	/// </summary>
	internal static bool isTypeMatch( object obj, string typestr )
	{
	    for ( Type type = obj == null ? null : obj.GetType(); type != null; type = type.BaseType )
	    {
		if ( type.Name == typestr )
		    return true;
	    }
	    return false;
	}

	/// <summary>
	/// Only exact type matches count, not derived types; the result is empty when no project is
	/// open.
	/// </summary>
	internal static List<IIdentifiable> getRootObjectsOfType( Type type )
	{
	    List<IIdentifiable> ret = new List<IIdentifiable>();
	    Project proj = PetrelProject.PrimaryProject;
	    if ( proj == null )
		return ret;

	    foreach ( IDomainObject obj in proj.rootObjects )
	    {
		if ( obj.GetType() == type && obj is IIdentifiable )
		    ret.Add( (IIdentifiable)obj );
	    }
	    return ret;
	}

	// Returns an error message, or null with the longitude (X), latitude (Y) and Z in latlong
	internal static string getLongLat( Project proj, out Point3 latlong, double x, double y, double z )
	{
	    latlong = null;
	    Slb.Ocean.Coordinates.ICoordinateReferenceSystem crs = proj == null ? null : proj.GetCoordinateReferenceSystem();
	    if ( crs == null )
		return "No coordinate reference system defined for the Petrel project";

	    // Any exception from the conversion becomes the returned message, with latlong left null.
	    try
	    { latlong = Slb.Ocean.Coordinates.CoordinateConversion.toLongLat( crs, new Point3(x,y,z) ); }
	    catch ( Exception e )
	    { return "Cannot convert to latitude/longitude: " + e.Message; }

	    return null;
	}

	internal class Num
	{
	    internal const float udf = 1e30f;

	    internal static bool isUdf( double val )
	    { return double.IsNaN(val) || double.IsInfinity(val) || Math.Abs(val) >= 1e29; }

	    /// <summary>
	    /// Rounds halves away from zero: 2.5 gives 3 and -2.5 gives -3, where Math.Round's default
	    /// would give 2 and -2.
	    /// </summary>
	    internal static int NINT( double val )
	    { return (int)Math.Round( val, MidpointRounding.AwayFromZero ); }

	    /// <summary>
	    /// Parses with the invariant culture, so '1.5' reads the same in any locale; unparsable,
	    /// null or empty text gives udfval.
	    /// </summary>
	    internal static double toDouble( string str, double udfval )
	    {
		double ret;
		return double.TryParse( str, System.Globalization.NumberStyles.Float,
				System.Globalization.CultureInfo.InvariantCulture, out ret ) ? ret : udfval;
	    }

	    // Petrel's undefined values are NaN; OpendTect's are 1e30
	    internal static bool getPropVal( double val, out float ret )
	    {
		// Example: 2.5 gives ret 2.5 and true; NaN or 1e30 gives ret 1e30 and false.
		bool isdef = !double.IsNaN( val ) && !isUdf( val );
		ret = isdef ? (float)val : udf;
		return isdef;
	    }

	    /// <summary>
	    /// Skips values isUdf rejects and starts from the first defined one. It then takes any
	    /// value whose CompareTo times sign is positive, so sign 1 keeps the largest and -1 the
	    /// smallest. Example: Max of {3, 1e30, 7} with default 0 gives 7; if vals is empty or all
	    /// undefined, defval is returned.
	    /// </summary>
	    static T extreme<T>( IEnumerable<T> vals, T defval, int sign ) where T : IComparable<T>
	    {
		bool found = false;
		T ret = defval;
		foreach ( T val in vals )
		{
		    if ( isUdf( Convert.ToDouble(val) ) )
			continue;
		    if ( !found || val.CompareTo(ret) * sign > 0 )
			ret = val;
		    found = true;
		}
		return ret;
	    }

	    internal static T Min<T>( IEnumerable<T> vals, T defval ) where T : IComparable<T>
	    { return extreme( vals, defval, -1 ); }

	    internal static T Max<T>( IEnumerable<T> vals, T defval ) where T : IComparable<T>
	    { return extreme( vals, defval, 1 ); }
	}

	internal class ZDomain
	{
	    internal enum Type { TIME, DEPTH, NONE }

	    internal static Type getType( Domain dom )
	    {
		// Elevation time, TWT and OWT count as time; elevation depth, TVD_WRL and MD count as
		// depth; any other domain is NONE.
		if ( dom == Domain.ELEVATION_TIME || dom == Domain.TWT || dom == Domain.OWT )
		    return Type.TIME;
		if ( dom == Domain.ELEVATION_DEPTH || dom == Domain.TVD_WRL || dom == Domain.MD )
		    return Type.DEPTH;
		return Type.NONE;
	    }

	    internal static Domain getDomain( string str )
	    {
		// Only the first letter is checked, ignoring case: 'Depth' or 'd' give elevation depth,
		// and any other text, including null or blank, gives elevation time.
		return !isEmpty(str) && str.StartsWith( "D", StringComparison.OrdinalIgnoreCase )
		    ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME;
	    }

	    internal static bool isOneWayTT( Domain dom )
	    { return dom == Domain.OWT; }

	    // Petrel's z is an elevation: up is positive
	    internal static float getPetrelStartZ( Domain dom, FloatStepInterval zsi )
	    { return -zsi.start_; }
	}

	internal class Network
	{
	    internal static void add( Color col, NetworkRequestPacket.SimpleFiller filler, bool withtransp )
	    {
		// Writes red, green and blue as ints, then optionally transparency as 255 minus alpha, so
		// an opaque colour (alpha 255) sends 0.
		filler.add( (int)col.R ).add( (int)col.G ).add( (int)col.B );
		if ( withtransp )
		    filler.add( 255 - col.A );
	    }

	    internal static bool isDisconnected( TcpClient client )
	    {
		try
		{
		    // A socket that is readable at once yet has no bytes available means the peer closed
		    // the connection; any exception while checking also counts as disconnected.
		    return client == null || client.Client == null || !client.Connected
			|| (client.Client.Poll( 0, SelectMode.SelectRead ) && client.Client.Available == 0);
		}
		catch ( Exception )
		{ return true; }
	    }

	    internal static void closeListener( TcpListener listener )
	    {
		if ( listener != null )
		    listener.Stop();
	    }
	}

	internal partial class Str
	{
	    internal static string unQuoteString( string str )
	    {
		// Strips one pair of quotes only when both ends are quotes: "ab" in quotes gives ab, two
		// quotes give an empty string, and a lone quote is returned unchanged.
		if ( str != null && str.Length > 1 && str[0] == '"' && str[str.Length-1] == '"' )
		    return str.Substring( 1, str.Length-2 );
		return str;
	    }
	}
    }
}
