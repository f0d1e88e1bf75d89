/*
 * Hooks the data-access service into the Petrel module lifecycle and owns its shared static state:
 * the accessor, the message handler, the port manager and the thread that runs it. Integrate calls
 * start, which builds these in order, runs the port manager on its own thread and then starts the
 * accessor, and it also registers the commands. Disintegrate calls stop, which tears everything
 * down. Log output goes either to a timestamped file in the temp folder or to the Petrel log,
 * depending on the DTECT_DEBUG environment variable.
 */
namespace galvoVan
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;
    using System.Reflection;

    using Slb.Ocean.Basics;
    using Slb.Ocean.Core;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Geometry;
    using Slb.Ocean.Petrel.Workflow;
    using Slb.Ocean.Petrel.UI.Controls;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using Slb.Ocean.Petrel.DomainObject.Well;
    using Slb.Ocean.Petrel.DomainObject.Seismic.Prestack;
    using Slb.Ocean.Petrel.UI.Controls.Forms;

    using static galvoVan.Utils;

    /// <summary>
    /// ModuleAppearance supplies the display name and description shown for this module.
    /// </summary>
    [ModuleAppearanceAttribute(typeof(ModuleAppearance))]
    public class Module : IModule
    {
	/// <summary>
	/// Shared static state: isStarted tests the accessor and isOperational tests the port manager.
	/// </summary>
	internal static PetrelAccesser	petrelaccesser_ = null;
        internal static PortManager	portmanager_ = null;
	internal static Thread		mainnetworkthread_ = null;
	internal static galvoVan.MessageHandler	msghandler_ = null;
	/// <summary>
	/// Read once when the class is initialised, so later changes to DTECT_DEBUG have no effect
	/// until the process restarts.
	/// </summary>
	internal static bool		logtofile_ = getEnvVarYN("DTECT_DEBUG");

	internal const string		cModuleName = "alroRio's Data Access for OpendTect";

	/// <summary>
	/// Sends non-debug messages to the Petrel log through the accessor and records error text with
	/// setLastErrMsg; debug messages are dropped.
	/// </summary>
	internal class MessageHandler : galvoVan.MessageHandler
	{
	    internal PetrelAccesser	petrelaccesser_;

	    internal MessageHandler( PetrelAccesser pa )
	    {
		petrelaccesser_ = pa;
	    }

	    private void add( bool dbg, bool err, string msg, bool popup )
	    {
		if ( dbg ) return;

		string logtxt = dbg ? "|alroRio| " : "[alroRio's Data Access for OpendTect] ";
		logtxt += msg;
		petrelaccesser_.addLogMsg( err, logtxt, popup );
		if ( err ) setLastErrMsg( msg );
	    }

	    internal override void info( bool dbg, string msg, bool popup=false )
	    { add(dbg,false,msg,popup); }
	    internal override void err( bool dbg, string errmsg, bool popup=false )
	    { add(dbg,true,errmsg,popup); }
	}

	public Module()
	{
	}

	/// <summary>
	/// Unset or blank values, 'N', 'NO', 'FALSE' (in any case) and '0' give false; any other value,
	/// such as 'yes', '1' or 'off', gives true.
	/// </summary>
	internal static bool getEnvVarYN( string envvar )
	{
	    string envvarval = System.Environment.GetEnvironmentVariable(envvar);
	    if ( string.IsNullOrWhiteSpace(envvarval) || envvarval.Equals(string.Empty) ||
		 envvarval.Equals("N",StringComparison.CurrentCultureIgnoreCase) ||
	         envvarval.Equals("NO",StringComparison.CurrentCultureIgnoreCase) ||
	         envvarval.Equals("FALSE",StringComparison.CurrentCultureIgnoreCase) ||
	         envvarval.Equals("0") )
	    { return false; }
	    return true;
	}

	internal static bool isStarted()
	{ return petrelaccesser_ != null; }

	internal static bool isOperational()
	{ return portmanager_ != null; }

	internal static void start()
	{
	    // Calling start again first tears down the running instance.
	    if ( isStarted() ) stop();

            petrelaccesser_ = new PetrelAccesser();

	    // The file is named Petrel_ followed by the dd-MM-yyyy-HH-mm time and .log, inside the
	    // user's temp folder.
	    if ( logtofile_ )
	    {
		string dirnm = Path.GetTempPath();
		DateTime dt = DateTime.Now;
		string add = dt.ToString("dd-MM-yyyy-HH-mm");
		msghandler_ = new FileMessageHandler( dirnm + "Petrel_" + add + ".log" );
	    }
	    else
		msghandler_ = new MessageHandler( petrelaccesser_ );


	    portmanager_ = new PortManager( Communication.portNr(), msghandler_, petrelaccesser_ );

	    // If the port manager failed to initialise, its message is shown in an error box and
	    // everything built so far is torn down.
	    if ( !portmanager_.isOK() )
	    {
		PetrelLogger.ErrorBox( cModuleName + ": " + portmanager_.initmsg_ );
		stop();
		return;
	    }

	    // The port manager runs on its own thread so that its go call does not block this one; the
	    // accessor starts after that.
	    mainnetworkthread_ = new Thread( new ThreadStart( runPortManager ) );
	    mainnetworkthread_.Start();

	    petrelaccesser_.go();
	}

	internal static void stop()
	{
	    // The port manager is told to quit before the thread is joined, because Join waits until
	    // runPortManager returns.
	    if ( portmanager_ != null )
	    { portmanager_.quit(); portmanager_ = null; }

	    if ( mainnetworkthread_ != null )
	    { mainnetworkthread_.Join(); mainnetworkthread_ = null; }

	    if ( petrelaccesser_ != null )
	    { petrelaccesser_.stop(); }

	    // These fields are cleared even when already null, leaving both isStarted and
	    // isOperational false.
	    petrelaccesser_ = null;
	    msghandler_ = null;
	    portmanager_ = null;
	}

	public void Initialize()
	{
	}

	public void Integrate()
	{
	    // The service starts before the commands are registered.
	    start();

	    PetrelSystem.CommandManager.CreateCommand( RunODCommandHandler.ID, new RunODCommandHandler() );
	    PetrelSystem.CommandManager.CreateCommand( LaunchSettingsCommandHandler.ID, new LaunchSettingsCommandHandler() );
	    PetrelSystem.CommandManager.CreateCommand( StopCommandHandler.ID, new StopCommandHandler() );
	    PetrelSystem.CommandManager.CreateCommand( StartCommandHandler.ID, new StartCommandHandler() );

	    PetrelSystem.CommandManager.CreateCommand( MachineLearningCommandHandler.ID, new MachineLearningCommandHandler() );
	}

	public void IntegratePresentation()
	{
	    PetrelSystem.ConfigurationService.AddConfiguration( ui_resources.alroRioOpendTectConnection );
	}

	public void Disintegrate()
	{
	    stop();
	}

	public void Dispose()
	{
	}

	/// <summary>
	/// Any exception out of go is reported as a popup error, after which the port manager is shut
	/// down and cleared, so isOperational becomes false.
	/// </summary>
	static void runPortManager()
	{
	    try
	    { portmanager_.go(); }
	    catch ( Exception e )
	    {
		string statustip = "Fatal error in 'alroRio's Data Access for OpendTect':\n" + e.ToString();
		statustip += "\n\nThe connection is now lost. Please restart the connection from the OpendTect tool in 'Seismic Interpretation'";
		statustip += "\n\nThe alroRio PetrelDirect team will be grateful if you send:\n";
		statustip += "* a screenshot of this message\n";
		statustip += "* a description of what you were doing\n";
		statustip += "by e-mail to support@vendor.example";
		portmanager_.logger_.err( false, statustip, true );
		portmanager_.quit();
		portmanager_ = null;
	    }
	}
   }
}
