/*
 * Petrel command that starts the Module. It is enabled only while Module.isOperational reports
 * false, which makes it the counterpart of the stop command.
 */
namespace galvoVan
{
    internal class StartCommandHandler : Slb.Ocean.Petrel.Commands.SimpleCommandHandler
    {
        public override bool CanExecute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            return !Module.isOperational();
        }

        public override void Execute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            Module.start();
        }

        internal static string ID = "alroRio.CommServer.Start";
    }
}
