// Stand-in for the host program's upgrade utility library (Evritor.UpgradeUtility) and for the Eurombus OPC server,
// which reads Modbus registers from devices on the network: here each device is a table of registers held in memory.
using System;
using System.Collections.Generic;

namespace Evritor.UpgradeUtility
{
    public class DeviceStatus
    {
        public VersionInfo version;
    }

    public class VersionInfo
    {
        // version strings such as "5.02"
        public String device;
        public String boot;
    }

    public class FirmwareCompatibility
    {
        #region Public Methods

        // an upgrade file below major version 5 may not go onto a device whose firmware or boot is already at 5 or above
        public Boolean IstheEPackDeviceDowngradeAllowedForMajorVersionFive(String deviceVersion, String upgradeVersion, String bootVersion)
        {
            if (GetMajorVersion(upgradeVersion) < 5 && (GetMajorVersion(deviceVersion) >= 5 || GetMajorVersion(bootVersion) >= 5))
                return false;

            return true;
        }

        #endregion Public Methods

        #region Private Methods

        private static int GetMajorVersion(String version)
        {
            return Int32.Parse(version.Split('.')[0]);
        }

        #endregion Private Methods
    }

    public class EurombusOPCService
    {
        #region Private Members

        // the 16-bit registers of each device, keyed by its IP address
        private readonly Dictionary<String, UInt16[]> _devices = new Dictionary<String, UInt16[]>();

        #endregion Private Members

        #region Public Methods

        // fills a device's registers from startRegister on; the device answers at IP from then on
        public void WriteRegisters(String IP, int startRegister, UInt16[] values)
        {
            UInt16[] registers;
            if (!_devices.TryGetValue(IP, out registers))
                registers = new UInt16[0];
            if (registers.Length < startRegister + values.Length)
                Array.Resize(ref registers, startRegister + values.Length);

            Array.Copy(values, 0, registers, startRegister, values.Length);
            _devices[IP] = registers;
        }

        // result: the registers startRegister to startRegister + count - 1 as four-digit hex values joined by commas
        public Boolean BlockReadMODBUSBytesDirectlyFromDevice(String IP, int modbusAddress, int startRegister, int count, out String result)
        {
            result = String.Empty;

            UInt16[] registers;
            if (!_devices.TryGetValue(IP, out registers) || startRegister + count > registers.Length)
                return false;

            List<String> values = new List<String>();
            for (int i = startRegister; i < startRegister + count; i++)
                values.Add(registers[i].ToString("X4"));

            result = String.Join(",", values);
            return true;
        }

        #endregion Public Methods
    }
}
