/*
 * Builds a fixed-size settings window whose survey base folder field and survey drop-down mirror
 * Utils.PetrelSettings both ways, while two labels show the static PRO and ML licence flags. Edits
 * made by the user write to PetrelSettings, and its changed_ event re-reads them on the UI thread.
 * The updating_ flag keeps changes made by the code from echoing back. When the form is shown
 * while a work server reports OK, it turns on the wait cursor.
 */
namespace galvoVan
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Windows.Forms;

    // The settings form that the Settings command opens (not modal): OpendTect's survey
    // base folder, the surveys in it, and the PRO and ML licence state.
    // OpendTect fills it through its LIB requests (see NetworkCommPackage); its values
    // are those of Utils.PetrelSettings.
    internal class ui_settings : Form
    {
	internal static bool		hasprolic_ = false;
	internal static bool		hasmllic_ = false;
	/// <summary>
	/// Set by shownCB; closedCB clears it only while this form still has its wait cursor on.
	/// </summary>
	internal static bool		ismousecurwait_ = false;

	internal TextBox		SurveyBaseDirNmFld;
	internal ComboBox		SurveyListDropDownBox;
	internal Label			ProLicFld;
	internal Label			MLLicFld;
	Button				closebut_;
	/// <summary>
	/// True while the code itself changes fields or settings, so the change callbacks ignore the
	/// events this raises.
	/// </summary>
	bool				updating_;

	internal ui_settings()
	{
	    Text = "OpendTect settings";
	    FormBorderStyle = FormBorderStyle.FixedDialog;
	    MaximizeBox = false;
	    MinimizeBox = false;
	    ClientSize = new Size( 460, 170 );

	    addLabel( "Survey base folder", 12, 15 );
	    SurveyBaseDirNmFld = new TextBox();
	    SurveyBaseDirNmFld.SetBounds( 130, 12, 318, 22 );
	    Controls.Add( SurveyBaseDirNmFld );

	    addLabel( "Survey", 12, 47 );
	    SurveyListDropDownBox = new ComboBox();
	    SurveyListDropDownBox.DropDownStyle = ComboBoxStyle.DropDownList;
	    SurveyListDropDownBox.SetBounds( 130, 44, 318, 22 );
	    Controls.Add( SurveyListDropDownBox );

	    addLabel( "PRO licence", 12, 79 );
	    ProLicFld = addLabel( "", 130, 79 );
	    addLabel( "ML licence", 12, 103 );
	    MLLicFld = addLabel( "", 130, 103 );

	    closebut_ = new Button();
	    closebut_.Text = "Close";
	    closebut_.SetBounds( 376, 134, 72, 24 );
	    closebut_.Click += ( object s, EventArgs e ) => { Close(); };
	    Controls.Add( closebut_ );
	    CancelButton = closebut_;

	    // Runs before the handlers below are attached, so filling the fields does not write the
	    // settings back.
	    readSettings();
	    reInitLicFields();

	    SurveyBaseDirNmFld.TextChanged += baseDirChgCB;
	    SurveyListDropDownBox.SelectedIndexChanged += surveyChgCB;
	    // A static event holds this form until closedCB unsubscribes it.
	    Utils.PetrelSettings.changed_ += settingsChgCB;
	    Shown += shownCB;
	    FormClosed += closedCB;
	}

	Label addLabel( string txt, int x, int y )
	{
	    Label lbl = new Label();
	    lbl.Text = txt;
	    lbl.AutoSize = true;
	    lbl.Location = new Point( x, y );
	    Controls.Add( lbl );
	    return lbl;
	}

	internal void reInitLicFields()
	{
	    ProLicFld.Text = hasprolic_ ? "Available" : "Not available";
	    MLLicFld.Text = hasmllic_ ? "Available" : "Not available";
	}

	// The surveys of a base folder: its sub-folders that hold an OpendTect '.survey' file
	internal static string[] getSurveyNames( string basedir )
	{
	    // A blank or nonexistent folder gives an empty list, which empties the drop-down.
	    if ( string.IsNullOrWhiteSpace(basedir) || !Directory.Exists(basedir) )
		return new string[0];

	    System.Collections.Generic.List<string> nms = new System.Collections.Generic.List<string>();
	    foreach ( string dir in Directory.GetDirectories(basedir) )
	    {
		if ( File.Exists(Path.Combine(dir,".survey")) )
		    nms.Add( Path.GetFileName(dir) );
	    }
	    // Case-insensitive ordinal order: "b", "A", "c" becomes "A", "b", "c".
	    nms.Sort( StringComparer.OrdinalIgnoreCase );
	    return nms.ToArray();
	}

	void fillSurveyList( string tosel )
	{
	    // Restores the earlier value rather than clearing it, because readSettings calls this with
	    // updating_ already set.
	    bool wasupdating = updating_;
	    updating_ = true;
	    SurveyListDropDownBox.Items.Clear();
	    SurveyListDropDownBox.Items.AddRange( getSurveyNames(SurveyBaseDirNmFld.Text) );
	    // A name not in the new list gives -1, which leaves nothing selected.
	    int idx = string.IsNullOrEmpty(tosel) ? -1 : SurveyListDropDownBox.Items.IndexOf( tosel );
	    SurveyListDropDownBox.SelectedIndex = idx;
	    updating_ = wasupdating;
	}

	void readSettings()
	{
	    updating_ = true;
	    string basedir = Utils.PetrelSettings.ODBaseDirLoc;
	    SurveyBaseDirNmFld.Text = basedir == null ? "" : basedir;
	    fillSurveyList( Utils.PetrelSettings.ODSurveyNm );
	    updating_ = false;
	}

	void baseDirChgCB( object sender, EventArgs e )
	{
	    if ( updating_ )
		return;

	    // The current survey stays selected if the new folder also holds a survey of that name.
	    object cursel = SurveyListDropDownBox.SelectedItem;
	    fillSurveyList( cursel == null ? null : cursel.ToString() );
	    // If the assignment raises changed_, settingsChgCB ignores it instead of re-reading.
	    updating_ = true;
	    Utils.PetrelSettings.ODBaseDirLoc = SurveyBaseDirNmFld.Text;
	    updating_ = false;
	}

	void surveyChgCB( object sender, EventArgs e )
	{
	    if ( updating_ )
		return;

	    object cursel = SurveyListDropDownBox.SelectedItem;
	    updating_ = true;
	    Utils.PetrelSettings.ODSurveyNm = cursel == null ? "" : cursel.ToString();
	    updating_ = false;
	}

	void settingsChgCB()
	{
	    if ( updating_ || IsDisposed )
		return;

	    // The event may fire on another thread. The call is posted to the UI thread, where this
	    // method runs again and rechecks updating_ and IsDisposed.
	    if ( InvokeRequired )
		BeginInvoke( new Action(settingsChgCB) );
	    else
		readSettings();
	}

	// OpendTect answers through its LIB requests while it is connected:
	// show the wait cursor until the first one arrives.
	void shownCB( object sender, EventArgs e )
	{
	    if ( !isODConnected() )
		return;

	    ismousecurwait_ = true;
	    UseWaitCursor = true;
	}

	void closedCB( object sender, FormClosedEventArgs e )
	{
	    Utils.PetrelSettings.changed_ -= settingsChgCB;
	    if ( UseWaitCursor )
		ismousecurwait_ = false;
	}

	static bool isODConnected()
	{
	    PetrelAccesser pa = Module.petrelaccesser_;
	    if ( pa == null )
		return false;

	    // The server list is read under its lock, and the first server whose isOK() is true counts
	    // as connected.
	    lock ( pa.workserverslock_ )
	    {
		foreach ( WorkServer ws in pa.workservers_ )
		{
		    if ( ws.isOK() )
			return true;
		}
	    }
	    return false;
	}
    }
}
