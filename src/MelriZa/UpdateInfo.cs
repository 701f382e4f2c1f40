/*
 * Reads product identifiers, display names, target firmware versions and two embedded binary blobs
 * from the resource file named by Common.resfile when an instance is constructed, and computes a
 * CRC-32 for each blob. The values are then available as read-write properties. The product name
 * switches to a fixed Chinese text under a zh-CN UI culture when the English flag is off.
 * ParseFWFile reopens the same resource file to rebuild a firmware image from numbered chunks and
 * write it to disk. DeleteTemporaryFWFile removes a file at a given path.
 */
using Force.Crc32;
using System;
using System.IO;
using System.Resources;

namespace MelriZa
{
    public class UpdateInfo
    {
       
        const string PID_JolinT1 = "055A";
        #region const
        public const string PRODUCTNAME = "Product Name";
        public const string SUB_BLE_NAME = "Subwoofer BLE Name";
        public const string SPK_BLE_NAME = "Speakers BLE Name";
        public const string RC_BLE_NAME = "RC BLE Name";
        public const string BLEVID = "BLE VID";
        public const string BLEPID = "BLE PID";
        public const string HIDVID = "HID VID";
        public const string HIDPID = "HID PID";
        public const string SUB_FW_VERSION = "Subwoofer FW version";
        public const string SPK_FW_VERSION = "Speakers FW version";
        public const string RC_FW_VERSION = "RC FW version";
        public const string FWPATH = "FW Path";
        /// <summary>
        /// These are resource keys meant for ParseFWFile. Unlike the constants above they are
        /// instance fields, so each instance can change them.
        /// </summary>
        public string SUB_FW_SECTOR = "Subwoofer FW Sector";
        public string SPK_FW_SECTOR = "Speakers FW Sector";
        public string SUB_FILE_SIZE = "Subwoofer File Size";
        public string SPK_FILE_SIZE = "Speakers File Size";
        public string RC_FILE_SIZE = "RC File Size";
        #endregion


        #region Import data
        string sHIDVID = "";
        string sHIDPID = "";
        string sBLEVID = "";
        string sBLEPID = "";
        string strProductName = "";
        string sSubBLEName = "";
        string sSpkBLEName = "";
        string sRCBLEName = "";
        string sSubFWVersion = "";
        string sSpkFWVersion = "";
        string sRCFWVersion = "";
        #endregion



        public UpdateInfo()
        {
            // Uses keys that are declared further down, such as INITDATALENGTH. Field initializers
            // run before this body, so those keys are already set when it runs.
            ResourceSet resources = new ResourceSet(Common.resfile);

            // GetObject returns null for a missing key, so a missing entry makes ToString throw
            // NullReferenceException out of the constructor.
            sBLEVID = resources.GetObject(BLEVID).ToString();
            sBLEPID = resources.GetObject(BLEPID).ToString();
            
            sHIDVID = resources.GetObject(HIDVID).ToString();
            sHIDPID = resources.GetObject(HIDPID).ToString();
           
            strProductName = resources.GetObject(PRODUCTNAME).ToString();
            sSubBLEName = resources.GetObject(SUB_BLE_NAME).ToString();
            sSpkBLEName = resources.GetObject(SPK_BLE_NAME).ToString();
            sRCBLEName = resources.GetObject(RC_BLE_NAME).ToString();
            sSubFWVersion = resources.GetObject(SUB_FW_VERSION).ToString();
            sSpkFWVersion = resources.GetObject(SPK_FW_VERSION).ToString();
            sRCFWVersion = resources.GetObject(RC_FW_VERSION).ToString();
            
            // Unboxing to long only works if the stored object is a long. An int stored under this
            // key would throw InvalidCastException.
            dat_file_len = (long)resources.GetObject(INITDATALENGTH);
            // The stored length is not enforced on the data.
            dat_file_data = (byte[])resources.GetObject(INITIALDATA);
           
            bin_file_len = (long)resources.GetObject(RESOURCESLENGTH);
            bin_data = (byte[])resources.GetObject(FWRESOURCES);

            // Combines the four hash bytes in order, first byte highest, so 0x12,0x34,0x56,0x78
            // gives 0x12345678.
            System.Security.Cryptography.HashAlgorithm crc = new Crc32Algorithm();
            byte[] crcBytes = crc.ComputeHash(dat_file_data);
            dat_data_crc = (uint)crcBytes[0] * 256 * 256 * 256 + (uint)crcBytes[1] * 256 * 256 + (uint)crcBytes[2] * 256 + (uint)crcBytes[3];
            crcBytes = crc.ComputeHash(bin_data);
            bin_data_crc = (uint)crcBytes[0] * 256 * 256 * 256 + (uint)crcBytes[1] * 256 * 256 + (uint)crcBytes[2] * 256 + (uint)crcBytes[3];


            resources.Close();
        }

        #region Export Value
        public string HID_VID { get { return sHIDVID; } set { sHIDVID = value; } }
        public string HID_PID { get { return sHIDPID; } set { sHIDPID = value; } }
       
        public string BLE_VID { get { return sBLEVID; } set { sBLEVID = value; } }
        public string BLE_PID { get { return sBLEPID; } set { sBLEPID = value; } }

