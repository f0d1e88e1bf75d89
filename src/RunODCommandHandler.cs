/*
 * Petrel command, always enabled, that starts the external program od_main.exe with no arguments
 * through Utils.ODInstallation.executeProgram. It is registered under the ID string
 * alroRio.CommServer.RunOD.
 */
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;

namespace galvoVan
{
    internal class RunODCommandHandler : SimpleCommandHandler
    {
        internal static string ID = "alroRio.CommServer.RunOD";

        public override bool CanExecute(Context context)
        {
            return true;
        }

        public override void Execute(Context context)
        {
            Utils.MachineCommand cmd = new Utils.MachineCommand("od_main.exe");
            Utils.ODInstallation.executeProgram(cmd);
        }
    }
}
