// Stand-in for the host program's plug-in contract (Evritor.UpgradePluginContract): the base classes that the upgrade
// plug-ins derive from and export themselves as, and the data that the host hands them.
using System;
using System.Collections.Generic;
using Evritor.UpgradeUtility;

namespace Evritor.UpgradePluginContract
{
    public class DeviceInfo
    {
        public String Type { get; set; }
        public int FWNumeric { get; set; }
        public String IP { get; set; }
    }

    public class FirmwareUpgradeDeviceInfo
    {
        public DeviceInfo DeviceInfo { get; set; }
    }

    public class IniFileAvailableFirmwareUpgradeData
    {
        // the upgrade file's firmware version, such as "4.06"
        public String DeviceVersion { get; set; }
    }

    public abstract class IUpgradePlugin
    {
        #region Protected Members

        protected FirmwareUpgradeDeviceInfo _firmwareUpgradeDeviceInfo;
        protected EurombusOPCService _eurombusOPCService;
        protected FirmwareCompatibility _firmwareCompatibility = new FirmwareCompatibility();
        protected IniFileAvailableFirmwareUpgradeData _iniFileAvailableFirmwareUpgradeData;

        #endregion Protected Members

        #region Private Members

        private readonly List<String> _logInfo = new List<String>();

        #endregion Private Members

        #region Public Properties

        // what the host's upgrade window shows: the log lines in order, the latest progress text and bar position
        public IReadOnlyList<String> LogInfo { get { return _logInfo; } }
        public String ProgressInfo { get; private set; }
        public int ProgressBarPosition { get; private set; }

        // the plug-in's answers, as the host reads them
        public String DeviceName { get { return GetDeviceName(); } }
        public String UpgradeName { get { return GetUpgradeName(); } }
        public Boolean SupportsCloning { get { return DeviceSupports_Cloning(); } }
        public Boolean SupportsCommsConfigPassword { get { return DoesDeviceSupportCommsConfigPassword(); } }
        public String NameOfPassword { get { return GetNameOfPassword(); } }
        public Boolean LeavesDeviceInUninitialisedStateAtEndOfUpgrade { get { return DeviceSupports_LeaveDeviceInUninitialisedStateAtEndOfUpgrade(); } }
        public Boolean SupportsOrRequiresSwitchingToStaticIP { get { return DHCP_SelfAssigned_LinkLocal_Address_Handling_DoesDeviceSupportOrRequireSwitchingtoStaticIP(); } }

        #endregion Public Properties

        #region Public Methods

        // the host hands the plug-in the device to upgrade, the OPC service that reads it and the upgrade file's data
        public void Initialise(FirmwareUpgradeDeviceInfo firmwareUpgradeDeviceInfo, EurombusOPCService eurombusOPCService, IniFileAvailableFirmwareUpgradeData iniFileAvailableFirmwareUpgradeData)
        {
            _firmwareUpgradeDeviceInfo = firmwareUpgradeDeviceInfo;
            _eurombusOPCService = eurombusOPCService;
            _iniFileAvailableFirmwareUpgradeData = iniFileAvailableFirmwareUpgradeData;
        }

        public abstract Boolean IsManualPostUpgradeActionByUserRequired();
        public abstract Boolean PreUpgradeChecks(int iProgressBarPosition);
        public abstract Boolean PostUpgradeChecks(int iProgressBarPosition);

        #endregion Public Methods

        #region Protected Methods

        protected abstract String GetDeviceName();
        protected abstract String GetUpgradeName();
        protected abstract Boolean DeviceSupports_Cloning();
        protected abstract Boolean DoesDeviceSupportCommsConfigPassword();
        protected abstract String GetNameOfPassword();
        protected abstract Boolean DeviceSupports_LeaveDeviceInUninitialisedStateAtEndOfUpgrade();
        protected abstract Boolean DHCP_SelfAssigned_LinkLocal_Address_Handling_DoesDeviceSupportOrRequireSwitchingtoStaticIP();

        protected void UpdateLogInfoAndProgressInfo(String logInfo, String progressInfo, int iProgressBarPosition)
        {
            _logInfo.Add(logInfo);
            ProgressInfo = progressInfo;
            ProgressBarPosition = iProgressBarPosition;
        }

        #endregion Protected Methods
    }

    public abstract class IFirmwareUpgradePlugin : IUpgradePlugin
    {
        public Boolean IsUpgradeDowngradeCompatible(DeviceStatus deviceSts)
        {
            return CheckUpgradeDowngradeCompatibility(deviceSts);
        }

        protected abstract Boolean CheckUpgradeDowngradeCompatibility(DeviceStatus deviceSts);
    }

    public abstract class IBootUpgradePlugin : IUpgradePlugin
    {
        public Boolean SupportsBootUpgrade { get { return DeviceSupports_BootUpgrade(); } }

        protected abstract Boolean DeviceSupports_BootUpgrade();
    }
}
