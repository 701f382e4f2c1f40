namespace BLE_Common
{
    /// <summary>
    /// Steps of the two update forms. STATE_IDLE, the first, is where a form starts: no timeout
    /// watches it and it closes nothing.
    /// </summary>
    public enum eSTATE
    {
        STATE_IDLE,
        STATE_NO_UPDATE,
        // Form_Update's OTA transfer
        STATE_PREPARE,
        STATE_TRANSFERING,
        STATE_TRANSFER_RECEIVE,
        STATE_TRANSFER_SEND,
        STATE_TRANSFERED,
        // Form_RC_Update's DFU transfer
        STATE_SEL_INITPKT,
        STATE_CREATE_INITPKT,
        STATE_TRANSFER_INITPKT,
        STATE_CHECK_INITPKT,
        STATE_EXCUTE_INITPKT,
        STATE_SEL_FWDATA,
        STATE_CREATE_FWDATA,
        STATE_TRANSFER_FWDATA,
        STATE_CHECK_FWDATA,
        STATE_EXCUTE_FWDATA,
        STATE_PASS,
        STATE_FAIL,
    }

    /// <summary>
    /// Secure DFU control-point opcodes.
    /// </summary>
    public enum eCMD : byte
    {
        CMD_CREATE = 0x01,
        CMD_CRC_GET = 0x03,
        CMD_EXECUTE = 0x04,
        CMD_SELECT = 0x06,
    }

    /// <summary>
    /// First byte of a control-point notification.
    /// </summary>
    public enum eDATA : byte
    {
        DATA_CMD_RES = 0x60,
    }

    public enum eCMD_RESULT : byte
    {
        CMD_RESULT_OK = 0x01,
    }
}
