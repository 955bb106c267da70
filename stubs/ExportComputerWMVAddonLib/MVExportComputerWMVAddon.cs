// Stand-in for the COM server ExportComputerWMVAddonLib (the computer WMV export engine).
// SaveEngine only creates the engine object; no member of it is called.
namespace ExportComputerWMVAddonLib
{
    public interface MVExportComputerWMVAddon
    {
    }

    public class MVExportComputerWMVAddonClass : MVExportComputerWMVAddon
    {
    }
}
