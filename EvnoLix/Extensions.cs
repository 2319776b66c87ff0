/*
 * Implements AutoCAD's extension load and unload hooks with empty bodies, so loading or unloading
 * the assembly runs no setup or cleanup code.
 */
using Autodesk.AutoCAD.Runtime;

namespace EvnoLix
{
    public class Extensions : IExtensionApplication
    {
        public void Initialize()
        {          
        }

        public void Terminate()
        {          
        }
    }
}
