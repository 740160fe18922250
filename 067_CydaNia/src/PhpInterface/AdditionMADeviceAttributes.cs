using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Web;
using System.Data.SqlClient;
using System.Data.Sql;

namespace PhpInterface
{
    public class AdditionMADeviceAttributes
     {
        //This class is created to find most accurate MACID
        //total number of macid found on system will be stored in this variable
        public int totalmacid;
        public int totalerik;
        //one holds the MACIDs of the IP-enabled adapters
        public string[] one = new string[255];
        public string two = "";
        public string three = "";
        //valud of macid will be stored in this variable
        public string macidvalue = "";
        public AdditionMADeviceAttributes()
        {
        }
         //This function gets all the active adapters on the system
        public string MainFunction()
         {
            try
             {
                //Get instance of all network adaptors
                 int j = 0;
                 ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                 ManagementObjectCollection col = mc.GetInstances();
                 foreach (ManagementObject mo in col)
                 {
                     // choose the the info which one contains a Macid and is IP enabled
                     if ((bool)mo["IPEnabled"] == true && mo["MACAddress"] != null)
                     {
                         //put that macid value into string array
                         one[j] = mo["MACAddress"].ToString();
                         j = ++j;
                     }
                 }
                 totalmacid = j;      
                    // Order matters. TestMACID sets three, and TestDeviceID compares against it.
                    // With j == 0, short-circuiting skips both WMI queries.
                    if (j > 0 && TestMACID() && TestDeviceID())
                    {
                        return macidvalue;
                    }
                    else
                    {
                        // Resets the field as well, so macidvalue always matches the returned
                        // value.
                        return (macidvalue = "");
                    }
            }
            catch (Exception ex)
                {
                    CydaNia.MATrace.WriteLine(CydaNia.MATrace.LogLevel.Engineering, "Could not get a valid MACID - please ensure that there are valid network devices on the machine." + ex);
                    return (macidvalue = "");
                }
         }
        //TestMAC function is to find out the Macid with the highest priority
        public bool TestMACID()
         {
            // Priority follows Win32_NetworkAdapter enumeration order, not the order of one. The
            // first adapter whose MAC matches any stored entry wins.
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapter");
             ManagementObjectCollection col = mc.GetInstances();
             //outer loop is to check all the instances in WMI of adapterclasses
             foreach (ManagementObject mo in col)
             {             
             //inner loop compares the adapter's MAC address with each one stored in one
                     for (int j = 0; j < totalmacid; j++)
                     {
                         // A failed comparison is logged and the loop moves on to the next entry.
                         try
                         {                         
                                 if ((mo["MACAddress"] != null) && (mo["MACAddress"].ToString() == one[j]))
                                 {
                                     //assign it to MacId because all the conditions are met
                                     macidvalue = one[j];
                                     three = macidvalue;
                                     return true;
                                 }                         
                         }
                         catch (Exception ex)
                         {
                             CydaNia.MATrace.WriteLine(CydaNia.MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to TestMACID with exception: {0}", ex));
                         }
                     }
                }
             return false;
            }

        /// <summary>
        /// Returns false only when a Win32_Bus Name equals the chosen MAC in three. With no bus
        /// instances it returns true.
        /// </summary>
        public bool TestDeviceID()
        {
            ManagementClass mc = new ManagementClass("Win32_Bus");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (mo["Name"] != null && mo["Name"].ToString() == three)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
