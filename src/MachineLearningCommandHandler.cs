/*
 * Petrel command, always enabled, that launches the external program od_DeepLearning_CC.exe
 * through Utils.ODInstallation.executeProgram, passing the keyed argument default_transl with the
 * value PetrelDirect.
 */
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;

namespace galvoVan
{
    internal class MachineLearningCommandHandler : SimpleCommandHandler
    {
        internal static string ID = "alroRio.CommServer.RunML";

        public override bool CanExecute(Context context)
        {
            return true;
        }

        public override void Execute(Context context)
        {
            Utils.MachineCommand cmd = new Utils.MachineCommand("od_DeepLearning_CC.exe");
            cmd.addKeyedArgWithSpace("default_transl","PetrelDirect");
            Utils.ODInstallation.executeProgram(cmd);
        }
    }
}
