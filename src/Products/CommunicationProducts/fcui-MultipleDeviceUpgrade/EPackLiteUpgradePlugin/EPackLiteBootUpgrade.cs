/*
 * Plugs into a device-upgrade host as the boot-upgrade handler for devices tagged "EPackLite",
 * mostly by overriding capability queries with fixed answers or with bit tests on the device's
 * numeric firmware value. Before the upgrade, PreUpgradeChecks reads 28 QuickCode values from the
 * device and stores them in three index-aligned lists: value, display slot and description.
 * ReportQuickCodeValues walks those lists by display slot, logging described entries one by one
 * and joining undescribed ones into a single clone code. PostUpgradeChecks repeats that report
 * under a manual-restore warning, so it prints values only if PreUpgradeChecks ran first on the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using Evritor.CommonServices;
using Evritor.UpgradePluginContract;
using Evritor.UpgradeUtility;

namespace Evritor.EPackLiteUpgradePlugin
{
    /// <summary>
    /// The Export attribute and the "DeviceType" metadata let the host find this class as a
    /// boot-upgrade plugin for the "EPackLite" tag.
    /// </summary>
    [Export(typeof(IBootUpgradePlugin))]
    [ExportMetadata("DeviceType", "EPackLite")]
    public class EPackLiteBootUpgrade : IBootUpgradePlugin
    {
        #region Private Members

        /// <summary>
        /// The three lists are parallel: index k in QC_Values, QC_Descriptions and QC_DisplayOrder
        /// describes the k-th token read from the device, so they must always be appended together.
        /// All three stay null until PreUpgradeChecks runs.
        /// </summary>
        protected List<Int64> QC_Values;
        /// <summary>
        /// An empty description sends the value into the clone code instead of onto its own report
        /// line.
        /// </summary>
        protected List<string> QC_Descriptions;
        /// <summary>
        /// Display slot per value; ReportQuickCodeValues only visits slots 0 up to Count-1, so a
        /// slot of -1 keeps the entry out of the report entirely.
        /// </summary>
        protected List<int> QC_DisplayOrder;

        #endregion Private Members

        #region Protected Methods

        /// <summary>
        /// Returns a constant false, so the host sees no cloning support for this device.
        /// </summary>
        protected override bool DeviceSupports_Cloning()
        {
            return false;
        }

        /// <summary>
        /// Returns a constant true, marking this device as boot-upgradable.
        /// </summary>
        protected override bool DeviceSupports_BootUpgrade()
        {
            return true;
        }

        /// <summary>
        /// Prefers the type string reported by the device and falls back to "EPackLite" when the
        /// info objects are missing or the type is empty. The name feeds the upgrade name and every
        /// report heading.
        /// </summary>
        protected override String GetDeviceName()
        {
            if (_firmwareUpgradeDeviceInfo != null && _firmwareUpgradeDeviceInfo.DeviceInfo != null && _firmwareUpgradeDeviceInfo.DeviceInfo.Type != String.Empty)
                return (_firmwareUpgradeDeviceInfo.DeviceInfo.Type);
            else
                return ("EPackLite");
        }

        /// <summary>
        /// For example, a device type of "EPackLite" yields "EPackLite Boot Upgrade".
        /// </summary>
        protected override String GetUpgradeName()
        {
            return (GetDeviceName() + " Boot Upgrade");
        }

        /// <summary>
        /// Decides from two bit tests on FWNumeric. Unlike GetDeviceName, it does not null-check
        /// _firmwareUpgradeDeviceInfo, so the device info must already be set when this is called.
        /// </summary>
        protected override Boolean DoesDeviceSupportCommsConfigPassword()
        {
            // Masking with 0xF00 keeps only bits 8 to 11: 0x0612 gives 0x600 and passes, while
            // 0x0465 gives 0x400 and falls through to the second test.
            if ((_firmwareUpgradeDeviceInfo.DeviceInfo.FWNumeric & 0xF00) >= 0x600)  // this works for high significant bytes up and including x06
            {
                return true;
            }
            else
            {
                // supports a password on all version 4.00.06+ and all versions 4.04.16+
                if ((_firmwareUpgradeDeviceInfo.DeviceInfo.FWNumeric & 0xFF0) == 0x060)
                    return true;
            }
            // Reached only when both tests fail. For 0x0465, the value masked with 0xFF0 is 0x460,
            // not 0x060, so the result is false; 0x0063 would instead have passed the second test.
            return false;
        }

        /// <summary>
        /// Mirrors DoesDeviceSupportCommsConfigPassword test for test, so the two must change
        /// together. Firmware values passing either bit test get "Comms Config Password"; all
        /// others keep the default label.
        /// </summary>
        protected override String GetNameOfPassword()
        {
            // Default label, kept when neither bit test matches.
            String password_name = "Firmare Upgrade Password";
            if ((_firmwareUpgradeDeviceInfo.DeviceInfo.FWNumeric & 0xF00) >= 0x600)  // this works for high significant bytes up and including x06
                password_name = "Comms Config Password";
            else
            {
                // supports a password on all version 4.00.06+ and all versions 4.04.16+
                if ((_firmwareUpgradeDeviceInfo.DeviceInfo.FWNumeric & 0xFF0) == 0x060)
                    password_name = "Comms Config Password";
            }

            return (password_name);
        }

        protected override Boolean DeviceSupports_LeaveDeviceInUninitialisedStateAtEndOfUpgrade()
        {
            return true;
        }

        /// <summary>
        /// Always asks for a manual user step after the upgrade, in line with PostUpgradeChecks
        /// telling the user to re-enter the QuickCodes by hand.
        /// </summary>
        public override bool IsManualPostUpgradeActionByUserRequired()
        {
            return true;
        }

        protected override Boolean DHCP_SelfAssigned_LinkLocal_Address_Handling_DoesDeviceSupportOrRequireSwitchingtoStaticIP()
        {
            return false;
        }

        #endregion Protected Methods

        #region IUpgradePlugin Members

        /// <summary>
        /// Captures the QuickCode configuration before the boot upgrade so it can be shown again
        /// afterwards. Returns true only when the block read succeeds and every token parses; a
        /// failed read or any exception returns false.
        /// </summary>
        public override bool PreUpgradeChecks(int iProgressBarPosition)
        {
            String result;

            // Fresh lists are made on each call, so a repeated run discards earlier values. They
            // are created before the try, so even a failed read leaves empty, non-null lists and a
            // later report prints nothing.
            QC_Descriptions = new List<String>();
            QC_Values = new List<Int64>();
            QC_DisplayOrder = new List<int>();

            try
            {
                // Read the data block
                // Get the current net configuration and startup error status from the device
                // -------------------------------------------------------------------------------------------------------------
                int iNumberOfVariables = 28;

                //read QuickCode parameters from device
                if (_eurombusOPCService.BlockReadMODBUSBytesDirectlyFromDevice(_firmwareUpgradeDeviceInfo.DeviceInfo.IP, 0, 3400, iNumberOfVariables, out result))
                {
                    // The service hands back the block as one comma-separated string, which is
                    // split into one token per variable.
                    String[] sSplitQuickCodes = result.Split(',');

                    // Running token index that picks the switch case. It advances on every token,
                    // so token k always lands in case k.
                    int i = 0;
                    // Store the net configuration parameters,
                    foreach (string value in sSplitQuickCodes)
                    {
                        // Base-16 parse: "1A" becomes 26 and "F0" becomes 240. A token that is not
                        // valid hex throws; the catch then logs it and the whole check returns
                        // false.
                        int QuickCodeValue = Convert.ToInt32(value, 16); // the passed value is a hex char so need to convert it here

                        // The post-increment tests the old index, so the first token hits case 0.
                        // With no default case, tokens past index 27 are parsed but dropped, and a
                        // short reply simply leaves the lists shorter.
                        switch (i++)
                        {
                            // Cases 0 and 1 are the only entries with both a description and a
                            // visible slot, so they are the only values printed on their own line.
                            case 0: // nominal voltage
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(0);
                                QC_Descriptions.Add("V Nominal");
                                break;

                            case 1: // nominal current
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(1);
                                QC_Descriptions.Add("I Nominal"); 
                                break;

                            // Entries 2 to 5 here, and 8 to 15 further down, take visible slots
                            // with empty descriptions, so their values are joined into the clone
                            // code in slot order.
                            case 2: // energy optimiser
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(2);
                                QC_Descriptions.Add("");
                                break;

                            case 3: // heater type
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(3);
                                QC_Descriptions.Add(""); 
                                break;

                            case 4: // frequency                        
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(4);
                                QC_Descriptions.Add(""); 
                                break;

                            case 5: // control inputs source                        
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(5);
                                QC_Descriptions.Add(""); 
                                break;

                            // Indexes 6 and 7 get slot -1 and an empty description, so they appear
                            // neither as a line nor in the clone code.
                            case 6: // type of control                      
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1);
                                QC_Descriptions.Add("");
                                break;

                            case 7:                        
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1);
                                QC_Descriptions.Add("");
                                break;

                            case 8:  //assembly option
                                QC_Values.Add(QuickCodeValue);
                                // Slot numbering resumes at 6 because indexes 6 and 7 were hidden,
                                // keeping the visible slots 0 to 13 free of gaps.
                                QC_DisplayOrder.Add(6);
                                QC_Descriptions.Add(""); 
                                break;

                            case 9: // standard assembly option  
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(7);
                                QC_Descriptions.Add(""); 
                                break;

                            case 10:  // custom assembly option 1
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(8);
                                QC_Descriptions.Add("");
                                break;

                            case 11: // custom assembly option 2
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(9);
                                QC_Descriptions.Add("");
                                break;

                            case 12: // custom assembly option 3
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(10);
                                QC_Descriptions.Add("");
                                break;

                            case 13: // custom assembly option 4
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(11);
                                QC_Descriptions.Add("");
                                break;

                            case 14: // assembly option ?
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(12); 
                                QC_Descriptions.Add("");
                                break;

                            case 15: // custom assembly option 5
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(13); 
                                QC_Descriptions.Add(""); 
                                break;

                            // From here to index 27, every entry has a description but slot -1, so
                            // these values are stored yet never reported.
                            case 16:  // monitor clamp : current minimum 
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMinFM"); 
                                break;

                            case 17: // monitor clamp : temperature maximum
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxLT"); 
                                break;

                            case 18: // monitor clamp : analog input maximum
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxAna"); 
                                break;

                            case 19: // control clamp
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxCtrl"); 
                                break;

                            case 20: // monitor clamp : current maximum 
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxInom"); 
                                break;

                            case 21: // monitor clamp : digital input maximum
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxDig"); 
                                break;

                            case 22: // monitor clamp : loff maximum
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxCoupling"); 
                                break;

                            case 23: // monitor clamp : current fm
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMaxFM"); 
                                break;

                            case 24: // monitor clamp : current loff
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("QCMinCoupling"); 
                                break;

                            case 25: // monitor clamp : current vnom
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1);
                                QC_Descriptions.Add("QCMaxVNom"); 
                                break;

                            case 26:  //refersh
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("Refresh");
                                break;

                            case 27: // finish
                                QC_Values.Add(QuickCodeValue);
                                QC_DisplayOrder.Add(-1); 
                                QC_Descriptions.Add("Finish"); 
                                break;
                        }
                    }

                    // Reports immediately, so the values reach the log before the upgrade changes
                    // the device.
                    ReportQuickCodeValues(iProgressBarPosition);
                    return true;
                }
                // The block read failed; the lists stay empty and nothing is reported.
                return false;
            }
            catch (Exception exp)
            {
                // Only the message is logged; the exception goes no further and the caller just
                // sees false.
                LogManager.WriteMessage("Exception in PreUpgradeChecks function " + exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Always returns true. It reads nothing from the device and only replays, between
        /// separator lines, the values captured by PreUpgradeChecks.
        /// </summary>
        public override bool PostUpgradeChecks(int iProgressBarPosition)
        {
            String logAndProgressInfo;

            logAndProgressInfo = "-------------------------------------------------------------------------------------------";
            // Each message is passed both to UpdateLogInfoAndProgressInfo at the current progress
            // position and to LogManager.
            UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
            LogManager.WriteMessage(logAndProgressInfo);

            logAndProgressInfo = "Warning: Please manually restore " + GetDeviceName() + "'s configuration using the following QuickCodes";
            UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
            LogManager.WriteMessage(logAndProgressInfo);

            // Prints nothing if PreUpgradeChecks never ran or its read failed, leaving just the
            // warning between the separators.
            ReportQuickCodeValues(iProgressBarPosition);

            logAndProgressInfo = "-------------------------------------------------------------------------------------------";
            UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
            LogManager.WriteMessage(logAndProgressInfo);

            return true;
        }

        /// <summary>
        /// Does nothing when the lists are null or empty. Otherwise it writes a heading, then the
        /// described values in slot order, then one clone-code line.
        /// </summary>
        private void ReportQuickCodeValues(int iProgressBarPosition)
        {
                    
            // report quick codes for information
            if (QC_Values != null && QC_Values.Count > 0)
            {
                String logAndProgressInfo;

                // Extra help on assemblies
                logAndProgressInfo = GetDeviceName() + "'s QuickCode:";
                UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
                LogManager.WriteMessage(logAndProgressInfo);

                String QCCloneCode = String.Empty;
                // The outer loop walks slots 0 to Count-1, and the inner loop finds the entry
                // holding each slot, so output follows QC_DisplayOrder rather than read order.
                // With 28 entries, that is up to 28×28 comparisons.
                for (int j = 0; j < QC_Values.Count(); j++) // order the display to suit the translated device. Probably unecessary but safer.
                {
                    for (int i = 0; i < QC_Values.Count(); i++)
                    {
                        // The break below stops at the first match, so if two entries shared a
                        // slot, only the lower index would be used.
                        if (QC_DisplayOrder[i] == j)
                        {
                            // will report to OPC anything with a Description
                            // devices with 20 quickcodes don't have descriptions for all of them so build the clone code
                            if (QC_Descriptions[i].Length > 0)
                            {
                                // For example, a first stored value of 230 logs "V Nominal: 230".
                                logAndProgressInfo = QC_Descriptions[i] + ": " + QC_Values[i].ToString();
                                UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
                                LogManager.WriteMessage(logAndProgressInfo);
                            }
                            else
                                QCCloneCode += QC_Values[i].ToString();
                            break;
                        }
                    }
                }

                // Values are joined in decimal with no separator, so slot values 1, 12 and 3
                // produce "1123". This line is written even when the clone code is empty.
                logAndProgressInfo = "QuickCode Clone Code: " + QCCloneCode;
                UpdateLogInfoAndProgressInfo(logAndProgressInfo, logAndProgressInfo, iProgressBarPosition);
                LogManager.WriteMessage(logAndProgressInfo);
            }
        }
        #endregion IUpgradePlugin Members




    }
}
