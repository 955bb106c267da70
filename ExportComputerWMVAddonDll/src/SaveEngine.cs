namespace ExportComputerWMVAddonDll
{
    class SaveEngine
    {
        /// <summary>
        /// Creating instances never creates another engine, because the field is static.
        /// </summary>
        public SaveEngine() 
        {
        }

        // Instance to created Export Computer WMV class.
        public static ExportComputerWMVAddonLib.MVExportComputerWMVAddon m_ExportComputerWMVEngine = new ExportComputerWMVAddonLib.MVExportComputerWMVAddonClass();
    };
}
