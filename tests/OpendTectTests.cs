// OpendTect's side of the plug-in: the Run OpendTect, Machine learning and Settings commands, OpendTect's LIB
// requests, SharedLib on the native stand-ins (stubs/native) and the stand-in installation (stubs/OpendTect).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using Xunit;

namespace galvoVan
{
	[Collection( "Petrel" )]
	public class OpendTectTests : IDisposable
	{
		readonly PetrelFixture f_;
		readonly string tmp_ = Path.Combine( Path.GetTempPath(), "galvoVanOD-" + Guid.NewGuid().ToString( "N" ) );
		/// <summary>
		/// Found once, by walking up from the test binaries' folder to the first one holding
		/// stubs/OpendTect; null when there is none.
		/// </summary>
		static readonly string inst_ = findInstallation();

		public OpendTectTests( PetrelFixture f )
		{
			f_ = f;
			Directory.CreateDirectory( tmp_ );
			Utils.PetrelSettings.fileName = Path.Combine( tmp_, "settings.txt" );
			Environment.SetEnvironmentVariable( "OD_STANDIN_RUNLOG", Path.Combine( tmp_, "runs.log" ) );
			Environment.SetEnvironmentVariable( "DTECT_PERSONAL_DIR", Path.Combine( tmp_, ".od" ) );
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable( "DTECT_APPL", null );
			Utils.PetrelSettings.fileName = Path.Combine( Path.GetTempPath(), "galvoVanOD-settings.txt" );
			Directory.Delete( tmp_, true );
		}

		static string findInstallation()
		{
			// The loop ends at the drive root, where Parent is null.
			for ( DirectoryInfo d = new DirectoryInfo( AppDomain.CurrentDomain.BaseDirectory ); d != null; d = d.Parent )
			{
				string inst = Path.Combine( d.FullName, "stubs", "OpendTect" );
				if ( Directory.Exists( inst ) )
					return inst;
			}
			return null;
		}

		// A data root with the given surveys in it
		string makeDataRoot( string name, params string[] surveys )
		{
			// An empty .omf file marks the data root and an empty .survey file marks each survey
			// folder; the SharedLib tests tell the two apart by these marks.
			string root = Path.Combine( tmp_, name );
			Directory.CreateDirectory( root );
			File.WriteAllText( Path.Combine( root, ".omf" ), "" );
			foreach ( string s in surveys )
			{
				Directory.CreateDirectory( Path.Combine( root, s ) );
				File.WriteAllText( Path.Combine( root, s, ".survey" ), "" );
			}
			return root;
		}

		string run( string cmdid ) { return f_.onUI( () => f_.host_.runCommand( cmdid ) ); }

		// The stand-in programs' runs, once there are nr of them
		string[] runs( int nr )
		{
			// Polls up to 200 times 50 ms, about ten seconds, for at least nr lines; on timeout it
			// returns whatever is there, so the assertion that follows shows the shortfall.
			string log = Path.Combine( tmp_, "runs.log" );
			for ( int i=0; i<200; i++, Thread.Sleep( 50 ) )
			{
				string[] lines = File.Exists( log ) ? File.ReadAllLines( log ) : new string[0];
				if ( lines.Length >= nr )
					return lines;
			}
			return File.Exists( log ) ? File.ReadAllLines( log ) : new string[0];
		}

		static string logged( Action a )
		{
			string msgs = "";
			// Every message is followed by "\n", which the EndsWith check on the ODBind.dll
			// message relies on.
			Action<string> onlog = msg => msgs += msg + "\n";
			PetrelLogger.Logged += onlog;
			// The handler is removed in finally even when a throws, so it never collects another
			// test's messages.
			try { a(); }
			finally { PetrelLogger.Logged -= onlog; }
			return msgs;
		}

		static void waitFor( Func<bool> cond )
		{
			for ( int i=0; i<200 && !cond(); i++ )
				Thread.Sleep( 50 );
			// The condition is checked once more after the wait, so a timeout fails the test
			// instead of passing silently.
			Assert.True( cond() );
		}

