using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using Evritor.UpgradePluginContract;
using Evritor.UpgradeUtility;

namespace Evritor.UpgradeHost
{
    // The host's part in short: loads the upgrade plug-ins of a device type through MEF and runs their jobs on a stand-in device
    public static class Program
    {
        #region Public Methods

        public static int Main(String[] args)
        {
            if (args.Length < 6)
            {
                Console.WriteLine("Usage: UpgradeHost IP DeviceType FWNumeric(hex) DeviceVersion BootVersion UpgradeFileVersion [QuickCode ...]");
                return 1;
            }

            // the device answers at its IP with the QuickCodes from register 3400 on
            EurombusOPCService opcService = new EurombusOPCService();
            if (args.Length > 6)
            {
                UInt16[] quickCodes = new UInt16[args.Length - 6];
                for (int i = 0; i < quickCodes.Length; i++)
                    quickCodes[i] = UInt16.Parse(args[i + 6]);
                opcService.WriteRegisters(args[0], 3400, quickCodes);
            }

            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "*UpgradePlugin.dll"));
            List<IUpgradePlugin> plugins = new List<IUpgradePlugin>();
            AddPlugins<IFirmwareUpgradePlugin>(container, args[1], plugins);
            AddPlugins<IBootUpgradePlugin>(container, args[1], plugins);
            if (plugins.Count == 0)
            {
                Console.WriteLine("No upgrade plug-in for device type " + args[1]);
                return 1;
            }

            FirmwareUpgradeDeviceInfo deviceInfo = new FirmwareUpgradeDeviceInfo { DeviceInfo = new DeviceInfo { Type = args[1], FWNumeric = Convert.ToInt32(args[2], 16), IP = args[0] } };
            IniFileAvailableFirmwareUpgradeData iniFileData = new IniFileAvailableFirmwareUpgradeData { DeviceVersion = args[5] };
            foreach (IUpgradePlugin plugin in plugins)
            {
                plugin.Initialise(deviceInfo, opcService, iniFileData);

                Console.WriteLine("== " + plugin.UpgradeName);
                Console.WriteLine("Cloning: " + plugin.SupportsCloning);
                if (plugin is IBootUpgradePlugin)
                    Console.WriteLine("Boot upgrade: " + ((IBootUpgradePlugin)plugin).SupportsBootUpgrade);
                Console.WriteLine("Comms config password: " + plugin.SupportsCommsConfigPassword + " (" + plugin.NameOfPassword + ")");
                Console.WriteLine("Leave uninitialised at end of upgrade: " + plugin.LeavesDeviceInUninitialisedStateAtEndOfUpgrade);
                Console.WriteLine("Manual action after upgrade: " + plugin.IsManualPostUpgradeActionByUserRequired());
                Console.WriteLine("Switch to static IP: " + plugin.SupportsOrRequiresSwitchingToStaticIP);
                if (plugin is IFirmwareUpgradePlugin)
                {
                    DeviceStatus deviceStatus = new DeviceStatus { version = new VersionInfo { device = args[3], boot = args[4] } };
                    Console.WriteLine("Upgrade " + args[5] + " on device " + args[3] + " boot " + args[4] + " compatible: " + ((IFirmwareUpgradePlugin)plugin).IsUpgradeDowngradeCompatible(deviceStatus));
                }

                Console.WriteLine("PreUpgradeChecks: " + plugin.PreUpgradeChecks(10));
                Console.WriteLine("PostUpgradeChecks: " + plugin.PostUpgradeChecks(90));
            }
            return 0;
        }

        #endregion Public Methods

        #region Private Methods

        // the exports of type T whose DeviceType metadata matches the device type
        private static void AddPlugins<T>(CompositionContainer container, String deviceType, List<IUpgradePlugin> plugins) where T : IUpgradePlugin
        {
            foreach (Lazy<T, IDictionary<String, Object>> export in container.GetExports<T, IDictionary<String, Object>>())
            {
                if ((String)export.Metadata["DeviceType"] == deviceType)
                    plugins.Add(export.Value);
            }
        }

        #endregion Private Methods
    }
}
