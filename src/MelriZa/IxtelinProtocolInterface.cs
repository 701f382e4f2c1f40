/*
 * Wraps a native device-effect library in instance methods that take the device's vendor and
 * product IDs as hexadecimal strings, convert them to 16-bit values and call the matching native
 * function. Most wrappers share one retry loop. A native result of 2 counts as success, and 1
 * makes the wrapper sleep 100 ms and try again, for at most three attempts. Any other result ends
 * in failure. Failures, including bad ID strings and exceptions thrown by the native layer, reach
 * the caller as false or an empty string. The class holds no fields, so on this side calls need no
 * particular order.
 */
using System;
using System.Runtime.InteropServices;

namespace MelriZa
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. The imports are static but the
    /// wrappers are instance methods, so callers create an instance to use them.
    /// </summary>
    class IxtelinProtocolInterface
    {
        /// <summary>
        /// leng is passed by reference, so the native side can read it and also write a value back.
        /// [In, Out] marshals the pointer array in both directions, so entries written natively
        /// reach the caller's array.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void GetIxtelinDeviceInfo([In, Out] IntPtr[] sInfo, ref byte leng);

        /// <summary>
        /// Writes into the caller's byte array, and the wrapper below supplies eight bytes. Like
        /// every int-returning import here, its result is read by the wrappers as 2 for success and
        /// 1 for another attempt.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetDeviceFWversion(UInt16 vid, UInt16 pid, byte[] fw_version,bool is_dongle);

        /// <summary>
        /// Unlike most of the device calls, it takes no dongle flag. The level comes back through
        /// the ref byte.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetDeviceBatteryInfo(UInt16 vid, UInt16 pid, ref byte power);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceSerialNumber(UInt16 vid, UInt16 pid, byte[] serialnumber, bool is_dongle);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceSerialNumber(UInt16 vid, UInt16 pid, byte[] serialnumber, bool is_dongle);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceEdition(UInt16 vid, UInt16 pid, byte edition, byte layout, bool is_dongle);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceEdition(UInt16 vid, UInt16 pid, ref byte edition, ref byte layout, bool is_dongle);

        /// <summary>
        /// Both brightness wrappers always pass 0 for profile.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceBrightness(UInt16 vid, UInt16 pid, byte profile, byte regionid, byte brightness);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceBrightness(UInt16 vid, UInt16 pid, byte profile, byte regionid, ref byte brightness);

        /// <summary>
        /// The wrapper always passes 0 for modeparam.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDevMode(UInt16 vid, UInt16 pid, byte mode, byte modeparam);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceLEDOnOff(UInt16 vid, UInt16 pid, byte transid, byte regionid, bool bstatus);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetChromaEffect(UInt16 vid, UInt16 pid,
                                            byte profile,
                                            byte regionid,
                                            byte effectid,
                                            byte red,
                                            byte green,
                                            byte blue);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetChromaEffect(UInt16 vid, UInt16 pid,
                                                byte profile,
                                                byte regionid,
                                                ref byte effectid,
                                                ref byte red,
                                                ref byte green,
                                                ref byte blue);


        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ResetDevice(UInt16 vid, UInt16 pid,byte wparam,byte lparam);

        /// <summary>
        /// Returns nothing, so its wrapper has no result to check and no retry loop.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void OnChangedReportID(byte reportid);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetTWSConnectionState(ushort vid, ushort pid, byte state);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetTWSConnectionState(ushort vid, ushort pid, ref byte state);

        /// <summary>
        /// The buffer and its length travel separately; the native side learns the size only from
        /// length.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceMultipleFWVersion(ushort vid, ushort pid, byte[] version, int length);

        /// <summary>
        /// time is a 16-bit value, so it ranges from 0 to 65535 with no further check on this side.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetActiveTimeToSleep(ushort vid, ushort pid, ushort time);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetActiveTimeToSleep(ushort vid, ushort pid, ref ushort time);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetAutoSleepMode(ushort vid, ushort pid, bool enable);

        /// <summary>
        /// Passes straight through, with no retry loop or catch, so a missing library or entry
        /// point throws to the caller.
        /// </summary>
        public void GetIxtelinDevice(IntPtr[] info, ref byte leng)
        {
            GetIxtelinDeviceInfo(info, ref leng);
        }


        public string GetDevFwVersion(string sVID, string sPID,bool isDongle)
        {
            // Stays empty unless an attempt returns 2, so three results of 1 in a row give the
            // same empty string as a failure.
            string fw_ver_str = string.Empty;
            try
            {
                // Parses hexadecimal, so "1A2B" becomes 6699. A non-hex string throws
                // FormatException, which the catch turns into an empty result, while a null string
                // converts to 0 and the call still goes ahead.
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);
               
                // In an unchecked build the cast keeps only the low 16 bits, so "12345" (74565)
                // becomes 0x2345 (9029).
                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;
               

                // There are at most three attempts. Three results of 1 in a row mean 300 ms of
                // sleeping in total before the loop falls through.
                for (int i = 0; i < 3; i++)
                {
                    // A fresh buffer is used for each attempt, so bytes from a call that asked for
                    // a retry never reach the formatted result.
                    byte[] fw_version = new byte[8];
                    int ret = GetDeviceFWversion(iVid,iPid,fw_version,isDongle);
                    if (ret == 2)
                    {
                        fw_ver_str = string.Format("{0:D}.{1:D}.{2:D}.{3:D}-{4:D}.{5:D}.{6:D}.{7:D}",
                                fw_version[0],
                                fw_version[1],
                                fw_version[2],
                                fw_version[3],
                                fw_version[4],
                                fw_version[5],
                                fw_version[6],
                                fw_version[7]);
                        break;
                    }
                    else if (ret == 1)
                    {
                        // Only a result of 1 is retried, after a fixed 100 ms wait.
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        // Any result other than 1 or 2 ends the method at once without further
                        // attempts.
                        return "";
                    }

                }
                return fw_ver_str;

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// power is written only through the native call. If parsing the IDs fails first, the
        /// caller's value is left unchanged.
        /// </summary>
        public bool GetDeviceBatteryLevel(string sVID, string sPID, ref byte power)
        {

            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;
                // Uses the same three-attempt loop: 2 returns true, 1 sleeps and retries, and
                // anything else returns false.
                for (int i = 0; i < 3; i++)
                {
                    int ret = GetDeviceBatteryInfo(iVid, iPid, ref power);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            // Reached only when all three attempts returned 1.
            return false;

        }
        /// <summary>
        /// The serial bytes go to the native call unchanged, and their length is whatever the
        /// caller passes.
        /// </summary>
        public bool SetDevSerialNumber(string sVID, string sPID, byte[] serialnum, bool isdongle)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetDeviceSerialNumber(iVid, iPid, serialnum, isdongle);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            // Reached only after three results of 1.
            return false;
        }

        public string GetDevSerialNumber(string sVID, string sPID, bool isdongle)
        {
            string serialnumber = "";
            // One 16-byte buffer, created before the try, is shared by all attempts.
            byte[] sn_buf = new byte[16];
            try
            {

                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetDeviceSerialNumber(iVid, iPid, sn_buf, isdongle);

                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        // Decodes all 16 bytes as ASCII, so the string always has 16 characters.
                        // Unused zero bytes stay as NUL characters, and bytes above 127 become
                        // '?'.
                        serialnumber = System.Text.Encoding.ASCII.GetString(sn_buf);
                        break;

                    }
                    else
                        return "";


                }
            }
            catch
            {
                return "";
            }
            // Empty when all three attempts returned 1.
            return serialnumber;
        }



        /// <summary>
        /// edition and layout are sent together in a single native call, and isDongle is forwarded
        /// unchanged.
        /// </summary>
        public bool SetDevEdition(string sVID, string sPID ,
                                byte edition,
                                byte layout,
                                bool isDongle)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetDeviceEdition(iVid, iPid, edition, layout, isDongle);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Both outputs are filled by one native call. true means they came from an attempt that
        /// returned 2.
        /// </summary>
        public bool GetDevEdition(string sVID, string sPID,
                                ref byte edition,
                                ref byte layout,
                                bool isDongle)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetDeviceEdition(iVid, iPid, ref edition, ref layout, isDongle);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public bool SetDevBrightness(string sVID, string sPID,
                                     byte regionid,
                                    byte brightness)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    // Profile is fixed at 0, so this wrapper can reach only profile 0. The region
                    // and brightness pass through unchanged.
                    int ret = SetDeviceBrightness(iVid, iPid, 0,regionid, brightness);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public bool GetDevBrightness(string sVID, string sPID,
                                       byte regionid,
                                      ref byte brightness)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    // Reads from profile 0 only, which matches the profile that SetDevBrightness
                    // writes.
                    int ret = GetDeviceBrightness(iVid, iPid, 0,regionid, ref brightness);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public bool SetDeviceMode(string sVID, string sPID, byte byMode)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    // The mode parameter is fixed at 0, so callers choose only the mode byte.
                    int ret = SetDevMode(iVid, iPid, byMode, 0);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// transid, regionid and status are forwarded unchanged inside the usual retry loop.
        /// </summary>
        public bool SetDevLEDOnOff(string sVID, string sPID,
                                    byte transid,
                                    byte regionid,
                                    bool status)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetDeviceLEDOnOff(iVid, iPid, transid, regionid, status);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike the brightness wrappers, this one lets the caller choose the profile. The effect
        /// id and the three colour bytes are sent in one call.
        /// </summary>
        public bool SetDevChromaEffect(string sVID, string sPID,
                                        byte profile,
                                        byte regionid,
                                        byte effectid,
                                        byte red,
                                        byte green,
                                        byte blue)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetChromaEffect(iVid, iPid, profile, regionid,
                                         effectid,
                                         red,
                                         green,
                                         blue);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// The effect id and the three colour channels all come back through ref from a single
        /// native call.
        /// </summary>
        public bool GetDevChromaEffect(string sVID, string sPID, 
                                        byte profile,
                                        byte regionid,
                                        ref byte effectid,
                                        ref byte red,
                                        ref byte green,
                                        ref byte blue)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetChromaEffect(iVid, iPid, profile, regionid,
                                               ref effectid,
                                               ref red,
                                               ref green,
                                               ref blue);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }



        /// <summary>
        /// Both parameter bytes are forwarded unchanged. A result of 1 leads to another reset call
        /// after 100 ms.
        /// </summary>
        public bool ResetDev(string sVID, string sPID, byte wparam, byte lparam)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = ResetDevice(iVid, iPid, wparam,lparam);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Forwards the byte without parsing IDs, retrying or catching, so native exceptions reach
        /// the caller.
        /// </summary>
        public void report_id_changed(byte report_id)
        {
            OnChangedReportID(report_id);
        }

        /// <summary>
        /// Sends the state byte as given, using the standard three-attempt loop.
        /// </summary>
        public bool setTWSDevConnectionStatus(string sVID, string sPID, byte status)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetTWSConnectionState(iVid, iPid, status);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// status is filled through ref, and true means an attempt returned 2.
        /// </summary>
        public bool getTWSDevConnectionStatus(string sVID, string sPID, ref byte status)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetTWSConnectionState(iVid, iPid, ref status);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// The caller owns version and must keep length within version.Length, because only the
        /// array's own elements are marshaled to the native side.
        /// </summary>
        public bool getDevMultipleFWVersion(string sVID, string sPID, byte[] version, int length)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetDeviceMultipleFWVersion(iVid, iPid, version, length); 
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// time is sent as given, using the same retry loop as the other setters.
        /// </summary>
        public bool setAutoToSleepTime(string sVID, string sPID, ushort time)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetActiveTimeToSleep(iVid, iPid, time);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// time is filled through ref by the native call, and true means that call returned 2.
        /// </summary>
        public bool getAutoToSleepTime(string sVID, string sPID, ref ushort time)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = GetActiveTimeToSleep(iVid, iPid, ref time);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// The flag is forwarded unchanged, and the result follows the same 2/1/other rule.
        /// </summary>
        public bool setAutoToSleepMode(string sVID, string sPID, bool bEnable)
        {
            try
            {
                Int32 intVid = Convert.ToInt32(sVID, 16);
                Int32 intPid = Convert.ToInt32(sPID, 16);

                UInt16 iVid = (UInt16)intVid;
                UInt16 iPid = (UInt16)intPid;

                for (int i = 0; i < 3; i++)
                {

                    int ret = SetAutoSleepMode(iVid, iPid, bEnable);
                    if (ret == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    else if (ret == 2)
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }
}
