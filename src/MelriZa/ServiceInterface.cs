/*
 * Exposes two functions from FWUpdaterDLL.dll through instance methods that forward directly, with
 * no retries or exception handling. One passes a service name and returns the native bool, and the
 * other fills three bool flags by reference.
 */
using System.Runtime.InteropServices;

namespace MelriZa
{
    public class ServiceInterface
    {
        [DllImport("FWUpdaterDLL.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool DoStopSvc(string servicename);


        [DllImport("FWUpdaterDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void HaveBT(ref bool havebt, ref bool bton,ref bool supportble);
        public bool StopSvc(string servicename)
        {
            return DoStopSvc(servicename);
        }

        public void haveBT(ref bool havebt, ref bool bton, ref bool supportble)
        {
            HaveBT(ref havebt, ref bton, ref supportble);
        }

    }
}
