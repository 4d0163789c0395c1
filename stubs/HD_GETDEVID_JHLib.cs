// Stand-in for the vendor COM library HD_GETDEVID_JHLib (device number of this computer):
// only the member that OneCertHelper calls. Not vendor code.
using Stubs;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace HD_GETDEVID_JHLib
{
    public class HDGetIDClass
    {
        /// <summary>An ID computed from this computer's name and network addresses.</summary>
        public string HD_GetDeviceID()
        {
            string ids = Environment.MachineName + string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a));
            return UsbKey.Hash(MD5.Create(), Encoding.UTF8.GetBytes(ids));
        }
    }
}
