/*
 * Petrel command that calls Module.stop. It is offered only in the state where the start command
 * is disabled, so at any time exactly one of the two commands is enabled.
 */
namespace galvoVan
{
    internal class StopCommandHandler : Slb.Ocean.Petrel.Commands.SimpleCommandHandler
    {
        internal static string ID = "alroRio.CommServer.Stop";

        public override bool CanExecute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            //following returns true when module is operational
            return Module.isOperational();
        }

        public override void Execute(Slb.Ocean.Petrel.Contexts.Context context)
        {
            Module.stop();
        }
    }
}