		[Fact]
		public void runODAndMachineLearningStartTheirPrograms()
		{
			Environment.SetEnvironmentVariable( "DTECT_APPL", inst_ );	// no setting: OpendTect's own variable
			Assert.Equal( "Done: " + RunODCommandHandler.ID, run( RunODCommandHandler.ID ) );
			Environment.SetEnvironmentVariable( "DTECT_APPL", null );
			Utils.PetrelSettings.ODInstLoc = inst_;
			run( MachineLearningCommandHandler.ID );
			string[] ran = runs( 2 );
			// Each line of the run log is one program run, with its arguments separated by tabs.
			Assert.Contains( "od_main.exe", ran );
			Assert.Contains( "od_DeepLearning_CC.exe\t--default_transl\tPetrelDirect", ran );

			// A setting that points at a folder with no installation makes RunOD log why instead
			// of starting anything.
			Utils.PetrelSettings.ODInstLoc = Path.Combine( tmp_, "NoOpendTect" );
			Assert.Contains( "Cannot find od_main.exe", logged( () => run( RunODCommandHandler.ID ) ) );
		}

		[Fact]
		public void settingsFormShowsSettingsAndLIBRequestsFillIt()
		{
			string root = makeDataRoot( "Root1", "S1", "S2" );
			Utils.PetrelSettings.ODBaseDirLoc = root;
			Utils.PetrelSettings.ODSurveyNm = "S1";
			// Both licence flags are cleared, so the form shows "Not available" until OpendTect
			// answers.
			ui_settings.hasprolic_ = ui_settings.hasmllic_ = false;
			// Reads the base folder, chosen survey and two licence fields on the UI thread, joined
			// with "|".
			Func<string> fields = () => f_.onUI( () =>
			{
				ui_settings dlg = LaunchSettingsCommandHandler.settsdlg_;
				return string.Join( "|", dlg.SurveyBaseDirNmFld.Text, dlg.SurveyListDropDownBox.SelectedItem,
						    dlg.ProLicFld.Text, dlg.MLLicFld.Text );
			} );

			using ( var od = new OD() )
			{
				run( LaunchSettingsCommandHandler.ID );
				Assert.True( f_.onUI( () => LaunchSettingsCommandHandler.settsdlg_.Visible ) );
				waitFor( () => ui_settings.ismousecurwait_ );	// OpendTect is connected: waits for its answer
				Assert.Equal( root + "|S1|Not available|Not available", fields() );

				string root2 = makeDataRoot( "Root2", "T1", "T2" );
				// Fields are separated by backquotes: the data root, the survey's full path, then
				// each licensed feature. The form shows T2, taken from the path, and base_dir
				// below sends its values unquoted.
				string fulldata = "INF LIB Data`Settings`full_data`\"" + root2 + "\"`\"" + Path.Combine( root2, "T2" ) + "\"`PRO`ML";
				Assert.Equal( "received", OD.ok( od.request( fulldata ) ).getString() );
				Assert.Equal( root2 + "|T2|Available|Available", fields() );
				// The answer ends the wait cursor, and the new root and survey are also stored in
				// the settings.
				Assert.False( ui_settings.ismousecurwait_ );
				Assert.Equal( new[] { root2, "T2" }, new[] { Utils.PetrelSettings.ODBaseDirLoc, Utils.PetrelSettings.ODSurveyNm } );

				Assert.Equal( "received", OD.ok( od.request( "INF LIB Data`Settings`base_dir`" + root + "`S2" ) ).getString() );
				Assert.StartsWith( root + "|S2|", fields() );

				// The flags are cleared first, so only this request's PRO can mark a licence
				// available.
				ui_settings.hasprolic_ = ui_settings.hasmllic_ = false;
				OD.ok( od.request( "INF LIB Data`Settings`lic_check`PRO`" ) );
				Assert.EndsWith( "|Available|Not available", fields() );

				Assert.Equal( "lic_check", OD.ok( od.request( "INF LIB Data`Settings`survey_createtemp" ) ).getString() );
				// settsdlg_ is static, so the dialog is closed on the UI thread to keep it from
				// staying open into later tests.
				f_.onUI( () => LaunchSettingsCommandHandler.settsdlg_.Close() );
			}
		}

