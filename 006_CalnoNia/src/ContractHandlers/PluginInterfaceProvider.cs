/*
 * Supplies the plugin interface to the command classes: the shared static one when it is set,
 * otherwise a new PluginInterface on each call.
 */
using CalnoNia.ContractHandlers.Interfaces;
namespace CalnoNia.ContractHandlers
{
    public class PluginInterfaceProvider
    {
        protected static IPluginInterface _pluginInterface;

        public static IPluginInterface CreateNewPluginInterface()
        {
            return _pluginInterface ?? new PluginInterface();
        }
    }
}
