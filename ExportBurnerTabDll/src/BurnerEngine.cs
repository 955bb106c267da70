/*
 * Holds one shared burner tab instance, created on first use, that both dialogs here call.
 */
namespace ExportBurnerTabDll
{
    using ExportBurner = ExportBurnerTabLib;
    
    using System.Resources;

    internal class BurnerEngine
    {
        public static ExportBurner.MVExportBurnerTab m_ExportBurnerTab = new ExportBurner.MVExportBurnerTabClass();
    }
}
