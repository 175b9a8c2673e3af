using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Checks for a Sentinel RMS license manager on this machine and whether another host answers.
    /// </summary>
    public class LocalServerChecker : ILocalServerChecker
    {
        private readonly string _licManagerServiceName = "Sentinel RMS License Manager";

        /// <summary>
        /// True when a service of that display name is installed here; the name is compared
        /// without case.
        /// </summary>
        public bool IsLocalLicServer
        {
            get
            {
                try
                {
                    return ServiceController.GetServices().Any(s => string.Compare(s.DisplayName, _licManagerServiceName, StringComparison.OrdinalIgnoreCase) == 0);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when the host answers an ICMP echo; a name that can't be resolved gives false.
        /// </summary>
        public bool Ping(string host)
        {
            try
            {
                using (var ping = new Ping())
                {
                    return ping.Send(host).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
