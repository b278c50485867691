/*
 * Registers at most one module per runtime type name, ignoring later ones of the same type;
 * ClearAll calls Clear on each registered module and keeps them registered.
 */
using System.Collections.Generic;

namespace IXMETEC.Module
{
    public static class ModuleManager
    {
        public static void AddModule(IModule module)
        {
            var name = module.GetType().Name;
            if (Modules.ContainsKey(name)) return;
            Modules.Add(name, module);
        }
        public static void ClearAll()
        {
            foreach (var name in Modules.Keys)
            {
                Modules[name].Clear();
            }
        }

        private static Dictionary<string, IModule> Modules = new Dictionary<string, IModule>();
    }
}
