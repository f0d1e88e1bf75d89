// The start: does what Petrel does with the plug-in, and no more. It opens a (stand-in) project, loads
// galvoVan.Plugin's modules, runs Petrel's UI thread (the Windows Forms message loop) and, as a user clicking
// the commands that the configuration placed, runs the command whose ID is typed on standard input.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.DomainObject;

namespace galvoVan
{
	public class PetrelHost
	{
		readonly List<IModule> modules_ = new List<IModule>();
		Control ui_;

		// On the UI thread: open the project and load the plug-in as Petrel does.
		public Project load( string prjnm )
		{
			ui_ = new Control();
			ui_.CreateControl();
			IntPtr h = ui_.Handle;
			Project prj = PetrelProject.open( prjnm );
			foreach ( ModuleReference mr in new Plugin().Modules )
				modules_.Add( (IModule)Activator.CreateInstance( mr.ModuleType ) );
			foreach ( IModule m in modules_ ) m.Initialize();
			foreach ( IModule m in modules_ ) m.Integrate();
			foreach ( IModule m in modules_ ) m.IntegratePresentation();
			return prj;
		}

		public T onUI<T>( Func<T> f ) { return (T)ui_.Invoke( f ); }
		public void onUI( Action a ) { ui_.Invoke( a ); }

		// What a click on a command's button does.
		public string runCommand( string id )
		{
			SimpleCommandHandler hndlr;
			if ( !PetrelSystem.CommandManager.Commands.TryGetValue( id, out hndlr ) )
				return "No such command: " + id;
			if ( !hndlr.CanExecute( new Slb.Ocean.Petrel.Contexts.Context() ) )
				return "Command not available now: " + id;
			hndlr.Execute( new Slb.Ocean.Petrel.Contexts.Context() );
			return "Done: " + id;
		}

		public void quit()
		{
			foreach ( IModule m in modules_ ) m.Disintegrate();
			foreach ( IModule m in modules_ ) m.Dispose();
			modules_.Clear();
			Application.ExitThread();
		}

		[STAThread]
		public static void Main( string[] args )
		{
			PetrelHost host = new PetrelHost();
			host.load( args.Length > 0 ? args[0] : "Petrel project" );
			Console.WriteLine( "Petrel host: project '" + PetrelProject.PrimaryProject.Name
				+ "' open. Type a command ID (" + string.Join( ", ", PetrelSystem.CommandManager.Commands.Keys )
				+ ") or quit." );
			Thread input = new Thread( () =>
			{
				string line;
				while ( (line = Console.ReadLine()) != null && line.Trim() != "quit" )
				{
					if ( line.Trim().Length > 0 )
						Console.WriteLine( host.onUI( () => host.runCommand( line.Trim() ) ) );
				}
				host.onUI( host.quit );
			} );
			input.IsBackground = true;
			input.Start();
			Application.Run();
		}
	}
}
