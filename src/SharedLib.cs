/*
 * Loads and calls the native OpendTect binding libraries through P/Invoke and reports their
 * results to managed callers. The install bin directory is added to the DLL search path so the
 * DllImport entries resolve there. The ODBind module is initialised lazily through isReadyForRun
 * the first time a native call is needed. Most native calls return a pointer to an ANSI message
 * that is stored in lasterr_. An empty or null message means success, which isRetOk checks.
 * Licence checks query each FeatureNm name, and closeModule or reInitInstDir reset the loaded
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace galvoVan
{
public class SharedLib
{
    /// <summary>
    /// Adds the bin directory to the process DLL search path, so that ODBind.dll and
    /// alroRioCommon.dll load from there.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    [PreserveSig]
    static extern bool SetDllDirectory(string lpPathName);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool FreeLibrary(IntPtr hLibModule);

    public  enum FeatureNm
    {
	PRO,
	ML
    };

    /// <summary>
    /// Native calls that return IntPtr return message text. A null or empty message means success.
    /// </summary>
    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern IntPtr isValidSurveyDir(string dirpath);

    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern IntPtr isValidDataRoot(string dirpath);

    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool initModule(string dirpath);

    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern IntPtr survey_createtemp(string surveynm ,string dbasedir);

    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern void survey_new( string surveynm, string dbasedir );

    [DllImport("ODBind.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern void exitModule();

    [DllImport("alroRioCommon.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern IntPtr isLicAvailable(string featurenm);

    [DllImport("alroRioCommon.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError=true)]
    static extern void reInitLic();


    /// <summary>
    /// witherror decides whether load failures are shown to the user. The DLL directory is set
    /// here, but its result is ignored and is checked again on first use.
    /// </summary>
    public SharedLib( bool witherror )
    {
	witherr_ = witherror;

	setBinPathNDllDir();
    }

    public bool loadModule( string modulenm )
    {
	// Each module name is initialised at most once per load cycle. closeModule clears the set.
	if ( loadedmodules_.Contains(modulenm) )
	    return true;

	string bindir = getBinPath();
	if ( string.IsNullOrWhiteSpace(bindir) )
	{
	    bool res = setBinPathNDllDir();
	    if ( !res )
	      return false;
	}

	// initModule receives the full path of the module's DLL inside the bin directory.
	string libpath = bindir + "\\" + modulenm + ".dll";
	if ( !File.Exists(libpath) )
	{
	    if ( witherr_ )
		Utils.UI.directUserError( "The specified location is not correct. Missing " + modulenm + ".dll at the specified location" );

	    return false;
	}

	if ( !initModule(libpath) )
	{
	    if ( witherr_ )
		Utils.UI.directUserError( "Failure to initialise the plugin" );

	    return false;
	}

	loadedmodules_.Add( modulenm );
	// Marks the native side as ready, so isReadyForRun skips initialisation from now on.
	moduleinit_ = true;
	return true;
    }

    public bool isSurveyDataDir( string dirpath )
    {
	if ( !isReadyForRun() )
	    return false;

	IntPtr ptr = isValidSurveyDir( dirpath );
	// The returned message becomes lastError text when validation fails.
	lasterr_ = Marshal.PtrToStringAnsi(ptr);
	return isRetOk();

    }

    public bool isValidODDataRoot( string dirpath )
    {
	if ( !isReadyForRun() )
	    return false;

	IntPtr ptr = isValidDataRoot( dirpath );
	lasterr_ = Marshal.PtrToStringAnsi( ptr );
	return isRetOk();
    }

    /// <summary>
    /// This goes through isReadyForRun, so ODBind may be loaded here just before exitModule is
    /// called.
    /// </summary>
    public void closeModule()
    {
	if ( !isReadyForRun() )
	    return;

	loadedmodules_.Clear();
	moduleinit_ = false;
	exitModule();
    }

    public string lastError()
    {
	return lasterr_;
    }

    /// <summary>
    /// Counts the FeatureNm members, currently two.
    /// </summary>
    public static int getNrFeatures()
    {
	Array values = Enum.GetValues(typeof(FeatureNm));
	return values.Length;
    }

    /// <summary>
    /// Returns the enum names whose native licence check reports no error.
    /// </summary>
    public List<string> getInstalledFeatures()
    {
	List<string> instfeatures = new List<string>();
	string[] nms = Enum.GetNames( typeof(FeatureNm) );
	foreach ( string nm in nms )
	{
	    bool islic = checkLicForFeature( nm );
	    if ( islic )
		instfeatures.Add( nm );
	}

	return instfeatures;
    }

    public bool checkLicForFeature( FeatureNm featnm )
    {
	string nm = featnm.ToString();
	return checkLicForFeature( nm );
    }

    public void installLicense()
    {
	Utils.MachineCommand mc = new Utils.MachineCommand("od_LicInstall.exe");
	Utils.ODInstallation.executeProgram( mc );
    }

    /// <summary>
    /// Unloads each process module whose file path equals the bin-directory path of the given DLL
    /// name exactly. The method returns true whether or not any module matched.
    /// </summary>
    public bool freeLibrary( string dllname )
    {
	string libpath = getBinPath() + "\\" +  dllname + ".dll";
	Process curproc = Process.GetCurrentProcess();
	foreach ( ProcessModule mod in curproc.Modules )
	{
	    if ( mod.FileName == libpath )
		FreeLibrary(mod.BaseAddress);
	}

	return true;
    }

    /// <summary>
    /// Blank arguments default to locations derived from the current Petrel project.
    /// </summary>
    public bool createTempSurveyAndActivate( string surveynm = null, string basedir = null )
    {
	if ( !isReadyForRun() )
	    return false;

	if ( string.IsNullOrWhiteSpace(basedir) )
	    basedir = Utils.EmptySurvey.getPetrelProj_ptd_OD_Location();

	if ( string.IsNullOrWhiteSpace(surveynm) )
	    surveynm = Utils.EmptySurvey.getPetrelProjName();

	string fullsurveydir = basedir + "\\" + surveynm;
	// Creation is skipped when the survey directory already exists.
	bool aldone = Directory.Exists(basedir) && Directory.Exists(fullsurveydir);
	if ( !aldone )
	{
	    IntPtr ptr = survey_createtemp( surveynm, basedir );
	    lasterr_ = Marshal.PtrToStringAnsi(ptr);
	}

	// The survey is activated with survey_new when it already existed or temp creation returned no
	// message.
	if ( aldone || isRetOk() )
	{
	    survey_new( surveynm, basedir );
	    return true;
	}

	return false;
    }

    public void reinitODLic()
    {
	if ( !isReadyForRun() )
	    return;

	reInitLic();
    }

    /// <summary>
    /// The module is closed before the check, so a null path still leaves nothing loaded.
    /// </summary>
    public bool reInitInstDir( string path )
    {
	closeModule();

	if ( path == null )
	    return false;

	return setBinPathNDllDir( path );
    }


    bool isRetOk()
    {
	// Marshal.PtrToStringAnsi returns null for a zero pointer, so both a null and an empty message
	// count as success.
	return string.IsNullOrWhiteSpace( lasterr_ );
    }

    bool checkLicForFeature( string featurenm )
    {
	if ( !isReadyForRun() )
	    return false;

	IntPtr ptr = isLicAvailable( featurenm );
	lasterr_ = Marshal.PtrToStringAnsi(ptr);
	return isRetOk();
    }

    /// <summary>
    /// Until a module loads successfully, every call retries setting the DLL directory and loading
    /// ODBind.
    /// </summary>
    bool isReadyForRun()
    {
	if ( moduleinit_ )
	    return true;

	bool done = setBinPathNDllDir();
	if ( !done )
	    return false;

	return loadModule( "ODBind" );
    }

    bool setBinPathNDllDir( string path = null )
    {
	// The directory must exist and contain at least one .dll before it is added to the search
	// path.
	string bindir = string.IsNullOrWhiteSpace(path) ? getBinPath() : path;
	if ( !Directory.Exists(bindir) )
	{
	    bindir = null;
	    return false;
	}

	string[] dlls = Directory.GetFiles( bindir, "*.dll" );
	if ( dlls == null || dlls.Length == 0 )
	    return false;

	if ( !SetDllDirectory(bindir) )
	    return false;

	return true;
    }

    string getBinPath()
    {
	// The Petrel setting takes precedence over the detected installation directory.
	string inpdir = Utils.PetrelSettings.ODInstLoc;
	if ( string.IsNullOrWhiteSpace(inpdir) )
	    inpdir = Utils.ODInstallation.getInstDir();

	return Utils.ODInstallation.getBinDir( inpdir );
    }


    /// <summary>
    /// Message from the last native call that returned one. It may be stale after calls that skip
    /// the native side.
    /// </summary>
    string				lasterr_;
    bool				witherr_;
    HashSet<string>			loadedmodules_ = new HashSet<string>();
    bool				moduleinit_;

}

} // namespace galvoVan
