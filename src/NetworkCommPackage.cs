/*
 * Handles a library-group info request that arrives over the network. When the request matches
 * data_arg, it reads a sub-request and then positional arguments with nextArg. It writes those
 * values into the launch-settings dialog, the license flags in ui_settings, or the stored base
 * directory and survey name. Each handled path ends by sending an end packet for the request id.
 */
namespace galvoVan {
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using static galvoVan.Utils;
    using StringComparison = System.StringComparison;

    class NetworkCommPackage : DataAccessWorkPackage {

	private static String err() { return "Err"; }

	internal NetworkCommPackage( DataAccessContext ct ) : base( ct ) {}
	protected override CommandType commandType() { return CommandType.INF; }
	protected override CommandGroup commandGroup() { return CommandGroup.LIB; }

	protected override bool doInit() {
	    // Other requests skip all parsing and only get the "received" reply and the wait-cursor
	    // reset.
	    if( req_.Equals(data_arg,StringComparison.CurrentCultureIgnoreCase) ) {
		String subreq = nextArg();
		if( subreq.Equals("full_data") ) {
		    String fulldir = nextArg();
		    String survey = nextArg();
		    // An argument equal to err() is skipped, so that field keeps its current value.
		    if( !fulldir.Equals(err()) )
			LaunchSettingsCommandHandler.settsdlg_.SurveyBaseDirNmFld.Text = Utils.Str.unQuoteString( fulldir );
		    if( !survey.Equals(err()) ) {
			String surveynm = Path.GetFileName( Utils.Str.unQuoteString(survey) );
			LaunchSettingsCommandHandler.settsdlg_.SurveyListDropDownBox.SelectedItem = surveynm;
		    }
		    // The license arguments are positional, PRO first and then ML. A flag is only ever set
		    // here, never cleared.
		    if( nextArg().Equals("PRO") )
			ui_settings.hasprolic_ = true;
		    if( nextArg().Equals("ML") )
			ui_settings.hasmllic_ = true;
		}
		else if( subreq.Equals("lic_check") ) {
		    if( nextArg().Equals("PRO") )
			ui_settings.hasprolic_ = true;
		    if( nextArg().Equals("ML") )
			ui_settings.hasmllic_ = true;
		}
		else if( subreq.Equals("base_dir") ) {
		    String basedir = nextArg();
		    String surveyname = nextArg();
		    if( !basedir.Equals(err()) ) 
			Utils.PetrelSettings.ODBaseDirLoc = basedir;
		    if( !surveyname.Equals(err()) ) 
			Utils.PetrelSettings.ODSurveyNm = surveyname;
		}
		else if( subreq.Equals("survey_createtemp") || subreq.Equals("survey_new") ) {
		    // These sub-requests reply with a lic_check packet and return at once, so no
		    // "received" reply is sent and the wait cursor is left as is.
		    NetworkRequestPacket npack = new NetworkRequestPacket.SimpleFiller().add("lic_check",true).get(reqid_);
		    putEndPacket(npack); return true;
		}
		else
		    return false;

		// The license fields are refreshed only after a sub-request that may have changed the
		// flags.
		if( subreq.Equals("full_data") || subreq.Contains("lic_check" ) )
		    LaunchSettingsCommandHandler.settsdlg_.reInitLicFields();
	    }
	    NetworkRequestPacket np = new NetworkRequestPacket.SimpleFiller().add("received",true).get(reqid_);
	    putEndPacket(np);
	    if( ui_settings.ismousecurwait_ ) {
	    	Control control = Form.ActiveForm;
		if( control != null )
		    control.UseWaitCursor = false;
		ui_settings.ismousecurwait_ = false;
	    }
	    return true;
	}
    }


} // namespace