		[Fact]
		public void sharedLibChecksSurveysMakesTheProjectSurveyAndFindsNoLicence()
		{
			Utils.PetrelSettings.ODInstLoc = inst_;
			SharedLib lib = new SharedLib( false );
			string root = makeDataRoot( "Root", "S1" );
			string s1 = Path.Combine( root, "S1" );
			// A failed check leaves its reason in lastError, and the survey folder and the data
			// root each pass only their own check.
			Assert.True( lib.isSurveyDataDir( s1 ) );
			Assert.False( lib.isSurveyDataDir( root ) );
			Assert.Contains( "not an OpendTect survey folder", lib.lastError() );
			Assert.True( lib.isValidODDataRoot( root ) );
			Assert.False( lib.isValidODDataRoot( s1 ) );

			Assert.Empty( lib.getInstalledFeatures() );
			Assert.False( lib.checkLicForFeature( SharedLib.FeatureNm.ML ) );
			Assert.Contains( "No licence", lib.lastError() );

			// With no arguments, the survey is made under the temp folder's
			// Petrel/<project>.ptd/OpendTect/<project> and written as the current survey into the
			// personal folder set by the constructor.
			Assert.True( lib.createTempSurveyAndActivate() );
			string projsurvey = Path.Combine( Path.GetTempPath(), "Petrel", f_.project.Name + ".ptd", "OpendTect", f_.project.Name );
			Assert.True( lib.isSurveyDataDir( projsurvey ) );
			Assert.Equal( projsurvey, File.ReadAllText( Path.Combine( tmp_, ".od", "survey" ) ).Trim() );

			lib.installLicense();
			// This test's run log starts empty, so the licence installer must be its only run.
			Assert.Equal( new[] { "od_LicInstall.exe" }, runs( 1 ) );
			lib.closeModule();
		}

		[Fact]
		public void sharedLibFailsWithoutBinFolder()
		{
			// Without a bin folder every SharedLib call must report failure rather than throw;
			// loadModule's missing-library message must be the last one logged.
			Utils.PetrelSettings.ODInstLoc = Path.Combine( tmp_, "NoOpendTect" );
			SharedLib lib = new SharedLib( true );
			string s1 = Path.Combine( makeDataRoot( "Root", "S1" ), "S1" );
			Assert.False( lib.isSurveyDataDir( s1 ) );
			Assert.False( lib.createTempSurveyAndActivate( "New", tmp_ ) );
			Assert.Empty( lib.getInstalledFeatures() );
			Assert.EndsWith( "Missing ODBind.dll at the specified location\n", logged( () => Assert.False( lib.loadModule( "ODBind" ) ) ) );
			Assert.False( lib.reInitInstDir( tmp_ ) );	// no libraries there
			// The failed createTempSurveyAndActivate call must not have left its New folder
			// behind.
			Assert.False( Directory.Exists( Path.Combine( tmp_, "New" ) ) );
		}

		[Fact]
		public void radioButtonControllerSetsPairWithoutFiringHandler()
		{
			// The handler counts calls: fired must stay 0 through both setBoolValue calls, so the
			// controller sets the pair without raising it, and each button always ends opposite to
			// the other.
			f_.onUI( () =>
			{
				RadioButton yes = new RadioButton(), no = new RadioButton();
				int fired = 0;
				RadioButtonController rbc = new RadioButtonController( yes, no, ( s, e ) => fired++ );
				rbc.setBoolValue( true );
				Assert.True( yes.Checked && !no.Checked && rbc.getBoolvalue() );
				rbc.setBoolValue( false );
				Assert.True( !yes.Checked && no.Checked && !rbc.getBoolvalue() );
				Assert.Equal( 0, fired );
				yes.Checked = true;	// the user's click does fire it
				Assert.Equal( 1, fired );
			} );
		}
	}
}