        public string sub_broadcast_name
        {
            get { return sSubBLEName; }
            set { sSubBLEName = value; }
        }

        public string spk_broadcast_name
        {
            get { return sSpkBLEName; }
            set { sSpkBLEName = value; }
        }

        public string rc_broadcast_name
        { 
            get { return sRCBLEName;}
            set { sRCBLEName = value;}
        }

        public string product_name
        {
            
            get 
            {
                // Returns the stored name unless the English flag is off and the UI culture is
                // exactly "zh-CN". "zh-TW" or plain "zh" still get the stored name.
                if (Common.englishver || System.Threading.Thread.CurrentThread.CurrentUICulture.Name != "zh-CN")
                {
                    return strProductName;
                }
                else
                {
                    return "天狼星V2专业版";
                }
            }
            // The setter changes only the stored name. The zh-CN text is fixed.
            set {strProductName = value;}
        }

        /// <summary>
        /// Gets or sets the subwoofer target firmware version string.
        /// </summary>
        public string sub_target_fw_version
        {
            get {return sSubFWVersion;}
            set {sSubFWVersion = value;}
        }

        public string spk_target_fw_version
        {
            get { return sSpkFWVersion; }
            set { sSpkFWVersion = value; }
        }

        public string rc_target_fw_version
        {
            get { return sRCFWVersion; }
            set { sRCFWVersion = value; }
        }

        #endregion


        #region Import initial data
        string INITIALDATA = "Initial Data";
        string INITDATALENGTH = "Initial Data Length";
        byte[] dat_file_data;   
        long dat_file_len;
        uint dat_data_crc;

        public long initial_data_len
        {
            get { return dat_file_len; }
            set { dat_file_len = value; }
        }

        public byte[] initial_data
        {
            get { return dat_file_data; }
            set { dat_file_data = value; }
        }

        public uint initial_data_crc
        {
            get { return dat_data_crc; }
            set { dat_data_crc = value; }
        }
        #endregion


        #region Import resources
        string FWRESOURCES = "FW Resources";
        string RESOURCESLENGTH = "FW Resources Length";
        long bin_file_len;
        byte[] bin_data;
        uint bin_data_crc;

        public long fw_data_len
        {
            get { return bin_file_len; }
            set { bin_file_len = value; }
        }

        public byte[] fw_file_data
        {
            get { return bin_data; }
            set { bin_data = value; }
        }

        public uint fw_data_crc
        {
            get { return bin_data_crc; }
            set { bin_data_crc = value; }
        }

        /// <summary>
        /// This class never sets these flags, so they stay false until a caller sets them.
        /// </summary>
        public bool is_speakers_update_requires
        {
            get;
            set;
        }

        public bool is_subwoofer_update_requires
        {
            get;
            set;
        }


        public bool is_rc_update_requires
        {
            get;
            set;
        }

        public string current_rc_fw_version { get; set; }

        #endregion

        /// <summary>
        /// fw_path is created, or truncated if it exists. file_size and fw_sector are resource keys
        /// such as SPK_FILE_SIZE and SPK_FW_SECTOR.
        /// </summary>
        public bool ParseFWFile(string fw_path, string file_size, string fw_sector)
        {
            FileStream fw_stream = null;
            ResourceSet resources = null;
            try
            {
                fw_stream = new FileStream(fw_path, FileMode.Create);
                BinaryWriter fw_writer = new BinaryWriter(fw_stream);
                resources = new ResourceSet(Common.resfile);
                // Convert.ToInt64 accepts a numeric or string resource. A missing key gives 0,
                // which skips the loop and leaves an empty file with a true result.
                Int64 str_fw_size = Convert.ToInt64(resources.GetObject(file_size));
                Int64 file_recv_length = 0;
                int fw_sector_index = 0;

                // Whole chunks are written until the running total reaches the size, so the file
                // can be longer than the size. With a size of 10000 and 4096-byte chunks, chunks 0
                // to 2 are written, 12288 bytes in all.
                while (file_recv_length < str_fw_size)
                {
                    // Chunk keys are the prefix followed by a decimal index counting from 0, for
                    // example "Speakers FW Sector0". A missing chunk gives null, so reading Length
                    // throws; the catch below handles it and the partial file stays on disk.
                    byte[] fw_recv_buffer = (byte[])resources.GetObject(fw_sector + (fw_sector_index++));
                    file_recv_length += fw_recv_buffer.Length;
                    fw_writer.Write(fw_recv_buffer);
                }

                fw_stream.Close();
                fw_writer.Close();
                resources.Close();
                
                return true;
            }
            catch(Exception e) 
            {
                // The error is only written to the console, and callers see just false.
                Console.WriteLine(e.Message);
                return false;
                
            }
            finally
            {
                // Closed on an exception too; closing again after success does nothing.
                fw_stream?.Close();
                resources?.Close();
            }
        }

        public void DeleteTemporaryFWFile(string fw_path)
        {
            // Deletes only when the file exists, so a second call does nothing. Other IO errors
            // from Delete are not caught.
            FileInfo fwFileInfo = new FileInfo(fw_path);
            if (fwFileInfo.Exists)
                fwFileInfo.Delete();
        }
    }
}
