/*
 * Runs a firmware update of a Bluetooth LE device from a borderless wizard page: it scans for a
 * device whose name contains the configured broadcast name, connects, shows the current and target
 * versions, and then sends an init packet and a firmware image when UPDATE is clicked. Each image
 * goes through the same cycle: select (the device reports its maximum object size, offset and
 * CRC), create an object, stream it in chunks of at most 20 bytes, compare the device's CRC with a
 * local CRC32 of everything sent so far, then execute. The send methods set the shared state field
 * before writing, and Sender_CharacteristicValueChanged uses that state to pick the next step when
 * the device answers. A background worker watches the same state and mStartTime to resend after
 * three silent seconds, and every failure path goes through OnRetry, which either rescans from the
 * start or closes the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Force.Crc32;
using MelriZa;
using BLE_Common;
using static BLE_Common.Utils;

namespace NommoV2ProCustomerFWUpdater
{
    public partial class Form_RC_Update : Form
    {
        /// <summary>
        /// Cursor position in client coordinates at the last mouse press, used by
        /// Form_Update_MouseMove to drag the borderless form.
        /// </summary>
        private Point lastPoint;
        #region Variables
        /// <summary>
        /// Shared scanner that raises FoundDevice; subscribed in Form_Update_Load and driven with
        /// StartScan and StopScan.
        /// </summary>
        readonly bleInterface.BleManager bleManager = bleInterface.BleManager.Instance;
        /// <summary>
        /// Holds the connected device; every command and chunk is sent through bleTemp.BleDevice,
        /// so it must be set by BleManager_FoundDevice before any send.
        /// </summary>
        MelriZa.BleTemplate bleTemp = new MelriZa.BleTemplate();
        /// <summary>
        /// Reset just before each command that expects a reply; the timeout worker measures the
        /// elapsed time from it.
        /// </summary>
        DateTime mStartTime = DateTime.Now;
        /// <summary>
        /// Current protocol step, read and written by the UI thread, the BLE notification handler
        /// and the timeout worker; responses are matched against it.
        /// </summary>
        BLE_Common.eSTATE state;
        /// <summary>
        /// Counts watchdog timeouts; the update fails once it exceeds 5.
        /// </summary>
        int mRetryTimes;
        /// <summary>
        /// Set once the connection is up, after which further connection-state events are ignored;
        /// OnRetry clears it.
        /// </summary>
        Boolean ble_is_connected;
        /// <summary>
        /// Size of the next init-packet object, first taken from the device's select reply and
        /// reduced to the leftover byte count for the final object.
        /// </summary>
        UInt32 init_maximum_size;
        /// <summary>
        /// Same as init_maximum_size, for the firmware image.
        /// </summary>
        UInt32 fw_maximum_size;
        /// <summary>
        /// Offset the device last reported in a select or CRC reply.
        /// </summary>
        UInt32 transfer_offset;
        /// <summary>
        /// CRC the device last reported in a select or CRC reply, assembled little-endian from the
        /// packet.
        /// </summary>
        UInt32 transfer_crc;
        #endregion
        #region Initialization
        /// <summary>
        /// Count of bytes of the current image treated as sent; advanced per chunk, set from the
        /// device offset on select, and moved back by one object size when a CRC check fails.
        /// </summary>
        int current_transfer_index;
        /// <summary>
        /// Set true before each chunk loop, so the CRC request after it always runs.
        /// </summary>
        private bool mbTransfer;
        /// <summary>
        /// Local CRC32 of the init data sent so far, compared with the CRC the device reports in
        /// its CRC_GET reply.
        /// </summary>
        private UInt32 init_transfer_crc;
        /// <summary>
        /// Local CRC32 of the firmware data sent so far, used in the same way as init_transfer_crc.
        /// </summary>
        private UInt32 fw_transfer_crc;
        /// <summary>
        /// Counts objects re-sent after a CRC mismatch; the timeout worker fails the update once it
        /// exceeds 10.
        /// </summary>
        private int mRetrySend;
        /// <summary>
        /// Set as soon as a matching device is found and a connect is started, so later scan
        /// results are dropped; cleared on disconnect.
        /// </summary>
        private bool is_first_connect;

        public Form_RC_Update()
        {
            InitializeComponent();
        }
        #endregion

        #region MainForm Event Handler
        /// <summary>
        /// Subscribes to FoundDevice before OnInitialization starts scanning, so the first scan
        /// result cannot arrive without a handler, and starts the timeout worker only if it is not
        /// already running.
        /// </summary>
        private void Form_Update_Load(object sender, EventArgs e)
        {
            this.DoubleBuffered = true; //rubber paint effect
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            CLocalize localize = CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();

            // The localized title is a format string filled with the product name in upper case;
            // the same text becomes both the window caption and the header label.
            this.labelHeader.Text = this.Text = String.Format(
                                NommoV2ProCustomerFWUpdater.Localization.ResourceStr.Title,
                                MelriZa.Common.updateInfo.product_name.ToUpper());
            this.labelHeader.ForeColor = Common.greendarktheme;

            if (Common.fordummy)
            {
                this.labelHeader.Text += "(DUMMY)";
            }

            this.buttonCancel.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.cancel;
            this.buttonNext.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.update;

            if (!this.backgroundWorker_transfer_timeout.IsBusy)
            {
                this.backgroundWorker_transfer_timeout.RunWorkerAsync();
            }

            this.bleManager.FoundDevice += BleManager_FoundDevice;
            OnInitialization();
        }

        /// <summary>
        /// Puts the page back in its waiting state and starts scanning; Form_Update_Load and the
        /// Retry path of OnRetry both call it, so it must reset every control the update run
        /// changes. The UPDATE button stays disabled until show_device_version enables it after a
        /// connection.
        /// </summary>
        private void OnInitialization()
        {
            CLocalize localize = CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();

            // The background image and first instruction depend on whether a speaker update is
            // also required.
            if (Common.updateInfo.is_speakers_update_requires)
            {
                this.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.LayaT3_Step0_1;
                labelStep1.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.reinsertbattery;
            }
            else
            {
                this.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.LayaT3_Step1;
                labelStep1.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.openbatterycover;
            }
            labelStep2.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.entbootloader;

            label_cur_ver.Visible = false;
            label_target_ver.Visible = false;
            label_cur_ver.ForeColor = Common.lightgray;
            label_target_ver.ForeColor = Common.lightgray;

            labelPromptMessage.Visible = true;
            labelPromptMessage.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.rcbleconnecting;
            labelPromptMessage.ForeColor = Common.greendarktheme;

            labelUpdatefw.Visible = false;
            labelUpdateprogress.Visible = false;
            progressBarupdate.Visible = false;

            labelStep1.ForeColor = Common.lightgray;
            labelStep2.ForeColor = Common.lightgray;

            this.buttonNext.Enabled = false;
            this.buttonNext.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.update;
            this.buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
            this.buttonNext.ForeColor = Common.btnfontcolor;

            this.bleManager.StartScan();
        }

        /// <summary>
        /// 鼠标按下事件，将鼠标位置记录在lastPoint变量里
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Update_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(String.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            this.lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// NextPage starts as FormCongratulation; the cancel and failure paths overwrite it with
        /// Close before closing.
        /// </summary>
        private void Form_Update_Shown(object sender, EventArgs e)
        {
            Common.NextPage = PageIndex.FormCongratulation;

            // fRate scales the logo width to the actual form width, 730 being the designed client
            // width; at 730 pixels fRate is 1 and the header must fit within Width - logowidth -
            // 50.
            float fRate = this.Width / 730f;
            // Shrinks the header font one point at a time until it fits, so long localized titles
            // do not run into the logo.
            while (this.labelHeader.Width > this.Width - (Common.logowidth * fRate) - 50)
            {
                this.labelHeader.Font = new Font(this.labelHeader.Font.FontFamily, this.labelHeader.Font.Size - 1);
            }

            // Anchors UPDATE 40 pixels from the right edge and hspacebtnbottom from the bottom,
            // and places CANCEL to its left with a wspacebutton gap.
            this.buttonNext.Location = new Point(this.Size.Width - this.buttonNext.Width - 40,
                this.Size.Height - this.buttonNext.Height - Common.hspacebtnbottom);
            this.buttonCancel.Location = new Point(this.buttonNext.Location.X - Common.wspacebutton - this.buttonCancel.Width,
            this.buttonNext.Location.Y);

            CLocalize localize = CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();
        }

        /// <summary>
        /// The form has no border, so dragging with the left button moves it by how far the cursor
        /// moved since the press; the point stays fixed relative to the form, so the delta is
        /// recomputed on each move.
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
            this.buttonCancel.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_hover;
        }

        private void buttonCancel_MouseLeave(object sender, EventArgs e)
        {
            this.buttonCancel.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
        }

        /// <summary>
        /// Sets NextPage to Close before closing so the caller leaves the wizard instead of showing
        /// the success page.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.buttonCancel.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_clicked;
            Common.NextPage = PageIndex.Close;

            Close();
        }

        private void buttonNext_MouseEnter(object sender, EventArgs e)
        {
            this.buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_hover;
        }

        private void buttonNext_MouseLeave(object sender, EventArgs e)
        {
            this.buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
        }

        /// <summary>
        /// Disables UPDATE first so a second click cannot start a parallel transfer, shows the
        /// progress controls at 0%, and starts the protocol with the init-packet select.
        /// OnSelectInitialPacket is async void, so this handler returns once the first write is
        /// awaited.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            CLocalize localize = CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();

            this.buttonNext.Enabled = false;
            this.buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_disabled;
            this.buttonNext.ForeColor = Common.lightgray;

            labelPromptMessage.Visible = true;
            labelPromptMessage.ForeColor = Common.greendarktheme;
            labelPromptMessage.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.dontpoweroff;

            labelUpdatefw.Visible = true;
            labelUpdatefw.ForeColor = Common.lightgray;
            labelUpdatefw.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.updatefw;

            labelUpdateprogress.Visible = true;
            labelUpdateprogress.ForeColor = Common.lightgray;
            labelUpdateprogress.Text = "0%";

            progressBarupdate.Visible = true;
            progressBarupdate.Value = 0;
            progressBarupdate.Maximum = 100;
            progressBarupdate.Minimum = 0;

            OnSelectInitialPacket();
            Thread.Sleep(50);
        }

        /// <summary>
        /// Marshals itself to the UI thread with Invoke, since it is called after a connection
        /// event; it then shows the current and target versions from Common.updateInfo and enables
        /// UPDATE.
        /// </summary>
        private void show_device_version()
        {
            if (this.InvokeRequired)
            {
                Action action = new Action(show_device_version);
                this.Invoke(action);
                return;
            }

            CLocalize localize = CLocalize.getInstance();
            System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();

            this.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.LayaT3_Remote;
            labelStep1.ForeColor = Common.lightgray;

            label_cur_ver.Visible = true;
            label_cur_ver.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.podversion + " " +
                Common.updateInfo.current_rc_fw_version;
            label_cur_ver.ForeColor = Common.lightgray;
            label_target_ver.Visible = true;
            label_target_ver.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.latestversion + " " +
                Common.updateInfo.rc_target_fw_version;
            label_target_ver.ForeColor = Common.greendarktheme;
            labelPromptMessage.Visible = true;
            buttonNext.Enabled = true;
            buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
            labelPromptMessage.Text = NommoV2ProCustomerFWUpdater.Localization.ResourceStr.anupdaterequired;
            labelPromptMessage.ForeColor = Common.greendarktheme;
            labelStep1.Text = string.Empty;
            labelStep2.Text = string.Empty;
        }
        #endregion

        #region bleManager event handle
        /// <summary>
        /// Connection events are ignored once a connection is up. The work is queued to the UI
        /// thread with BeginInvoke, so the sleeps there block the UI briefly.
        /// </summary>
        private void BleDevice_ConnectionStateChanged(bleInterface.BleDevice sender, bool args)
        {
            if (ble_is_connected)
            {
                return;
            }

            this.BeginInvoke(new MethodInvoker(() =>
            {
                bleManager.StopScan();

                // On connect, notifications are subscribed before versions are shown and UPDATE is
                // enabled, so no device reply can come before the handler is attached. On a drop
                // before connecting, scanning restarts after 500 ms.
                if (args == true)
                {
                    Thread.Sleep(200);
                    ble_is_connected = true;
                    sender.CharacteristicValueChanged += Sender_CharacteristicValueChanged;
                    show_device_version();
                }
                else
                {
                    Thread.Sleep(500);
                    bleManager.StartScan();
                }
            }));
        }

        /// <summary>
        /// Handles every device reply; byte 0 marks a command response, byte 1 echoes the command
        /// and byte 2 is the result. Any short, malformed or failed reply goes to OnRetry, and
        /// otherwise the echoed command together with state chooses the next step.
        /// </summary>
        private void Sender_CharacteristicValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, byte[] data)
        {
            Console.WriteLine("Received Command Data: " + byteToHexString(data));
            if (data == null || data.Length < 3)
            {
                OnRetry();
                return;
            }

            // Select replies need 15 bytes (size, offset, CRC at bytes 3 to 14) and CRC replies
            // need 11 (offset, CRC at bytes 3 to 10), so the fields read below are in range.
            if ((data[1] == (byte)eCMD.CMD_SELECT && data.Length < 15) ||
                (data[1] == (byte)eCMD.CMD_CRC_GET && data.Length < 11))
            {
                OnRetry();
                return;
            }

            if (data[0] != (byte)eDATA.DATA_CMD_RES ||
               data[2] != (byte)eCMD_RESULT.CMD_RESULT_OK)
            {
                OnRetry();
                return;
            }

            switch (data[1])
            {
                case (byte)eCMD.CMD_SELECT:
                    if (state == eSTATE.STATE_SEL_INITPKT)
                    {
                        // Each 32-bit field is read little-endian, so bytes 3..6 = 00 01 00 00
                        // give a size of 0x100 = 256.
                        init_maximum_size = (UInt32)(data[6] * 0x1000000 + data[5] * 0x10000 + data[4] * 0x100 + data[3]);
                        transfer_offset = (UInt32)(data[10] * 0x1000000 + data[9] * 0x10000 + data[8] * 0x100 + data[7]);
                        transfer_crc = (UInt32)(data[14] * 0x1000000 + data[13] * 0x10000 + data[12] * 0x100 + data[11]);

                        // A zero size is rejected here also because the size is used as a divisor
                        // in the remainder checks below; an offset beyond the data length cannot
                        // be resumed.
                        if (init_maximum_size == 0 ||
                            transfer_offset > Common.updateInfo.initial_data_len ||
                            transfer_offset > Common.updateInfo.initial_data.Length)
                        {
                            OnRetry();
                            return;
                        }

                        // The device already holds the whole init packet with the right CRC, so
                        // the init phase is skipped and the firmware select is sent.
                        if (transfer_offset == Common.updateInfo.initial_data_len &&
                            transfer_crc == Common.updateInfo.initial_data_crc)
                        {
                            OnSelectFWPacket();
                        }
                        else
                        {
                            // The device's data is resumed only if its CRC matches the init data up
                            // to its offset; otherwise the init packet is sent again from zero.
                            byte[] held_data = new byte[transfer_offset];
                            Array.Copy(Common.updateInfo.initial_data, held_data, transfer_offset);
                            var heldHash = new Crc32Algorithm().ComputeHash(held_data);
                            if (transfer_crc != (UInt32)(heldHash[0] * 0x1000000 + heldHash[1] * 0x10000 + heldHash[2] * 0x100 + heldHash[3]))
                            {
                                transfer_offset = 0;
                            }

                            // When only a partial object remains, the object size becomes that
                            // remainder; with 300 bytes and a size of 256, 300 % 256 = 44, which
                            // matches 300 - 256 = 44 at offset 256, so the last object is 44
                            // bytes.
                            if (Common.updateInfo.initial_data_len % init_maximum_size > 0 &&
                                Common.updateInfo.initial_data_len % init_maximum_size ==
                                Common.updateInfo.initial_data_len - transfer_offset)
                            {
                                init_maximum_size = (UInt32)(Common.updateInfo.initial_data_len % init_maximum_size);
                            }

                            // Resuming starts from the device offset, or from 0 if the CRC check
                            // above reset it.
                            current_transfer_index = (int)transfer_offset;
                            OnPreparedTransferInitialPacket();
                        }
                    }
                    else if (state == eSTATE.STATE_SEL_FWDATA)
                    {
                        fw_maximum_size = (UInt32)(data[6] * 0x1000000 + data[5] * 0x10000 + data[4] * 0x100 + data[3]);
                        transfer_offset = (UInt32)(data[10] * 0x1000000 + data[9] * 0x10000 + data[8] * 0x100 + data[7]);
                        transfer_crc = (UInt32)(data[14] * 0x1000000 + data[13] * 0x10000 + data[12] * 0x100 + data[11]);

                        if (fw_maximum_size == 0 ||
                            transfer_offset > Common.updateInfo.fw_data_len ||
                            transfer_offset > Common.updateInfo.fw_file_data.Length)
                        {
                            OnRetry();
                            return;
                        }

                        // Local CRC32 of the first transfer_offset firmware bytes, with hash byte
                        // 0 as the most significant byte, is compared with the device's CRC to
                        // decide whether to resume.
                        byte[] current_data = new byte[transfer_offset];
                        Array.Copy(Common.updateInfo.fw_file_data, current_data, transfer_offset);
                        Crc32Algorithm crc32 = new Crc32Algorithm();
                        var hashTable = crc32.ComputeHash(current_data);
                        UInt32 hash_crc32 = (UInt32)(hashTable[0] * 0x1000000 + hashTable[1] * 0x10000 + hashTable[2] * 0x100 + hashTable[3]);

                        current_transfer_index = (int)transfer_offset;

                        // The original size is kept in temp so the remainder test and the new size
                        // both use the device's value, as in the init branch.
                        UInt32 temp_fw_maximum_size = fw_maximum_size;
                        if (Common.updateInfo.fw_data_len % temp_fw_maximum_size > 0 &&
                            Common.updateInfo.fw_data_len % temp_fw_maximum_size ==
                            Common.updateInfo.fw_data_len - transfer_offset)
                        {
                            fw_maximum_size = (UInt32)(Common.updateInfo.fw_data_len % temp_fw_maximum_size);
                        }

                        // On a match the transfer resumes at the device offset with a new object;
                        // otherwise the firmware select is sent again.
                        if (transfer_crc == hash_crc32)
                        {
                            OnPreparedTransferFwPacket();
                        }
                        else
                        {
                            OnSelectFWPacket();
                        }
                    }
                    break;
                // The device has created the object, so the chunks for it are streamed next.
                case (byte)eCMD.CMD_CREATE:
                    if (state == eSTATE.STATE_CREATE_INITPKT)
                    {
                        OnTransferInitialData();
                    }
                    else if (state == eSTATE.STATE_CREATE_FWDATA)
                    {
                        OnTransferFwData();
                    }
                    break;
                // The device reports the offset and CRC of what it has received; its CRC is
                // compared with the one computed locally after the last chunk loop.
                case (byte)eCMD.CMD_CRC_GET:
                    transfer_offset = (UInt32)(data[6] * 0x1000000 + data[5] * 0x10000 + data[4] * 0x100 + data[3]);
                    transfer_crc = (UInt32)(data[10] * 0x1000000 + data[9] * 0x10000 + data[8] * 0x100 + data[7]);

                    // A match moves to execute; state changes first, so the mismatch checks below
                    // cannot also fire for the same reply.
                    if (state == eSTATE.STATE_CHECK_INITPKT && transfer_crc == init_transfer_crc)
                    {
                        state = eSTATE.STATE_EXCUTE_INITPKT;
                        OnExecute();
                    }
                    else if (state == eSTATE.STATE_CHECK_FWDATA && transfer_crc == fw_transfer_crc)
                    {
                        state = eSTATE.STATE_EXCUTE_FWDATA;
                        OnExecute();
                    }

                    // A mismatch moves the index back by one object size and re-creates that
                    // object; each resend counts toward the limit of 10 in the timeout worker.
                    if (state == eSTATE.STATE_CHECK_INITPKT && transfer_crc != init_transfer_crc)
                    {
                        current_transfer_index -= (int)init_maximum_size;
                        ++mRetrySend;
                        OnPreparedTransferInitialPacket();
                    }
                    else if (state == eSTATE.STATE_CHECK_FWDATA && transfer_crc != fw_transfer_crc)
                    {
                        current_transfer_index -= (int)fw_maximum_size;
                        ++mRetrySend;
                        OnPreparedTransferFwPacket();
                    }
                    break;
                case (byte)eCMD.CMD_EXECUTE:
                    if (state == eSTATE.STATE_EXCUTE_INITPKT)
                    {
                        // After each executed object the remainder test runs again, so the final
                        // object is cut to the leftover bytes before it is created.
                        UInt32 temp_init_maximum_size = init_maximum_size;
                        if (Common.updateInfo.initial_data_len % temp_init_maximum_size > 0 &&
                            Common.updateInfo.initial_data_len % temp_init_maximum_size ==
                            Common.updateInfo.initial_data_len - current_transfer_index)
                        {
                            init_maximum_size = (UInt32)(Common.updateInfo.initial_data_len % temp_init_maximum_size);
                        }

                        // Once all init bytes are executed, the firmware phase starts with its own
                        // select.
                        if (current_transfer_index < Common.updateInfo.initial_data_len)
                        {
                            OnPreparedTransferInitialPacket();
                        }
                        else
                        {
                            OnSelectFWPacket();
                        }
                    }
                    else if (state == eSTATE.STATE_EXCUTE_FWDATA)
                    {
                        UInt32 temp_fw_maximum_size = fw_maximum_size;
                        if (Common.updateInfo.fw_data_len % temp_fw_maximum_size > 0 &&
                            Common.updateInfo.fw_data_len % temp_fw_maximum_size ==
                            Common.updateInfo.fw_data_len - current_transfer_index)
                        {
                            fw_maximum_size = (UInt32)(Common.updateInfo.fw_data_len % temp_fw_maximum_size);
                        }

                        if (current_transfer_index < Common.updateInfo.fw_data_len)
                        {
                            // Progress is the share of firmware bytes executed; 250 of 1000 bytes
                            // gives 25.
                            int progress_percent = (int)(((100 * current_transfer_index) / Common.updateInfo.fw_data_len));
                            OnSetProgressBar(progress_percent);

                            OnPreparedTransferFwPacket();
                        }
                        else if (current_transfer_index == Common.updateInfo.fw_data_len)
                        {
                            state = eSTATE.STATE_PASS;

                            Thread.Sleep(50);
                            OnUpdatePassOrFail(true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Scan results are queued to the UI thread; once a connect has started, further results
        /// only stop the scan. Matching is a case-insensitive substring test against
        /// rc_broadcast_name.
        /// </summary>
        private void BleManager_FoundDevice(bleInterface.BleManager sender, bleInterface.BleDevice args)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                if (true == is_first_connect)
                {
                    bleManager.StopScan();
                    return;
                }

                var dev_name = args.Name.ToUpper();
                if (dev_name.Contains(Common.updateInfo.rc_broadcast_name.ToUpper()))
                {
                    bleManager.StopScan();
                    // The connection-state handler is attached before Connect so the connect event
                    // reaches it.
                    bleTemp.BleDevice = args;
                    bleTemp.BleDevice.ConnectionStateChanged += BleDevice_ConnectionStateChanged;
                    args.Connect();
                    is_first_connect = true;
                }
            }));
        }

        /// <summary>
        /// Marshals to the UI thread, detaches both device handlers and disconnects on pass or
        /// fail. On pass it fills the bar to 100%, lets the UI repaint with DoEvents, and closes
        /// toward the success page; on fail it asks the user through OnRetry.
        /// </summary>
        private void OnUpdatePassOrFail(bool status)
        {
            if (this.InvokeRequired)
            {
                var callBack = new Action<bool>(OnUpdatePassOrFail);
                this.Invoke(callBack, new object[] { status });
                return;
            }

            bleTemp.BleDevice.ConnectionStateChanged -= BleDevice_ConnectionStateChanged;
            bleTemp.BleDevice.CharacteristicValueChanged -= Sender_CharacteristicValueChanged;

            bleTemp.BleDevice.Disconnect();
            is_first_connect = false;

            if (status == true)
            {
                this.progressBarupdate.Value = 100;
                this.labelUpdateprogress.Text = "100%";
                Application.DoEvents();
                Thread.Sleep(100);

                state = eSTATE.STATE_PASS;
                Common.NextPage = PageIndex.FormCongratulation;
                Close();
            }
            else
            {
                state = eSTATE.STATE_FAIL;
                OnRetry();
            }
        }
        #endregion

        #region Send Command
        /// <summary>
        /// Selects the init packet (type 0x01); state is set before sending so both the reply
        /// handler and the timeout worker see the step. A failed write goes straight to OnRetry.
        /// </summary>
        private async void OnSelectInitialPacket()
        {
            state = eSTATE.STATE_SEL_INITPKT;
            byte[] cmd = new byte[2]; // Command size : 2
            cmd[0] = (byte)eCMD.CMD_SELECT;
            cmd[1] = 0x01;

            mStartTime = DateTime.Now;
            if (!await bleTemp.BleDevice.SendCommandWithReponse(cmd))
            {
                OnRetry();
            }
        }

        /// <summary>
        /// Selects the firmware image (type 0x02), the same way as OnSelectInitialPacket.
        /// </summary>
        private async void OnSelectFWPacket()
        {
            state = eSTATE.STATE_SEL_FWDATA;
            byte[] cmd = new byte[2]; // Command size : 2
            cmd[0] = (byte)eCMD.CMD_SELECT;
            cmd[1] = 0x02;

            mStartTime = DateTime.Now;
            if (!await bleTemp.BleDevice.SendCommandWithReponse(cmd))
            {
                OnRetry();
            }
        }

        /// <summary>
        /// Creates an init-packet object of init_maximum_size bytes: the command byte, type 0x01
        /// and the size in BitConverter's host byte order. The write result is not checked here, so
        /// a missing reply is left to the 3-second timeout.
        /// </summary>
        private async void OnPreparedTransferInitialPacket()
        {
            state = eSTATE.STATE_CREATE_INITPKT;
            byte[] cmd = new byte[6]; // Command size : 6 
            cmd[0] = (byte)eCMD.CMD_CREATE;
            cmd[1] = 0x01;
            var msg = BitConverter.GetBytes(init_maximum_size);
            cmd[2] = msg[0];
            cmd[3] = msg[1];
            cmd[4] = msg[2];
            cmd[5] = msg[3];

            mStartTime = DateTime.Now;
            await bleTemp.BleDevice.SendCommandWithReponse(cmd);
        }

        /// <summary>
        /// Streams one init-packet object starting at current_transfer_index and then asks the
        /// device for its CRC. The bounds check makes sure the whole object lies inside
        /// initial_data before copying.
        /// </summary>
        private async void OnTransferInitialData()
        {
            if (current_transfer_index < 0 ||
                current_transfer_index > Common.updateInfo.initial_data.Length ||
                init_maximum_size > Common.updateInfo.initial_data.Length - current_transfer_index)
            {
                OnRetry();
                return;
            }

            mbTransfer = true;
            byte[] cmd = new byte[20];
            byte[] transfer_packet = new byte[init_maximum_size];

            Array.Copy(Common.updateInfo.initial_data, current_transfer_index, transfer_packet, 0, init_maximum_size);
            // Number of writes is the size divided by 20, rounded up; a 44-byte object takes 3
            // writes of 20, 20 and 4 bytes.
            var times = (int)(init_maximum_size % 20 == 0 ? (init_maximum_size / 20) : (init_maximum_size / 20) + 1); // Command Size : 20

            for (var j = 0; j < times; j++)
            {
                Array.Clear(cmd, 0, 20);
                // The last write of a size not a multiple of 20 carries only the remainder, so no
                // padding bytes are sent and the index moves by exactly the object size.
                if (init_maximum_size % 20 > 0 && j == times - 1)
                {
                    cmd = new byte[(int)(init_maximum_size % 20)];
                    current_transfer_index += (int)(init_maximum_size % 20);
                    Array.Copy(transfer_packet, j * 20, cmd, 0, init_maximum_size % 20);
                    // TRANSFER states are not in the timeout worker's list, so streaming is not
                    // timed out.
                    state = eSTATE.STATE_TRANSFER_INITPKT;
                    await bleTemp.BleDevice.SendTransferCommand(cmd);
                    break;
                }

                Array.Copy(transfer_packet, j * 20, cmd, 0, 20);
                current_transfer_index += 20;

                state = eSTATE.STATE_TRANSFER_INITPKT;
                await bleTemp.BleDevice.SendTransferCommand(cmd);
            }

            if (mbTransfer == true)
            {
                Thread.Sleep(30);

                // The local CRC covers all init bytes from 0 to the new index, not just this
                // object, because the device reports the CRC of everything it has received.
                byte[] currentTransfer_data = new byte[current_transfer_index];
                Array.Copy(Common.updateInfo.initial_data, 0, currentTransfer_data, 0, current_transfer_index);
                Crc32Algorithm crc32 = new Crc32Algorithm();
                var hashTable = crc32.ComputeHash(currentTransfer_data);
                string check_sum_init = byteToHexString(hashTable);
                Console.WriteLine("Already sent data CRC32: " + check_sum_init);
                init_transfer_crc = (UInt32)(hashTable[0] * 0x1000000 + hashTable[1] * 0x10000 + hashTable[2] * 0x100 + hashTable[3]);

                cmd = new byte[1]; // Command Size : 1
                cmd[0] = (byte)eCMD.CMD_CRC_GET;

                mStartTime = DateTime.Now;
                // State becomes CHECK before the CRC request so the reply is handled as an
                // init-packet check and the timeout worker watches it.
                state = eSTATE.STATE_CHECK_INITPKT;
                await bleTemp.BleDevice.SendCommandWithReponse(cmd);
            }
        }

        /// <summary>
        /// Creates a firmware object (type 0x02) of fw_maximum_size bytes, in the same layout as
        /// OnPreparedTransferInitialPacket.
        /// </summary>
        private async void OnPreparedTransferFwPacket()
        {
            state = eSTATE.STATE_CREATE_FWDATA;
            byte[] cmd = new byte[6]; // Command size : 6 
            cmd[0] = (byte)eCMD.CMD_CREATE;
            cmd[1] = 0x02;
            var msg = BitConverter.GetBytes(fw_maximum_size);
            cmd[2] = msg[0];
            cmd[3] = msg[1];
            cmd[4] = msg[2];
            cmd[5] = msg[3];

            mStartTime = DateTime.Now;
            await bleTemp.BleDevice.SendCommandWithReponse(cmd);
        }

        /// <summary>
        /// Streams one firmware object and requests the device CRC, in the same way as
        /// OnTransferInitialData but without its 30 ms pause before the CRC request.
        /// </summary>
        private async void OnTransferFwData()
        {
            if (current_transfer_index < 0 ||
                current_transfer_index > Common.updateInfo.fw_file_data.Length ||
                fw_maximum_size > Common.updateInfo.fw_file_data.Length - current_transfer_index)
            {
                OnRetry();
                return;
            }

            mbTransfer = true;
            byte[] cmd = new byte[20];
            byte[] transfer_packet = new byte[fw_maximum_size];

            Array.Copy(Common.updateInfo.fw_file_data, current_transfer_index, transfer_packet, 0, fw_maximum_size);
            var times = (int)(fw_maximum_size % 20 == 0 ? (fw_maximum_size / 20) : (fw_maximum_size / 20) + 1); // Command Size : 20

            for (var j = 0; j < times; j++)
            {
                Array.Clear(cmd, 0, 20);
                if (fw_maximum_size % 20 > 0 && j == times - 1)
                {
                    cmd = new byte[(int)(fw_maximum_size % 20)];
                    Array.Copy(transfer_packet, j * 20, cmd, 0, fw_maximum_size % 20);
                    current_transfer_index += (int)(fw_maximum_size % 20);
                    state = eSTATE.STATE_TRANSFER_FWDATA;
                    await bleTemp.BleDevice.SendTransferCommand(cmd);
                    break;
                }

                Array.Copy(transfer_packet, j * 20, cmd, 0, 20);
                current_transfer_index += 20;

                state = eSTATE.STATE_TRANSFER_FWDATA;
                await bleTemp.BleDevice.SendTransferCommand(cmd);
            }

            if (mbTransfer == true)
            {
                byte[] currentTransfer_data = new byte[current_transfer_index];
                Array.Copy(Common.updateInfo.fw_file_data, 0, currentTransfer_data, 0, current_transfer_index);
                Crc32Algorithm crc32 = new Crc32Algorithm();
                var hashTable = crc32.ComputeHash(currentTransfer_data);
                string check_sum_fw = byteToHexString(hashTable);
                Console.WriteLine("Already sent data CRC32: " + check_sum_fw);
                fw_transfer_crc = (UInt32)(hashTable[0] * 0x1000000 + hashTable[1] * 0x10000 + hashTable[2] * 0x100 + hashTable[3]);

                cmd = new byte[1];  // Command Size : 1
                cmd[0] = (byte)eCMD.CMD_CRC_GET;

                mStartTime = DateTime.Now;
                state = eSTATE.STATE_CHECK_FWDATA;
                await bleTemp.BleDevice.SendCommandWithReponse(cmd);
            }
        }

        /// <summary>
        /// Asks the device to execute the checked object; the caller sets the EXCUTE state first so
        /// the reply takes the right branch.
        /// </summary>
        private async void OnExecute()
        {
            byte[] cmd = new byte[1];  // Command Size : 1
            cmd[0] = (byte)eCMD.CMD_EXECUTE;

            mStartTime = DateTime.Now;
            await bleTemp.BleDevice.SendCommandWithReponse(cmd);
        }

        /// <summary>
        /// Polls every 50 ms until cancelled and acts only while a reply is awaited; transfer, pass
        /// and fail states are skipped. More than 10 CRC resends fail the update at once.
        /// </summary>
        private void backgroundWorker_transfer_timeout_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (!backgroundWorker_transfer_timeout.CancellationPending)
            {
                Thread.Sleep(50);
                if (state != eSTATE.STATE_SEL_INITPKT &&
                    state != eSTATE.STATE_CHECK_INITPKT &&
                    state != eSTATE.STATE_CREATE_INITPKT &&
                    state != eSTATE.STATE_EXCUTE_INITPKT &&
                    state != eSTATE.STATE_SEL_FWDATA &&
                    state != eSTATE.STATE_CHECK_FWDATA &&
                    state != eSTATE.STATE_CREATE_FWDATA &&
                    state != eSTATE.STATE_EXCUTE_FWDATA)
                {
                    continue;
                }

                if (mRetrySend > 10)
                {
                    OnUpdatePassOrFail(false);
                    return;
                }

                // Each resend sets mStartTime again, so the next timeout needs another full 3
                // seconds of silence.
                double total = DateTime.Now.Subtract(mStartTime).TotalSeconds;
                // If no response arrives for more than 3 seconds, the init packet is selected
                // again while it is being sent, the firmware select is repeated, and the firmware
                // object is requested again. The seventh timeout fails the update, because
                // mRetryTimes counts up from 0 and the check fails once it exceeds 5.
                if (total > 3)
                {
                    if (state == eSTATE.STATE_SEL_FWDATA)
                    {
                        OnSelectFWPacket();
                    }
                    else if (state == eSTATE.STATE_SEL_INITPKT || state == eSTATE.STATE_CREATE_INITPKT ||
                             state == eSTATE.STATE_CHECK_INITPKT || state == eSTATE.STATE_EXCUTE_INITPKT)
                    {
                        OnSelectInitialPacket();
                    }
                    else
                    {
                        OnPreparedTransferFwPacket();
                    }
                    if (mRetryTimes > 5)
                    {
                        OnUpdatePassOrFail(false);
                        return;
                    }
                    mRetryTimes++;
                }
            }
        }
        #endregion

        #region Short Notice
        /// <summary>
        /// Marshals to the UI thread and shows the percentage on the bar and label; D formats the
        /// integer with no decimals, so 25 shows as 25%.
        /// </summary>
        private void OnSetProgressBar(int nPro)
        {
            if (this.InvokeRequired)
            {
                var callBack = new Action<int>(OnSetProgressBar);
                this.Invoke(callBack, new object[] { nPro });
                return;
            }

            this.progressBarupdate.Value = nPro;
            this.labelUpdateprogress.Text = $"{nPro:D}%";
        }

        /// <summary>
        /// Marshals to the UI thread and reports failure through OnUpdatePassOrFail.
        /// </summary>
        private void OnPreparedTimeout()
        {
            if (this.InvokeRequired)
            {
                var callBack = new Action(OnPreparedTimeout);
                this.Invoke(callBack);
                return;
            }

            OnUpdatePassOrFail(false);
        }

        /// <summary>
        /// Marshals to the UI thread and asks the user to retry or cancel. Retry detaches the
        /// device handlers, disconnects, clears both connection flags and rescans through
        /// OnInitialization; Cancel closes with NextPage set to Close.
        /// </summary>
        private void OnRetry()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(OnRetry));
                return;
            }

            if (MessageBox.Show(
                NommoV2ProCustomerFWUpdater.Localization.ResourceStr.updatefail,
                this.labelHeader.Text, MessageBoxButtons.RetryCancel,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
            {
                // STATE_FAIL is not in the timeout worker's list, so it stops resending while the
                // page resets.
                state = eSTATE.STATE_FAIL;
                CLocalize localize = CLocalize.getInstance();
                System.Threading.Thread.CurrentThread.CurrentUICulture = localize.getCulture();

                bleTemp.BleDevice.ConnectionStateChanged -= BleDevice_ConnectionStateChanged;
                bleTemp.BleDevice.CharacteristicValueChanged -= Sender_CharacteristicValueChanged;
                bleTemp.BleDevice.Disconnect();
                is_first_connect = false;
                ble_is_connected = false;
                Thread.Sleep(100);

                OnInitialization();
            }
            else
            {
                Common.NextPage = PageIndex.Close;
                Close();
            }
        }

        /// <summary>
        /// Asks the timeout worker to stop; its loop sees the flag within one 50 ms poll.
        /// </summary>
        private void Form_Update_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (backgroundWorker_transfer_timeout.IsBusy)
            {
                backgroundWorker_transfer_timeout.CancelAsync();
            }
        }
        #endregion
    }
}
