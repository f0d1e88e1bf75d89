/*
 * Opens the settings window when this Petrel command runs. The command is always enabled, and each
 * run creates a new window and stores it in the static settsdlg_ field.
 */
namespace galvoVan
{
    internal class LaunchSettingsCommandHandler : Slb.Ocean.Petrel.Commands.SimpleCommandHandler
    {
        public static ui_settings settsdlg_ = null;

        public override bool CanExecute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            return true;
        }

        public override void Execute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            settsdlg_ = new ui_settings();
            settsdlg_.Show();
        }

        internal static string ID = "alroRio.CommServer.Settings";
    }
}
