/*
 * Runs the wizard page that reads the installed speaker, subwoofer and rc firmware versions,
 * compares them with the target versions in Common.updateInfo, and sends new subwoofer and then
 * speaker images to the device over Bluetooth LE. A background poll reads the versions through the
 * ixtelin object until all three are non-zero. compare_with_version then picks the next screen;
 * when the subwoofer is behind, it switches the device mode and starts a BLE scan. After a
 * connection, each update opens with a status-check command, and the replies handled in
 * Sender_CharacteristicValueChanged drive request, parameter negotiation, chunked image data and
 * validation, with each reply triggering the next command. A second worker reads state and
 * mStartTime, which those handlers share with it, to restart or fail a stalled transfer, and the
 * page ends by setting Common.NextPage and closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using MelriZa;
using CustomerFirmwareUpdater;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using CustomProgressBar;
using Force.Crc32;

namespace NommoV2ProCustomerFWUpdater
{
    #region class Form_Update
    /// <summary>
    /// The class of the form, including all the user defined methods and event handler.
    /// </summary>
    public partial class Form_Update : System.Windows.Forms.Form
    {        
        /// <summary>
        /// Cursor position in client coordinates at the last mouse press. MouseMove shifts the
        /// borderless window by the cursor's offset from this point, so the grabbed spot stays
        /// under the pointer.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// Protocol object used outside BLE. It reads the three firmware versions, switches the
        /// device mode before a subwoofer update, and turns the device's auto-sleep off for the
        /// update and back on when the user closes after the speaker update.
        /// </summary>
        private IxtelinProtocolInterface ixtelin = new IxtelinProtocolInterface();

        /// <summary>
        /// Shared scanner from BleManager.Instance. This page subscribes to FoundDevice in Load and
        /// unsubscribes in FormClosing and OnRetry.
        /// </summary>
        private readonly bleInterface.BleManager bleManager = bleInterface.BleManager.Instance;

        /// <summary>
        /// Holds the currently connected device. Every OTA command goes out through
        /// bleTemp.BleDevice.SendCommand, so BleManager_FoundDevice must set it before any update
        /// step runs.
        /// </summary>
        private readonly BleTemplate bleTemp = new BleTemplate();

        /// <summary>
        /// Set once a connection succeeds. While it is true, Args_ConnectionStateChanged ignores
        /// every further event, disconnects included, until a new scan clears it.
        /// </summary>
        private bool ble_is_connected = false;
        /// <summary>
        /// Ends the version poll in backgroundWorker_check_connection_DoWork. It is set only after
        /// all three versions read as non-zero.
        /// </summary>
        private bool prepared_connect_ble = false;

        /// <summary>
        /// Installed versions as "a.b.c.d" strings, built from the bytes read in
        /// device_hid_is_connected. compare_with_version parses them with System.Version.
        /// </summary>
        private string current_sub_fw_version = String.Empty;
        private string current_spk_fw_version = String.Empty;

        /// <summary>
        /// False until the first Next click. buttonNext_Click uses it to tell the click on the
        /// opening instructions apart from the later Next/Update clicks.
        /// </summary>
        private bool mbToUpdate = false;

        /// <summary>
        /// Records which image is in flight. It selects the file that getOTAFileVersion and
        /// readFile read, and it routes the end of a transfer in update_anoter_device.
        /// </summary>
        private bool is_subwoofer_updating = false;
        private bool is_speakers_updating = false;
        /// <summary>
        /// Set after a speaker update succeeds with no RC step pending. The next Next click then
        /// restores auto-sleep and closes to the congratulation page.
        /// </summary>
        private bool is_speakers_update_end = false;
        /// <summary>
        /// Set when the subwoofer image validates. It switches the scan to the speaker broadcast
        /// name and makes ota_validate_image ignore further validation replies until a speaker
        /// update clears it.
        /// </summary>
        private bool is_subwoofer_update_finished = false;
        /// <summary>
        /// Allows one connect per scan. The first matching advertisement connects, and later ones
        /// are ignored until a failed connect or a new scan resets the flag.
        /// </summary>
        private bool bFirstConn = false;

        private int mBatteryThreshold = 30;

        /// <summary>
        /// Sent as the one-byte value of TLV type 4 in the status check.
        /// </summary>
        private int mOTAMode = 0;

        /// <summary>
        /// Image files are read from the application base directory. FormClosing deletes the
        /// speaker image.
        /// </summary>
        private string speaker_fw_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "speakerfw.bin";

        private string subwwofer_fw_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "subwooferfw.bin";

        /// <summary>
        /// Taken from bit 0 of the feature byte (TLV type 9) in the upgrade request reply. True
        /// selects the command 11 data frame with a CRC-32; false selects the command 4 frame
        /// without one.
        /// </summary>
        private bool remoteCRCSupport = false;

        private int mWaitTimeout = 0;
        private int mRestartTimeout = 0;
        /// <summary>
        /// Chunk size in bytes for image data. It is 256 until ota_connect_negotiation replaces it
        /// with the value the device reports, and readFile splits each requested range into chunks
        /// of this size.
        /// </summary>
        private int mOtaUnits = 256;
        private int mInterval = 0;
        /// <summary>
        /// A value of 1 makes ota_require_image_data echo each data request back to the device
        /// before it sends the chunks.
        /// </summary>
        private int mAckEnable = 0;

        /// <summary>
        /// Sixteen bytes copied from offset 56 of the image by getOTAFileVersion and sent as TLV
        /// type 3 in the status check.
        /// </summary>
        private byte[] mVRAM = new byte[16];

        /// <summary>
        /// Length of the image file in bytes, set again on every file read. It is the divisor for
        /// the progress percentage.
        /// </summary>
        private int mFileLength = 0;

        /// <summary>
        /// Time of the last status check or data chunk sent. The timeout worker measures its 2 s
        /// limits from here.
        /// </summary>
        private DateTime mStartTime = DateTime.Now;

        /// <summary>
        /// Protocol state, written by the reply handlers and read by the timeout worker on its own
        /// thread. The worker times only PREPARE and TRANSFER_SEND, and NO_UPDATE makes Next close
        /// the page.
        /// </summary>
        private BLE_Common.eSTATE state = BLE_Common.eSTATE.STATE_IDLE;

        /// <summary>
        /// True from the Update click until validation succeeds or the retries run out. While it is
        /// false, data requests are ignored and the send timeout is not checked.
        /// </summary>
        private bool mbUpgrade = false;
        /// <summary>
        /// Number of status-check restarts after send timeouts, kept for the life of the form. The
        /// fifth timeout fails the update.
        /// </summary>
        private int mRetryTimes = 0;

        public Form_Update()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Sets the UI culture from the localization singleton so that the resource strings
            // read in Load and afterwards use the chosen language. CurrentUICulture belongs to
            // each thread, which is why other methods set it again before loading strings.
            MelriZa.CLocalize local = MelriZa.CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = local.getCulture();
        }


        private void Form_Update_Load(object sender, EventArgs e)
        {
            buttonCancel.Text = Localization.ResourceStr.cancel;
            buttonNext.Text = Localization.ResourceStr.update;
            // Double buffering together with user painting of the whole form reduces flicker when
            // the background image changes between screens.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            
            this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_1;

            // The title is the localized format filled with the product name in upper case. It
            // also becomes the form text, which OnRetry uses as the message box caption.
            labelHeader.Text = this.Text = string.Format(Localization.ResourceStr.Title, Common.updateInfo.product_name.ToUpper());
            labelHeader.ForeColor = Common.greendarktheme;

            if (Common.fordummy==true)
            {
                labelHeader.Text += "(DUMMY)";
            }
             // Subscribes before OnInitialization. Scanning itself starts only when
             // compare_with_version or the speaker step calls StartScan.
             bFirstConn = false;
            bleManager.FoundDevice += BleManager_FoundDevice;
            OnInitialization();

            // The timeout worker runs for the life of the page and stays idle until mbUpgrade or
            // the PREPARE state gives it something to time. The IsBusy check avoids a second
            // RunWorkerAsync, which would throw.
            if (!backgroundWorker_transfer_timeout.IsBusy)
            {
                backgroundWorker_transfer_timeout.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Chooses the advertised name to look for: the subwoofer's while its update is required
        /// and not yet finished, otherwise the speakers'. The match is a case-insensitive substring
        /// test, so a name with extra text around the broadcast name also matches.
        /// </summary>
        private void BleManager_FoundDevice(bleInterface.BleManager sender, bleInterface.BleDevice args)
        {
            var name = string.Empty;
            if (Common.updateInfo.is_subwoofer_update_requires && !is_subwoofer_update_finished)
            {
                name = Common.updateInfo.sub_broadcast_name;
            }
            else
            {
                name = Common.updateInfo.spk_broadcast_name;
            }
            if (args.Name.ToUpper().Contains(name.ToUpper()))
            {
                // bFirstConn drops later matches once a connect is under way. Scanning stops
                // first, and ConnectionStateChanged is hooked before Connect is called.
                if (bFirstConn == true)
                {
                    return;
                }
                bleManager.StopScan();
                
                bleTemp.BleDevice = args;
                bleTemp.BleDevice.ConnectionStateChanged += Args_ConnectionStateChanged;
                args.Connect();
                bFirstConn = true;
            }
        }

        /// <summary>
        /// Acts only on the first successful connection. The work is queued to the UI thread with
        /// BeginInvoke because it touches controls. On success it hooks notifications and runs
        /// compare_with_version again, which, with the update already marked required, shows the
        /// update screen.
        /// </summary>
        private void Args_ConnectionStateChanged(bleInterface.BleDevice sender, bool args)
        {

            if (ble_is_connected == true)
            {
                return;
            }
            

            this.BeginInvoke(new MethodInvoker(() =>
            {                
                bleManager.StopScan();
                if (args == true)
                {
                    // Both pauses run on the UI thread, so the window does not respond for 200 or
                    // 500 ms.
                    System.Threading.Thread.Sleep(200);
                    ble_is_connected = true;

                    bleTemp.BleDevice = sender;
                    bleTemp.BleDevice.CharacteristicValueChanged += Sender_CharacteristicValueChanged;

                    compare_with_version();
                    
                }
                else
                {
                    // A failed connect waits, rescans and clears both flags, so the next matching
                    // advertisement gets a fresh attempt.
                    System.Threading.Thread.Sleep(500);
                    bleManager.StartScan();
                    bFirstConn = false;
                    ble_is_connected = false;
                }
                
            }));
        }

        /// <summary>
        /// Dispatches device notifications. Byte 0 is the server ID and byte 1 the command ID;
        /// frames shorter than two bytes or with a server ID other than 9 are dropped. In each
        /// reply, bytes 3 and 4 hold the little-endian length of the TLV block that starts at byte
        /// 5, and the parsers below read that block.
        /// </summary>
        private void Sender_CharacteristicValueChanged(GattCharacteristic sender, byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return;
            }
            System.Console.WriteLine("Received Command Data: " + BLE_Common.Utils.byteToHexString(data));
            byte serverID = data[0];
            byte commandID = data[1];

            if (serverID != 9)
            {
                return;
            }
            switch (commandID)
            {
                // OTA Request
                case 1:
                {
                    bool bRet = ota_cmd_request_upgrade(data);
                    // The state leaves PREPARE only when the reply parses, so a bad reply sets
                    // off the prepare timeout.
                        if (bRet)
                        {
                            state = BLE_Common.eSTATE.STATE_TRANSFERING;
                            // A parsed reply moves straight to command 2, which asks for the
                            // transfer parameters. The case 2 reply then leads to
                            // notifyRemoteAppReady.
                            requestRemoteParameters();
                        }
                        else
                        {
                            System.Console.WriteLine("Request OTA upgrade failed. Please try again.");
                        }
                }
                break;

                // OTA Query
                case 2:
                {
                    ota_connect_negotiation(data);
                }
                break;    
            
                // OTA Data
                case 3:
                {
                    // Data requests count only while an update runs. Setting TRANSFER_RECEIVE
                    // first keeps the worker from timing this stretch, because it times only
                    // TRANSFER_SEND and PREPARE.
                    if (mbUpgrade == true)
                    {
                        state = BLE_Common.eSTATE.STATE_TRANSFER_RECEIVE;
                        ota_require_image_data(data);
                    }
                }
                break;
                
                // OTA Validate Image
                case 6:
                {
                    ota_validate_image(data);
                }
                break;
                
                default:
                break;
            }
        }

        /// <summary>
        /// Returns the page to the first instruction screen and clears the update-required and
        /// connection flags, so the check starts over; Load and Back both call it. It leaves state,
        /// is_subwoofer_update_finished, is_speakers_update_end and bFirstConn as they were.
        /// </summary>
        void OnInitialization()
        {
            this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_1;
            buttonExit.Text = Localization.ResourceStr.cancel;

            buttonExit.Visible = false;
            label_cur_ver1.Visible = false;
            label_target_ver1.Visible = false;

            label_cur_ver1.ForeColor = Common.lightgray;
            label_target_ver1.ForeColor = Common.lightgray;


            labelPromptMessage.Visible = false;
            labelUpdatefw.Visible = false;
            labelUpdateprogress.Visible = false;
            progressBarupdate.Visible = false;

            labelStep1.Visible = true;
            labelStep2.Visible = true;
            labelStep3.Visible = true;
            labelStep1.Text = Localization.ResourceStr.plugintopower;
            labelStep2.Text = Localization.ResourceStr.poweronrightspeaker;
            labelStep3.Text = Localization.ResourceStr.connectrightspeaker;

            labelStep1.ForeColor = Common.lightgray;
            labelStep2.ForeColor = Common.lightgray;
            labelStep3.ForeColor = Common.lightgray;



            buttonNext.Enabled = true;
            buttonNext.Text = Localization.ResourceStr.next;
            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
            buttonNext.ForeColor = Common.btnfontcolor;

            labelPromptMessage.Visible = false;
            labelUpdatefw.Visible = false;
            labelUpdateprogress.Visible = false;
            progressBarupdate.Visible = false;

            label_cur_ver1.Visible = false;
            label_target_ver1.Visible = false;

            label_cur_ver2.Visible = false;
            label_target_ver2.Visible = false;

            label_cur_ver3.Visible = false;
            label_target_ver3.Visible = false;

            


            // Clearing these makes compare_with_version treat the next version check as the first.
            // A subwoofer update then again switches the device mode and scans before the update
            // screen appears.
            Common.updateInfo.is_speakers_update_requires = false;
            Common.updateInfo.is_subwoofer_update_requires = false;
            Common.updateInfo.is_rc_update_requires = false;

            is_speakers_updating = false;
            is_subwoofer_updating = false;
            mbToUpdate = false;
            ble_is_connected = false;
            prepared_connect_ble = false;
        }


        

        private void Form_Update_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(String.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            this.lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Sets the default next page, then lays the form out for its actual size. dpiValue
        /// compares the window width with the designed 730 px; a form scaled to 1095 px at 144 DPI
        /// gives 1.5. The header font shrinks by one point at a time until the auto-sized header
        /// fits beside the scaled logo width with 50 px to spare. Buttons are placed from the
        /// bottom-right corner: Next 40 px from the right edge, Cancel to its left, and Exit a
        /// further 15 px left of Cancel.
        /// </summary>
        private void Form_Update_Shown(object sender, EventArgs e)
        {
            Common.NextPage = PageIndex.FormCongratulation;

            float dpiValue = this.Width / 730f;
            while (labelHeader.Width > this.Width - Common.logowidth * dpiValue - 50)
            {
                labelHeader.Font = new System.Drawing.Font(labelHeader.Font.FontFamily, labelHeader.Font.Size - 1);
            }
            buttonNext.Location = new Point(this.Size.Width - buttonNext.Width - 40, this.Size.Height - buttonNext.Height - Common.hspacebtnbottom);
            buttonCancel.Location = new Point(buttonNext.Location.X - Common.wspacebutton - buttonCancel.Width, buttonNext.Location.Y);
            
            buttonExit.Location = new Point(buttonNext.Location.X - Common.wspacebutton - buttonCancel.Width - buttonExit.Width - 15, buttonNext.Location.Y);
        }

        /// <summary>
        /// Drags the borderless window. While the left button is held, the form moves by the
        /// cursor's offset from lastPoint, and since the form follows the cursor, that offset falls
        /// back to zero after each move.
        /// </summary>
        private void Form_Update_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Left += e.X - this.lastPoint.X;
                this.Top += e.Y - this.lastPoint.Y;
            }
        }

        private void buttonCancel_MouseEnter(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_hover;
        }

        private void buttonCancel_MouseLeave(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
        }

        /// <summary>
        /// The button's caption doubles as its mode. After a failed version read it says Back and
        /// restarts the page through OnInitialization; otherwise it closes with Close as the next
        /// page.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (buttonCancel.Text == Localization.ResourceStr.back)
            {
                OnInitialization();
                buttonCancel.Text = Localization.ResourceStr.cancel;
                buttonExit.Visible = false;
            }
            else
            {
                buttonCancel.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_clicked;
                Common.NextPage = PageIndex.Close;
                this.Close();
            }
        }

        private void buttonNext_MouseEnter(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_hover;
        }

        private void buttonNext_MouseLeave(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
        }

        /// <summary>
        /// Handles every Next, Update and Close click. The step it runs depends on state, the
        /// button caption and the flags, tested in this order.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {

            // NO_UPDATE or a Close caption ends the page.
            if(state == BLE_Common.eSTATE.STATE_NO_UPDATE || buttonNext.Text == Localization.ResourceStr.close)
            {
                Common.NextPage = PageIndex.Close;
                this.Close();
                return;
            }

            // First click: shows the setup instructions, moves the prompt 125 px down and starts
            // polling for the device versions. Next stays disabled until compare_with_version
            // enables it.
            if (mbToUpdate == false)
            {
                mbToUpdate = true;

                buttonNext.Enabled = false;
                this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_2;

                buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.lightgray;

                buttonNext.Text = Localization.ResourceStr.update;

                labelStep1.Text = Localization.ResourceStr.insertpodbattery;
                labelStep1.ForeColor = Common.lightgray;

                labelStep2.Text = Localization.ResourceStr.lightupspeakers;
                labelStep2.ForeColor = Common.lightgray;

                labelStep3.Text = Localization.ResourceStr.makespeakersinpcmode;
                labelStep3.ForeColor = Common.lightgray;

                labelPromptMessage.Visible = true;
                MovePromptMessageLabel(true);
                labelPromptMessage.Text = Localization.ResourceStr.subwooferbleconnecting;
                labelPromptMessage.ForeColor = Common.greendarktheme;

                // Clearing prepared_connect_ble keeps the poll running until all three versions
                // read non-zero.
                prepared_connect_ble = false;

                if (!backgroundWorker_check_connection.IsBusy)
                {
                    backgroundWorker_check_connection.RunWorkerAsync();
                }


                
            }
            else
            {
                // After a finished speaker update, this click turns the device's auto-sleep back
                // on, waits 200 ms and closes to the congratulation page.
                if(is_speakers_update_end == true)
                {
                    ixtelin.setAutoToSleepMode(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID, true);//for close, need to set back the device can go to sleep mode.
                    System.Threading.Thread.Sleep(200);
                    Common.NextPage = PageIndex.FormCongratulation;
                    this.Close();
                    return;
                }
                // compare_with_version sets the Next caption with a speaker update pending when no
                // subwoofer step has run. This click shows the battery instructions and rescans
                // for the speakers, and Update stays disabled until the connection brings
                // compare_with_version back.
                if (Common.updateInfo.is_speakers_update_requires && buttonNext.Text == Localization.ResourceStr.next)
                {
                    this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_4;
                    labelStep1.Text = Localization.ResourceStr.openbatterycover;
                    labelStep1.ForeColor = Common.lightgray;

                    labelStep2.Text = Localization.ResourceStr.removeonebattery;
                    labelStep2.ForeColor = Common.lightgray;

                    labelStep3.Visible = false;

                    labelPromptMessage.Visible = true;
                    labelPromptMessage.Text = Localization.ResourceStr.speakerbleconnecting;
                    labelPromptMessage.ForeColor = Common.greendarktheme;

                    buttonNext.Enabled = true;
                    buttonNext.Text = Localization.ResourceStr.update;
                    buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
                    buttonNext.Enabled = false;
                    buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
                    ble_is_connected = false;
                    bFirstConn = false;
                    bleManager.StartScan();
                }
                else
                {
                    // Starts an update. The subwoofer goes first while it is required and
                    // unfinished, otherwise the speakers. ParseFWFile receives the image path with
                    // the expected size and sector values; a false result stops here, and Next was
                    // already disabled above.
                    is_subwoofer_updating = false;
                    is_speakers_updating = false;
                    buttonNext.Enabled = false;
                    buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
                    buttonNext.ForeColor = Common.lightgray;
                    bool result = false;
                    if (Common.updateInfo.is_subwoofer_update_requires && !is_subwoofer_update_finished)
                    {

                        this.labelUpdatefw.Visible = true;
                        labelUpdatefw.ForeColor = Common.lightgray;
                        labelUpdatefw.Text = Localization.ResourceStr.subwooferupdating;

                        is_subwoofer_updating = true;
                        result = Common.updateInfo.ParseFWFile(subwwofer_fw_path, Common.updateInfo.SUB_FILE_SIZE, Common.updateInfo.SUB_FW_SECTOR);

                    }
                    else if (Common.updateInfo.is_speakers_update_requires && !is_speakers_update_end)
                    {
                        this.labelUpdatefw.Visible = true;
                        labelUpdatefw.ForeColor = Common.lightgray;
                        labelUpdatefw.Text = Localization.ResourceStr.updatefw;

                        is_speakers_updating = true;
                        result = Common.updateInfo.ParseFWFile(speaker_fw_path, Common.updateInfo.SPK_FILE_SIZE, Common.updateInfo.SPK_FW_SECTOR);
                        // Clearing is_subwoofer_update_finished lets ota_validate_image act on the
                        // speaker validation reply.
                        is_subwoofer_update_finished = false;
                    }
                    if (result == false)
                    {
                        System.Console.WriteLine("no FW resource file.");
                        return;
                    }
                    labelPromptMessage.Visible = true;
                    labelPromptMessage.ForeColor = Common.greendarktheme;
                    labelPromptMessage.Text = Localization.ResourceStr.donotpoweroffsubwoofer;

                    labelUpdateprogress.Visible = true;
                    labelUpdateprogress.ForeColor = Common.lightgray;
                    labelUpdateprogress.Text = "0%";
                    progressBarupdate.Visible = true;
                    progressBarupdate.Value = 0;
                    progressBarupdate.Maximum = 100;
                    progressBarupdate.Minimum = 0;
                    // mbUpgrade must be true before the status check so that the timeout worker
                    // and the data handler take part. checkRemoteStatus then sets PREPARE and
                    // sends command 1.
                    mbUpgrade = true;
                    System.Threading.Thread.Sleep(50);
                    checkRemoteStatus(mOTAMode, mBatteryThreshold);
                }
            } 
        }

        /// <summary>
        /// Polls the version read every 100 ms until a complete read sets prepared_connect_ble.
        /// Each call is marshalled to the UI thread and waits there, so the window is busy while
        /// each read runs.
        /// </summary>
        private void backgroundWorker_check_connection_DoWork(object sender, DoWorkEventArgs e)
        {
            while (prepared_connect_ble == false)
            {
                System.Threading.Thread.Sleep(100);
                device_hid_is_connected(true);
            }
        }

        void device_hid_is_connected(bool status)
        {
            if (this.InvokeRequired)
            {
                Action<bool> safeWrite = delegate { device_hid_is_connected(status); };
                this.Invoke(safeWrite, status);
            }
            else
            {
                if (status == true)
                {

                    ixtelin.report_id_changed(7);

                    byte[] getfwver = new byte[12];
                    if (ixtelin.getDevMultipleFWVersion(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID, getfwver, 12))
                    {
                        string spk_fwver = string.Format("{0:D}.{1:D}.{2:D}.{3:D}", getfwver[0], getfwver[1], getfwver[2], getfwver[3]);

                        string sub_fwver = string.Format("{0:D}.{1:D}.{2:D}.{3:D}", getfwver[4], getfwver[5], getfwver[6], getfwver[7]);

                        string rc_fwver = string.Format("{0:D}.{1:D}.{2:D}.{3:D}", getfwver[8], getfwver[9], getfwver[10], getfwver[11]);

                        current_sub_fw_version = sub_fwver;
                        current_spk_fw_version = spk_fwver;
                        Common.updateInfo.current_rc_fw_version = rc_fwver;
                        // A zero version in any of the three means the read is not usable yet, so
                        // the poll continues.
                        if (!spk_fwver.Equals("0.0.0.0") && !sub_fwver.Equals("0.0.0.0") && !rc_fwver.Equals("0.0.0.0"))
                        {
                            prepared_connect_ble = true;
                            ixtelin.setAutoToSleepMode(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID, false);//for update.
                            System.Threading.Thread.Sleep(50);
                            buttonExit.Visible = false;
                            buttonCancel.Text = Localization.ResourceStr.cancel;
                            compare_with_version();
                        }
                        else
                        {
                            labelPromptMessage.Text = string.Empty;
                            label_cur_ver1.Visible = false;
                            label_target_ver1.Visible = false;

                            label_cur_ver2.Visible = false;
                            label_target_ver2.Visible = false;

                            buttonExit.Visible = true;
                            buttonCancel.Visible = true;

                            buttonExit.Text = Localization.ResourceStr.cancel;
                            buttonCancel.Text = Localization.ResourceStr.back;
                            buttonCancel.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
                            buttonExit.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
                        }
                    }
                    else
                    {
                        //label not visible
                        labelPromptMessage.Text = string.Empty;
                        label_cur_ver1.Visible = false;
                        label_target_ver1.Visible = false;

                        label_cur_ver2.Visible = false;
                        label_target_ver2.Visible = false;

                        buttonExit.Visible = true;
                        buttonCancel.Visible = true;

                        buttonExit.Text = Localization.ResourceStr.cancel;
                        buttonCancel.Text = Localization.ResourceStr.back;
                        buttonCancel.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
                        buttonExit.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
                    }
                }
            }
        }



        private void compare_with_version()
        {
            if (this.InvokeRequired)
            {
                Action safeWrite = delegate { compare_with_version(); };
                this.Invoke(safeWrite);
            }
            else
            {
                CLocalize local = CLocalize.getInstance();
                System.Threading.Thread.CurrentThread.CurrentUICulture = local.getCulture();

                label_cur_ver1.Visible = true;
                label_target_ver1.Visible = true;

                label_cur_ver1.Text = string.Empty;
                label_target_ver1.Text = string.Empty;

                label_cur_ver1.ForeColor = Common.lightgray;
                label_target_ver1.ForeColor = Common.lightgray;

                Version sub_current = new Version(current_sub_fw_version);
                Version sub_target = new Version(Common.updateInfo.sub_target_fw_version);
                Version spk_current = new Version(current_spk_fw_version);
                Version spk_target = new Version(Common.updateInfo.spk_target_fw_version);

                Version rc_current = new Version(Common.updateInfo.current_rc_fw_version);
                Version rc_target = new Version(Common.updateInfo.rc_target_fw_version);
                if (rc_current < rc_target && Common.updateInfo.is_rc_update_requires == false)
                {
                    Common.updateInfo.is_rc_update_requires = true;
                }

                // Subwoofer behind and not being updated. On the first pass it switches the device
                // mode, marks the update required and scans for the subwoofer; the resulting
                // connection comes back here, takes the else branch, shows the versions and
                // enables Update. After a subwoofer update, is_subwoofer_updating is still true
                // when update_anoter_device calls back here, so this branch is skipped even though
                // current_sub_fw_version still holds the old version.
                if (sub_current < sub_target && is_subwoofer_updating == false)
                {
                    if (Common.updateInfo.is_subwoofer_update_requires == false)
                    {
                        ixtelin.SetDeviceMode(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID, 2);
                        System.Threading.Thread.Sleep(200);
                        Common.updateInfo.is_subwoofer_update_requires = true;
                        ble_is_connected = false;
                        bFirstConn = false;
                        bleManager.StartScan();
                        return;
                    }
                    else
                    {
                        buttonNext.Text = Localization.ResourceStr.update;
                        buttonNext.Enabled = true;
                        this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_3;

                        labelStep1.Visible = false;
                        labelStep2.Visible = false;
                        labelStep3.Visible = false;
                        buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;

                        label_target_ver1.ForeColor = Common.greendarktheme;

                        labelPromptMessage.Visible = true;
                        MovePromptMessageLabel(false);
                        labelPromptMessage.Text = Localization.ResourceStr.anupdaterequired;
                        labelPromptMessage.ForeColor = Common.greendarktheme;

                        label_cur_ver1.Text = Localization.ResourceStr.subwooferversion + " " + current_sub_fw_version;
                        label_target_ver1.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.sub_target_fw_version;

                        label_cur_ver1.ForeColor = Common.lightgray;
                        label_target_ver1.ForeColor = Common.greendarktheme;
                    }
                }
                else if (spk_current < spk_target)
                {
                    if (Common.updateInfo.is_speakers_update_requires == false)
                    {
                        Common.updateInfo.is_speakers_update_requires = true;
                        if (is_subwoofer_update_finished == true)
                        {
                            this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_4;
                            labelStep1.Visible = true;
                            labelStep2.Visible = true;

                            labelStep1.Text = Localization.ResourceStr.openbatterycover;
                            labelStep2.Text = Localization.ResourceStr.removeonebattery;

                            labelStep1.ForeColor = Common.lightgray;
                            labelStep2.ForeColor = Common.lightgray;

                            labelPromptMessage.Visible = true;
                            labelPromptMessage.Text = Localization.ResourceStr.speakerbleconnecting;
                            labelPromptMessage.ForeColor = Common.greendarktheme;



                            labelUpdateprogress.Visible = false;
                            labelUpdatefw.Visible = false;
                            progressBarupdate.Visible = false;

                            label_cur_ver1.Visible = false;
                            label_cur_ver2.Visible = false;

                            label_target_ver1.Visible = false;
                            label_target_ver2.Visible = false;

                            buttonNext.Text = Localization.ResourceStr.update;
                            buttonNext.Enabled = false;
                            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
                            ble_is_connected = false;
                            bFirstConn = false;
                            bleManager.StartScan();
                        }
                        else
                        {
                            MovePromptMessageLabel(false);
                            labelPromptMessage.Text = string.Empty;
                            buttonNext.Text = Localization.ResourceStr.next;
                            buttonNext.Enabled = true;
                            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
                        }
                    }
                    else
                    {
                        this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_5;



                        buttonNext.Text = Localization.ResourceStr.update;
                        buttonNext.Enabled = true;

                        buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;

                        label_cur_ver1.Text = Localization.ResourceStr.speakerversion + " " + current_spk_fw_version;
                        label_target_ver1.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.spk_target_fw_version;

                        label_cur_ver1.ForeColor = Common.lightgray;
                        label_target_ver1.ForeColor = Common.greendarktheme;

                        labelPromptMessage.Visible = true;
                        labelPromptMessage.Text = Localization.ResourceStr.anupdaterequired;
                        labelPromptMessage.ForeColor = Common.greendarktheme;

                        labelStep1.Visible = false;
                        labelStep2.Visible = false;
                        labelStep3.Visible = false;
                    }
                }
                else if(is_speakers_updating == true)
                {
                    OnUpdatePassOrFail(true);
                }
                else
                {
                    // Neither subwoofer nor speakers is behind. It hands over to the RC update
                    // page if the rc version is behind, closes with congratulations if the
                    // subwoofer was just updated, and otherwise shows all three versions with a
                    // Close button and sets NO_UPDATE.
                    if (Common.updateInfo.is_rc_update_requires == true)
                    {
                        UpdateRCProcess();
                    }
                    else
                    {
                        if (is_subwoofer_update_finished == true)
                        {
                            Common.NextPage = PageIndex.FormCongratulation;
                            this.Close();
                        }
                        else
                        {
                            this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Start;


                            label_cur_ver1.Text = Localization.ResourceStr.subwooferversion + " " + current_sub_fw_version;
                            label_target_ver1.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.sub_target_fw_version;

                            label_cur_ver2.Visible = true;
                            label_target_ver2.Visible = true;

                            label_cur_ver2.Text = Localization.ResourceStr.speakerversion + " " + current_spk_fw_version;
                            label_target_ver2.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.spk_target_fw_version;

                            label_cur_ver2.ForeColor = Common.lightgray;
                            label_target_ver2.ForeColor = Common.lightgray;
                            
                            label_cur_ver3.Visible = true;
                            label_target_ver3.Visible = true;

                            label_cur_ver3.Text = Localization.ResourceStr.podversion + " " + Common.updateInfo.current_rc_fw_version;
                            label_target_ver3.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.rc_target_fw_version;

                            label_cur_ver3.ForeColor = Common.lightgray;
                            label_target_ver3.ForeColor = Common.lightgray;

                            MovePromptMessageLabel(false);
                            labelPromptMessage.Visible = true;
                            labelPromptMessage.Text = Localization.ResourceStr.noupdaterequired;
                            labelPromptMessage.ForeColor = Common.greendarktheme;

                            Common.updateInfo.is_subwoofer_update_requires = false;
                            Common.updateInfo.is_speakers_update_requires = false;
                            Common.updateInfo.is_rc_update_requires = false;

                            labelStep1.Visible = false;
                            labelStep2.Visible = false;
                            labelStep3.Visible = false;

                            buttonCancel.Visible = false;
                            buttonNext.Text = Localization.ResourceStr.close;
                            buttonNext.Enabled = true;
                            buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
                            buttonNext.ForeColor = Common.btnfontcolor;

                            state = BLE_Common.eSTATE.STATE_NO_UPDATE;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Sets the RC update page as the next page and closes. FormClosing then unsubscribes from
        /// the scanner and stops the timeout worker.
        /// </summary>
        private void UpdateRCProcess()
        {
            Common.NextPage = PageIndex.FormRCUpdate;
            this.Close();
        }

        /// <summary>
        /// Builds a command frame: server ID, command ID, then a type 128 root TLV whose length is
        /// the total size of the sub-TLVs and which has no value of its own, then the sub-TLVs.
        /// assembleCommand(9, 2, null) gives 9, 2, 128, 0, 0. The status check's five sub-TLVs of
        /// 7, 5, 19, 4 and 4 bytes give a root length of 39 and a 44-byte frame.
        /// </summary>
        private byte[] assembleCommand(int serverID, int commandID, System.Collections.ArrayList subTLVs)
        {
            int length = 0;
            if ((subTLVs != null) && (subTLVs.Count > 0))
            {
                foreach (byte[] item in subTLVs)
                {
                    length += item.Length;
                }
            }

            byte[] rootTLV = assembleTLV(128, length, null);
            byte[] bitsream = new byte[2 + rootTLV.Length + length];
            int index = 0;
            bitsream[index++] = (byte)serverID;
            bitsream[index++] = (byte)commandID;
            System.Array.Copy(rootTLV, 0, bitsream, index, rootTLV.Length); index += rootTLV.Length;
            if ((subTLVs != null) && (subTLVs.Count > 0))
            {
                foreach (byte[] item in subTLVs)
                {
                    System.Array.Copy(item, 0, bitsream, index, item.Length); index += item.Length;
                }
            }
            return bitsream;
        }

        /// <summary>
        /// Encodes one TLV: a type byte, the length as two little-endian bytes, then the value if
        /// there is one. The length is written as passed rather than taken from value, so the root
        /// TLV can announce the sub-TLVs that follow it. assembleTLV(4, 1, {2}) gives 4, 1, 0, 2.
        /// </summary>
        private byte[] assembleTLV(int type, int length, byte[] value)
        {
            byte[] tlv = null;
            int index = 0;
            if (value == null)
            {
                tlv = new byte[3];
            }
            else
            {
                tlv = new byte[3 + value.Length];
            }
            tlv[index++] = (byte)type;
            tlv[index++] = (byte)(length);
            tlv[index++] = (byte)(length >> 8);
            if ((value != null) && (value.Length > 0))
            {
                Array.Copy(value, 0, tlv, index, value.Length);
            }
            return tlv;
        }

        /// <summary>
        /// Reads the whole image about to be sent and records its length; if both flags are set,
        /// the speaker file wins. Bytes 12 to 15 are written as decimal numbers joined without
        /// separators, so 1, 2, 3, 4 become "1234". The 16 bytes at offset 56 go into mVRAM.
        /// </summary>
        private string getOTAFileVersion()
        {
            byte[] bitmap = null;
            if (is_subwoofer_updating)
            {
                bitmap = System.IO.File.ReadAllBytes(subwwofer_fw_path);
            }
            if (is_speakers_updating)
            {
                bitmap = System.IO.File.ReadAllBytes(speaker_fw_path);
            }
            mFileLength = bitmap.Length;
            byte[] buffer = new byte[4];
            Array.Copy(bitmap, 12, buffer, 0, 4);
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < 4; ++i)
            {
                strBuilder.Append(buffer[i].ToString("D"));
            }
            // VRAM
            Array.Copy(bitmap, 56, mVRAM, 0, 16);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Sends the status check, command 1, which opens every update and every timeout restart.
        /// Each character of the version string becomes one byte, turning "1234" back into 1, 2, 3,
        /// 4 for TLV type 1. TLV 2 carries two zero bytes, TLV 3 the mVRAM bytes, TLV 4 the mode
        /// and TLV 9 the feature byte 1. Setting PREPARE and mStartTime before the send starts the
        /// worker's 2 s reply watch.
        /// </summary>
        private async void checkRemoteStatus(int mode, int batteryThreshold)
        {
            System.Collections.ArrayList subTLVs = new System.Collections.ArrayList();
            byte[] data = null;
            string version = getOTAFileVersion();
            byte[] buffer = new byte[4];
            for (int i = 0; i < 4; ++i)
            {
                buffer[i] = Convert.ToByte(version.Substring(i, 1));
            }
            data = assembleTLV(1, version.Length, buffer);
            subTLVs.Add(data);
            buffer = new byte[2];
            data = assembleTLV(2, 2, buffer);
            subTLVs.Add(data);
            data = assembleTLV(3, mVRAM.Length, mVRAM);
            subTLVs.Add(data);
            byte[] otaMode = new byte[1] { (byte)mode };
            data = assembleTLV(4, 1, otaMode);
            subTLVs.Add(data);
            byte[] feature = new byte[1] { 1 };
            data = assembleTLV(9, 1, feature);
            subTLVs.Add(data);
            var command = assembleCommand(9, 1, subTLVs);
            System.Console.WriteLine("Check Remote Status: " + BLE_Common.Utils.byteToHexString(command));
            state = BLE_Common.eSTATE.STATE_PREPARE;
            mStartTime = System.DateTime.Now;            
            await bleTemp.BleDevice.SendCommand(command);
        }

        /// <summary>
        /// Command 2 with no TLVs, sent once the upgrade reply parses. Its reply carries the
        /// transfer parameters.
        /// </summary>
        private async void requestRemoteParameters()
        {
            var command = assembleCommand(9, 2, null);
            System.Console.WriteLine("Request Remote Parameters: " + BLE_Common.Utils.byteToHexString(command));
            state = BLE_Common.eSTATE.STATE_TRANSFERING;
            await bleTemp.BleDevice.SendCommand(command);
        }

        /// <summary>
        /// Parses the reply to the status check. Bytes 3 and 4 give the block length, so 0x10, 0x00
        /// means 16 bytes starting at byte 5. The block must open with a type 127 TLV whose
        /// four-byte value is logged as the error code; the TLVs after it fill
        /// BLE_Common.RemoteStatus, and type 9 sets remoteCRCSupport. A short frame, or any TLV
        /// that runs past the block, returns false, which leaves the state at PREPARE.
        /// </summary>
        private bool ota_cmd_request_upgrade(byte[] data)
        {
            if (data == null || data.Length < 12)
            {
                return false;
            }
            int tlvsLength = data[3] + ((data[4] << 8));
            if (tlvsLength > data.Length - 5)
            {
                return false;
            }
            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);
            int index = 0;
            // Error Code
            if (tlvs.Length < 7 || tlvs[index] != 127) return false;
            index += 3;
            System.Console.WriteLine("error code: " + BLE_Common.Utils.byteArrayToInt(tlvs, index).ToString());
            index += 4;
            while (index < tlvs.Length)
            {
                // Every TLV needs its three header bytes, and unknown types are skipped by their
                // length.
                if (index + 3 > tlvs.Length) return false;
                int type = tlvs[index++];
                int length = tlvs[index++];
                length += (tlvs[index++] << 8);
                switch (type)
                {
                    case 4:
                        {
                            if (index >= tlvs.Length) return false;
                            BLE_Common.RemoteStatus.batteryThreshold = tlvs[index++];
                        }
                        break;
                    case 5:
                        {
                            if (length > tlvs.Length - index) return false;
                            byte[] versionName = new byte[length];
                            Array.Copy(tlvs, index, versionName, 0, length);
                            BLE_Common.RemoteStatus.versionName = BLE_Common.Utils.byteToHexString(versionName);
                            index += length;
                        }
                        break;
                    case 6:
                        {
                            if (length > tlvs.Length - index) return false;
                            byte[] boardName = new byte[length];
                            Array.Copy(tlvs, index, boardName, 0, length);
                            BLE_Common.RemoteStatus.boardName = BitConverter.ToString(boardName);
                            index += length;
                        }
                        break;
                    case 7:
                        {
                            if (length > tlvs.Length - index) return false;
                            byte[] hwRev = new byte[length];
                            Array.Copy(tlvs, index, hwRev, 0, length);
                            BLE_Common.RemoteStatus.hardwareRev = BLE_Common.Utils.byteToHexString(hwRev);
                            index += length;
                        }
                        break;
                    case 8:
                        {
                            if (index + 4 > tlvs.Length) return false;
                            BLE_Common.RemoteStatus.versionCode = BLE_Common.Utils.byteArrayToInt(tlvs, index);
                            index += 4;
                        }
                        break;
                    case 9:
                        {
                            if (index >= tlvs.Length) return false;
                            BLE_Common.RemoteStatus.featureSupport = tlvs[index++];
                            remoteCRCSupport = (BLE_Common.RemoteStatus.featureSupport & 1) == 1;
                        }
                        break;
                    default:
                        {
                            index += length;
                        }
                        break;

                }
            }
            return true;
        }

        /// <summary>
        /// Reads the transfer parameters from five consecutive TLVs, each a three-byte header
        /// followed by its value. The two-byte values sit at offsets 3, 8, 13 and 18 of the block
        /// and the one-byte ack flag at 23, so the block must hold at least 24 bytes. They are
        /// stored in order as wait timeout, restart timeout, chunk size, interval and ack flag, and
        /// then command 9 reports the app ready.
        /// </summary>
        private void ota_connect_negotiation(byte[] data)
        {
            if ((data == null) || (data.Length < 27)) return;
            int tlvsLength = data[3] + ((data[4] << 8));
            if ((tlvsLength < 24) || (tlvsLength > data.Length - 5)) return;
            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);
            int index = 0;
            index += 2;
            index += 1;
            mWaitTimeout = BLE_Common.Utils.byteArrayToShort(tlvs, index);
            index += 2;
            index += 1;
            index += 2;
            mRestartTimeout = BLE_Common.Utils.byteArrayToShort(tlvs, index);
            index += 2;
            index += 1;
            index += 2;
            mOtaUnits = BLE_Common.Utils.byteArrayToShort(tlvs, index);
            index += 2;
            index += 1;
            index += 2;
            mInterval = BLE_Common.Utils.byteArrayToShort(tlvs, index);
            index += 2;
            index += 1;
            index += 2;
            mAckEnable = BLE_Common.Utils.byteToInt(tlvs[index]);
            index += 1;
            notifyRemoteAppReady(1);
        }

        /// <summary>
        /// Answers one data request. The block holds the start offset at 3 and the range length at
        /// 10, each after a three-byte TLV header. A block longer than 17 bytes also holds a bitmap
        /// TLV whose two-byte length is at 15 and whose bytes start at 17. readFile turns the
        /// bitmap into chunks of the range, each sent as its own frame with a sequence byte
        /// counting from 0. Any exception, such as a block length that runs past the data, fails
        /// the update through OnUpdatePassOrFail.
        /// </summary>
        private async void ota_require_image_data(byte[] data)
        {
            if ((data == null) || (data.Length < 17))
            {
                return;
            }
            try
            {
                byte[] tlvs = new byte[data[3] + ((data[4] << 8))];
                Array.Copy(data, 5, tlvs, 0, tlvs.Length);
                // With acks on, the request block is sent straight back as command 3 under a type
                // 128 header before any chunk goes out.
                if (mAckEnable == 1)
                {
                    byte[] command = new byte[5 + tlvs.Length];
                    command[0] = 9;
                    command[1] = 3;
                    command[2] = 128;
                    command[3] = (byte)tlvs.Length;
                    command[4] = (byte)(tlvs.Length >> 8);
                    Array.Copy(tlvs, 0, command, 5, tlvs.Length);
                    await bleTemp.BleDevice.SendCommand(command);
                }
                int index = 0;
                index += 3;
                int offset = BLE_Common.Utils.byteArrayToInt(tlvs, index);
                index += 4;
                index += 3;
                int length = BLE_Common.Utils.byteArrayToInt(tlvs, index);
                index += 4;
                System.Console.WriteLine("Offset: " + offset.ToString() + " | length: " + length.ToString() + " | File Length: " + mFileLength.ToString());
                // A block of 17 bytes or fewer carries no bitmap, and no chunks are sent for it.
                if (tlvs.Length > 17)
                {
                    index++;
                    int bitmapLength = BLE_Common.Utils.byteArrayToShort(tlvs, index);
                    index += 2;
                    if (tlvs.Length >= (17 + bitmapLength))
                    {
                        byte[] bitmap = new byte[bitmapLength];
                        for (int i = 0; i < bitmapLength; ++i)
                        {
                            bitmap[i] = tlvs[index++];
                        }
                        System.Collections.ArrayList subrList = null;
                        if (is_subwoofer_updating)
                        {
                            subrList = readFile(offset, length, bitmap, subwwofer_fw_path);
                        }
                        if (is_speakers_updating)
                        {
                            subrList = readFile(offset, length, bitmap, speaker_fw_path);
                        }
                        if (bitmap == null) return;
                        int packageOffset = 0;
                        foreach (byte[] item in subrList)
                        {
                            int itemLength = item.Length;
                            byte[] bitstream = null;
                            // CRC frame, command 11: header, sequence byte, the chunk's CRC-32 in
                            // bytes 6 to 9 with the hash bytes reversed, then the chunk from byte
                            // 10. The length counts the sequence byte, the CRC and the chunk, so a
                            // 256-byte chunk gives 261, written as 5, 1.
                            if (remoteCRCSupport)
                            {
                                bitstream = new byte[10 + itemLength];
                                bitstream[0] = 9;
                                bitstream[1] = 11;
                                bitstream[2] = 128;
                                bitstream[3] = (byte)(itemLength + 1 + 4);
                                bitstream[4] = (byte)(((itemLength + 1 + 4) >> 8));
                                // packageOffset % 256 wraps the sequence after 255 chunks within
                                // one request.
                                bitstream[5] = (byte)(packageOffset % 256);

                                //https://www.nuget.org/packages/Crc32.NET/
                                Crc32Algorithm crc = new Crc32Algorithm();
                                byte[] hash = crc.ComputeHash(item);
                                Array.Reverse(hash);
                                Array.Copy(hash, 0, bitstream, 6, 4);
                                Array.Copy(item, 0, bitstream, 10, itemLength);
                            }
                            else
                            {
                                // Frame without checksum, used when the remote did not report CRC
                                // support: command 4, the header, the sequence byte, then the
                                // chunk at byte 6. The length counts the sequence byte and the
                                // chunk (chunk + 1).
                                bitstream = new byte[6 + itemLength];
                                bitstream[0] = 9;
                                bitstream[1] = 4;
                                bitstream[2] = 128;
                                bitstream[3] = (byte)(itemLength + 1);
                                bitstream[4] = (byte)(((itemLength + 1) >> 8));
                                bitstream[5] = (byte)(packageOffset % 256);
                                Array.Copy(item, 0, bitstream, 6, itemLength);
                            }
                            System.Console.WriteLine("Send Package: " + BLE_Common.Utils.byteToHexString(bitstream));
                            // Each chunk sets TRANSFER_SEND and stamps mStartTime just before it
                            // is sent, so the worker's 2 s send timeout runs from the latest
                            // chunk.
                            state = BLE_Common.eSTATE.STATE_TRANSFER_SEND;
                            mStartTime = System.DateTime.Now;
                            await bleTemp.BleDevice.SendCommand(bitstream);
                            packageOffset++;
                        }

                        // Progress is the end of the requested range over the image length, in
                        // whole percent. Offset 4096 and length 600 in a 20480-byte file give 4696
                        // * 100 / 20480 = 22.
                        int percent = ((offset + length) * 100) / mFileLength;


                        OnUpdateProgressData(percent);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(String.Format("Error: {0}", e));
                OnUpdatePassOrFail(false);
            }
        }

        /// <summary>
        /// Shows the percentage on the label and the bar from any thread by calling itself again on
        /// the UI thread. The bar's range is 0 to 100.
        /// </summary>
        private void OnUpdateProgressData(int percent)
        {
            if (this.InvokeRequired)
            {
                Action<int> safeWrite = delegate { OnUpdateProgressData(percent); };
                this.Invoke(safeWrite, percent);
            }
            else
            {
                labelUpdateprogress.Text = String.Format("{0:D}%", percent);
                progressBarupdate.Value = percent;
            }
        }

        /// <summary>
        /// Handles the device's validation result, the byte after the first TLV header. The reply,
        /// command 6 with no TLVs, goes out before the result is acted on. A result of 1 ends the
        /// transfer and moves to the next device. Any other value restores TRANSFER_SEND, so the
        /// send timeout, still measured from the last chunk, restarts the exchange if nothing
        /// follows. Replies are ignored once the subwoofer has finished, until a speaker update
        /// clears that flag.
        /// </summary>
        private async void ota_validate_image(byte[] data)
        {
            if ((data == null) || (data.Length < 7))
            {
                return;
            }
            if (is_subwoofer_update_finished == true)
            {
                return;
            }
            int tlvsLength = data[3] + ((data[4] << 8));
            if ((tlvsLength < 4) || (tlvsLength > data.Length - 5))
            {
                return;
            }
            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);
            int index = 0;
            index += 3;
            int valid = BLE_Common.Utils.byteToInt(tlvs[index]);
            index++;
            var command = assembleCommand(9, 6, null);
            
            await bleTemp.BleDevice.SendCommand(command);
            if (valid == 1)
            {
                mbUpgrade = false;
                if (is_subwoofer_updating)
                {
                    is_subwoofer_update_finished = true;
                }
                state = BLE_Common.eSTATE.STATE_TRANSFERED;
                update_anoter_device();


            }
            else
            {
                state = BLE_Common.eSTATE.STATE_TRANSFER_SEND;
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful validation. After a subwoofer image it removes
        /// the handlers, disconnects and runs compare_with_version again, which moves on to the
        /// speakers, the RC page or the congratulation page. After a speaker image it opens the RC
        /// page if the rc version is behind, and otherwise reports success.
        /// </summary>
        void update_anoter_device()
        {
            if (this.InvokeRequired)
            {
                Action safeWrite = delegate { update_anoter_device(); };
                this.Invoke(safeWrite);
            }
            else
            {
                System.Threading.Thread.Sleep(200);
                if (is_subwoofer_updating)
                {
                    MelriZa.CLocalize local = MelriZa.CLocalize.getInstance();
                    System.Threading.Thread.CurrentThread.CurrentUICulture = local.getCulture();
                    bleTemp.BleDevice.ConnectionStateChanged -= Args_ConnectionStateChanged;
                    bleTemp.BleDevice.CharacteristicValueChanged -= Sender_CharacteristicValueChanged;
                    bleTemp.BleDevice.Disconnect();
                    System.Threading.Thread.Sleep(70);
                    compare_with_version();
                }
                else
                {
                    if (Common.updateInfo.is_rc_update_requires == true)
                    {
                        UpdateRCProcess();
                    }
                    else
                    {
                        OnUpdatePassOrFail(true);
                    }
                }
            }
        }

        /// <summary>
        /// Ends an update attempt on the UI thread and detaches from the device and disconnects in
        /// either case. On success the bar shows 100% and DoEvents repaints it before the page may
        /// close. A speaker update with no RC step then shows the reinsert-battery screen with
        /// Next; one with an RC step opens the RC page; any other case closes with congratulations.
        /// Failure goes to OnRetry.
        /// </summary>
        private void OnUpdatePassOrFail( bool status)
        {
            if (this.InvokeRequired)
            {
                Action<bool> safeWrite = delegate { OnUpdatePassOrFail(status); };
                this.Invoke(safeWrite, status);
            }
            else
            {
                bleTemp.BleDevice.ConnectionStateChanged -= Args_ConnectionStateChanged;
                bleTemp.BleDevice.CharacteristicValueChanged -= Sender_CharacteristicValueChanged;

                bleTemp.BleDevice.Disconnect();
                if (status == true)
                {
                    progressBarupdate.Value = 100;
                    labelUpdateprogress.Text = "100%";
                    Application.DoEvents();
                    state = BLE_Common.eSTATE.STATE_PASS;
                    is_subwoofer_updating = false;
                    if (Common.updateInfo.is_speakers_update_requires && !Common.updateInfo.is_rc_update_requires)
                    {
                        MelriZa.CLocalize local = MelriZa.CLocalize.getInstance();
                        System.Threading.Thread.CurrentThread.CurrentUICulture = local.getCulture();
                        this.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_6;
                        labelStep1.Visible = true;
                        labelStep2.Visible = false;
                        labelStep3.Visible = false;

                        labelStep1.Text = Localization.ResourceStr.reinsertbattery;

                         buttonNext.Text = Localization.ResourceStr.next;
                        buttonNext.Enabled = true;
                        buttonNext.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;


                        labelPromptMessage.Visible = false;
                        labelUpdatefw.Visible = false;
                        labelUpdateprogress.Visible = false;
                        progressBarupdate.Visible = false;
                        label_cur_ver1.Visible = false;
                        label_target_ver1.Visible = false; 

                        is_speakers_update_end = true;
                    }
                    else if (Common.updateInfo.is_speakers_update_requires && Common.updateInfo.is_rc_update_requires)
                    {
                        UpdateRCProcess();
                    }
                    else
                    {
                        Common.NextPage = PageIndex.FormCongratulation;
                        this.Close();
                    }
                }
                else
                {
                    OnRetry();
                }
            }
        }

        /// <summary>
        /// Cuts the requested range into chunks of mOtaUnits bytes, one for each index from
        /// getZeroBitIndexMap, in index order. Each chunk starts at offset + index * mOtaUnits and
        /// is the smaller of mOtaUnits and what remains of the range. With offset 4096, length 600,
        /// 256-byte units and indexes 0, 1, 2, this gives 256 bytes at 4096, 256 at 4352 and 88 at
        /// 4608; an index of 3 would leave nothing and ends the loop. A chunk that would run past
        /// the end of the file also ends it. The whole file is read again on every call.
        /// </summary>
        private System.Collections.ArrayList readFile(int offset, int length, byte[] bitmap, string fw_path)
        {
            byte[] bin = System.IO.File.ReadAllBytes(fw_path);
            mFileLength = bin.Length;
            if (mFileLength <= 0)
            {
                return null;
            }
            int[] indexes = BLE_Common.Utils.getZeroBitIndexMap(bitmap);
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            for (int i = 0; i < indexes.Length; ++i)
            {
                int remaining = length - (indexes[i] * mOtaUnits);
                if (remaining <= 0)
                {
                    break;
                }
                int pos = offset + (indexes[i] * mOtaUnits);
                int size = remaining > mOtaUnits? mOtaUnits: remaining;
                if (bin.Length < (pos + size))
                {
                    break;
                }
                byte[] subpackage = new byte[size];
                Array.Copy(bin, pos, subpackage, 0, size);
                list.Add(subpackage);
            }
            return list;
        }

        /// <summary>
        /// Sends command 9 with one TLV of type 1 that holds the state byte. With state 1 the frame
        /// is 9, 9, 128, 4, 0, 1, 1, 0, 1.
        /// </summary>
        private async void notifyRemoteAppReady(int state)
        {
            System.Collections.ArrayList subTLVs = new System.Collections.ArrayList();
            byte[] data = null;
            byte[] appState = new byte[1] { (byte)state };
            data = assembleTLV(1, 1, appState);
            subTLVs.Add(data);
            var command = assembleCommand(9, 9, subTLVs);
            System.Console.WriteLine("Notify Remote App Ready: " + BLE_Common.Utils.byteToHexString(command));
            await bleTemp.BleDevice.SendCommand(command);
        }

        /// <summary>
        /// Runs until the form closes and polls every 50 ms. During a transfer, more than 2 s
        /// without sending a chunk restarts the exchange with a new status check. That is allowed
        /// four times; the next timeout fails the update and ends the worker. Outside a transfer, a
        /// status check that gets no reply within 2 s fails the update once.
        /// </summary>
        private void backgroundWorker_transfer_timeout_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!backgroundWorker_transfer_timeout.CancellationPending)
            {
                System.Threading.Thread.Sleep(50);
                if (mbUpgrade == true)
                {
                    if (state == BLE_Common.eSTATE.STATE_TRANSFER_SEND)
                    {
                        TimeSpan span = System.DateTime.Now - mStartTime;
                        if (span.TotalSeconds > 2)
                        {
                            // Reached on the fifth timeout, after restarts at counts 0 to 3.
                            if (mRetryTimes > 3)
                            {
                                mbUpgrade = false;
                                OnUpdatePassOrFail(false);
                                return;
                            }
                            // A restart sends a new status check from this worker thread. That
                            // sets PREPARE, so the prepare watch below fails the update if the
                            // device does not answer within 2 s.
                            checkRemoteStatus(mOTAMode, mBatteryThreshold);
                            mRetryTimes++;
                        }
                    }
                }
                if (state == BLE_Common.eSTATE.STATE_PREPARE)
                {
                    TimeSpan span = System.DateTime.Now - mStartTime;
                    if (span.TotalSeconds > 2)
                    {
                        // Setting FAIL before the call means the prepare timeout fires only once.
                        state = BLE_Common.eSTATE.STATE_FAIL;
                        OnPreparedTimeout();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the prepare-timeout failure from the worker thread onto the UI thread.
        /// </summary>
        private void OnPreparedTimeout()
        {
            if (this.InvokeRequired)
            {
                Action safeWrite = delegate { OnPreparedTimeout(); };
                this.Invoke(safeWrite);
            }
            else
            {
                OnUpdatePassOrFail(false);
            }
        }

        /// <summary>
        /// Asks whether to retry, waiting on the UI thread while the modal box is open. Retry
        /// detaches from the scanner and the device, disconnects, waits 200 ms and closes with the
        /// retry page next; Cancel closes with Close next.
        /// </summary>
        private void OnRetry()
        {
            DialogResult rec = MessageBox.Show(Localization.ResourceStr.updatefail, this.labelHeader.Text, MessageBoxButtons.RetryCancel,
                MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

            if (rec == System.Windows.Forms.DialogResult.Retry)
            {
                state = BLE_Common.eSTATE.STATE_FAIL;
                
                bleManager.FoundDevice -= BleManager_FoundDevice;
                bleTemp.BleDevice.ConnectionStateChanged -= Args_ConnectionStateChanged;
                bleTemp.BleDevice.CharacteristicValueChanged -= Sender_CharacteristicValueChanged;
                bleTemp.BleDevice.Disconnect();

                System.Threading.Thread.Sleep(200);

                Common.NextPage = PageIndex.FormRetry;
                this.Close();
            }
            else
            {
                Common.NextPage = PageIndex.Close;
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every close path. It detaches from the scanner, deletes the speaker image file
        /// if present and cancels the timeout worker, which sees the request within 50 ms. The
        /// subwoofer image file stays in place.
        /// </summary>
        private void Form_Update_FormClosing(object sender, FormClosingEventArgs e)
        {
            bleManager.FoundDevice -= BleManager_FoundDevice;
            System.IO.FileInfo brfi = new System.IO.FileInfo(speaker_fw_path);
            if (brfi.Exists)
            {
                brfi.Delete();
            }
            if (this.backgroundWorker_transfer_timeout.IsBusy)
            {
                this.backgroundWorker_transfer_timeout.CancelAsync();
            }


        }

        /// <summary>
        /// Exit appears with the Cancel caption after a failed version read, and it always closes
        /// the page with Close next.
        /// </summary>
        private void buttonExit_Click(object sender, EventArgs e)
        {
            buttonExit.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_clicked;
            Common.NextPage = PageIndex.Close;
            this.Close();
        }

        private void buttonExit_MouseEnter(object sender, EventArgs e)
        {
            buttonExit.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_hover;
        }

        private void buttonExit_MouseLeave(object sender, EventArgs e)
        {
            buttonExit.BackgroundImage = NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
        }


        /// <summary>
        /// Moves the prompt 125 px down for true and 125 px up for false, relative to where it is
        /// now. The first Next click moves it down and compare_with_version moves it back up, so
        /// any unpaired call leaves it shifted.
        /// </summary>
        private void MovePromptMessageLabel(bool bMove)
        {
            if(bMove)
            {
                var temp = labelPromptMessage.Location;
                Point tempPoint = new Point(temp.X, temp.Y + 125);
                labelPromptMessage.Location = tempPoint;
            }
            else
            {
                var temp = labelPromptMessage.Location;
                Point tempPoint = new Point(temp.X, temp.Y - 125);
                labelPromptMessage.Location = tempPoint;
            }
        }
    } 
    #endregion
}
