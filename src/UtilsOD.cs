namespace galvoVan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using Slb.Ocean.Core;
    using Slb.Ocean.Petrel;

    // The Utils members that talk about OpendTect: the plug-in's settings, OpendTect's
    // installation and the programs in it, and the OpendTect survey of the Petrel project.
    internal partial class Utils
    {
	// The plug-in's settings, kept in a file in the user's application data.
	internal static class PetrelSettings
	{
	    internal const string		cODInstLocKey = "ODInstLoc";
	    internal const string		cODBaseDirLocKey = "ODBaseDirLoc";
	    internal const string		cODSurveyNmKey = "ODSurveyNm";

	    static string			filenm_;
	    /// <summary>
	    /// values_ is null until the first read, and again after fileName changes. Touch it only
	    /// while holding lock_.
	    /// </summary>
	    static Dictionary<string,string>	values_;
	    static readonly object		lock_ = new object();

	    // Raised after a value changed
	    internal static event Action	changed_;

	    // OpendTect's installation folder
	    internal static string ODInstLoc
	    {
		get { return get( cODInstLocKey ); }
		set { set( cODInstLocKey, value ); }
	    }

	    // OpendTect's survey data root (the base folder of the surveys)
	    internal static string ODBaseDirLoc
	    {
		get { return get( cODBaseDirLocKey ); }
		set { set( cODBaseDirLocKey, value ); }
	    }

	    // The current OpendTect survey's name
	    internal static string ODSurveyNm
	    {
		get { return get( cODSurveyNmKey ); }
		set { set( cODSurveyNmKey, value ); }
	    }

	    // <ApplicationData>/alroRio/PetrelDirect/settings.txt, one 'key=value' a line
	    internal static string fileName
	    {
		get
		{
		    lock ( lock_ )
		    {
			if ( filenm_ == null )
			{
			    string appdata = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
			    filenm_ = Path.Combine( appdata, "alroRio", "PetrelDirect", "settings.txt" );
			}
			return filenm_;
		    }
		}
		set
		{
		    lock ( lock_ )
		    {
			filenm_ = value;
			// Dropping the cache makes the next read load the new file.
			values_ = null;
		    }
		    notify();
		}
	    }

	    /// <summary>
	    /// Callers must hold lock_. A missing file gives no values. Lines without '=', or starting
	    /// with it, are ignored. A later duplicate key overrides an earlier one, and keys and
	    /// values are trimmed.
	    /// </summary>
	    static Dictionary<string,string> values()
	    {
		if ( values_ != null )
		    return values_;

		values_ = new Dictionary<string,string>();
		string fnm = fileName;
		if ( !File.Exists(fnm) )
		    return values_;

		foreach ( string line in File.ReadAllLines(fnm) )
		{
		    int eqidx = line.IndexOf( '=' );
		    if ( eqidx > 0 )
			values_[line.Substring(0,eqidx).Trim()] = line.Substring( eqidx+1 ).Trim();
		}
		return values_;
	    }

	    static string get( string key )
	    {
		lock ( lock_ )
		{
		    string val;
		    return values().TryGetValue( key, out val ) ? val : null;
		}
	    }

	    static void set( string key, string val )
	    {
		if ( val != null )
		    val = val.Trim();

		lock ( lock_ )
		{
		    Dictionary<string,string> vals = values();
		    string oldval;
		    vals.TryGetValue( key, out oldval );
		    // Null and empty compare equal, so clearing an unset key writes nothing and raises no
		    // event.
		    if ( (oldval == null ? "" : oldval) == (val == null ? "" : val) )
			return;

		    // An empty value removes the key.
		    if ( string.IsNullOrEmpty(val) )
			vals.Remove( key );
		    else
			vals[key] = val;

		    // The whole file is rewritten on every change.
		    write( vals );
		}
		// Raised after the lock is released, so handlers do not run while lock_ is held.
		notify();
	    }

	    static void write( Dictionary<string,string> vals )
	    {
		string fnm = fileName;
		try
		{
		    Directory.CreateDirectory( Path.GetDirectoryName(fnm) );
		    StringBuilder sb = new StringBuilder();
		    foreach ( KeyValuePair<string,string> kv in vals )
			sb.Append( kv.Key ).Append( '=' ).Append( kv.Value ).Append( '\n' );
		    File.WriteAllText( fnm, sb.ToString() );
		}
		catch ( Exception e )
		{
		    // A failed write is only logged; the in-memory value stays changed.
		    PetrelLogger.Error( "Cannot write the OpendTect settings to " + fnm + ": " + e.Message );
		}
	    }

	    static void notify()
	    {
		// Copying first means a handler removed on another thread between the test and the call
		// does no harm.
		Action cb = changed_;
		if ( cb != null )
		    cb();
	    }
	}


	// A program of OpendTect's with its arguments
	internal class MachineCommand
	{
	    internal string		program_;
	    internal List<string>	args_ = new List<string>();

	    internal MachineCommand( string program )
	    {
		program_ = program;
	    }

	    // OpendTect's keyed argument: '--key value'
	    internal MachineCommand addKeyedArgWithSpace( string key, string val )
	    {
		args_.Add( "--" + key );
		args_.Add( val );
		return this;
	    }

	    // The arguments as one command line, quoted where needed
	    internal string argsString()
	    {
		StringBuilder sb = new StringBuilder();
		foreach ( string arg in args_ )
		{
		    if ( sb.Length > 0 )
			sb.Append( ' ' );
		    // Follows Windows command-line quoting. An empty argument becomes "", and say "hi"
		    // becomes "say \"hi\"". A trailing backslash is doubled so it does not escape the
		    // closing quote: C:\my dir\ becomes "C:\my dir\\". Arguments without blanks or quotes
		    // go out unchanged, backslashes included.
		    bool needquotes = arg.Length == 0 || arg.IndexOfAny( new char[] { ' ', '\t', '"' } ) >= 0;
		    if ( needquotes )	// backslashes before a quote, escaped or closing, are doubled
			sb.Append( '"' ).Append( Regex.Replace( Regex.Replace( arg, @"(\\*)""", @"$1$1\""" ), @"(\\+)$", "$1$1" ) ).Append( '"' );
		    else
			sb.Append( arg );
		}
		return sb.ToString();
	    }
	}


	// OpendTect's installation: the folder set in the settings, else OpendTect's own
	// environment variable for it (DTECT_APPL); its programs and libraries are in
	// bin/win64/Release.
	internal static class ODInstallation
	{
	    internal const string	cInstDirEnvVar = "DTECT_APPL";

	    /// <summary>
	    /// The settings win over the environment variable, and blank values count as unset.
	    /// </summary>
	    internal static string getInstDir()
	    {
		string instdir = PetrelSettings.ODInstLoc;
		if ( string.IsNullOrWhiteSpace(instdir) )
		    instdir = Environment.GetEnvironmentVariable( cInstDirEnvVar );
		return string.IsNullOrWhiteSpace(instdir) ? null : instdir.Trim();
	    }

	    internal static string getBinDir( string instdir )
	    {
		if ( string.IsNullOrWhiteSpace(instdir) )
		    return null;

		return Path.Combine( instdir.Trim(), "bin", "win64", "Release" );
	    }

	    // Starts the program from the installation's bin folder; does not wait for it
	    internal static bool executeProgram( MachineCommand mc )
	    {
		string instdir = getInstDir();
		if ( instdir == null )
		{
		    UI.directUserError( "The OpendTect installation folder is not set: set it in the settings or in the "
					+ cInstDirEnvVar + " environment variable" );
		    return false;
		}

		string bindir = getBinDir( instdir );
		string prog = Path.Combine( bindir, mc.program_ );
		if ( !File.Exists(prog) )
		{
		    UI.directUserError( "Cannot find " + mc.program_ + " in the OpendTect installation at " + instdir );
		    return false;
		}

		try
		{
		    ProcessStartInfo psi = new ProcessStartInfo( prog, mc.argsString() );
		    psi.WorkingDirectory = bindir;
		    // No shell is used: the file is started directly, with the bin folder as its working
		    // directory.
		    psi.UseShellExecute = false;
		    Process proc = Process.Start( psi );
		    // Disposing only frees the process handle. The program keeps running, and its exit
		    // code is never seen.
		    if ( proc != null )
			proc.Dispose();
		}
		catch ( Exception e )
		{
		    UI.directUserError( "Cannot start " + prog + ": " + e.Message );
		    return false;
		}

		return true;
	    }
	}


	internal static class UI
	{
	    // An error the user must see now
	    internal static void directUserError( string msg )
	    {
		PetrelLogger.ErrorBox( msg );
	    }
	}


	// The OpendTect survey that goes with the Petrel project
	internal static class EmptySurvey
	{
	    internal static string getPetrelProjName()
	    {
		return PetrelProject.PrimaryProject == null ? null : PetrelProject.PrimaryProject.Name;
	    }

	    // OpendTect's surveys for the Petrel project go in an OpendTect folder in the project's data folder
	    internal static string getPetrelProj_ptd_OD_Location()
	    {
		ProjectInfo pi = PetrelProject.GetProjectInfo( DataManager.DataSourceManager );
		// Null when Petrel has no project information.
		return pi == null ? null : Path.Combine( pi.ProjectStorageDirectory, "OpendTect" );
	    }
	}
    }
}
