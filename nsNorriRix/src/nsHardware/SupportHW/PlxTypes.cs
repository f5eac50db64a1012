namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// The bridge API's return codes. PlxAPI35 and PlxApi44 return them as they are; the newer
    /// drivers convert their own codes (RETURN_CODE_52/63/71) into these by name. The numbering is
    /// that of RETURN_CODE_63: ApiSuccess is 0x200 and every later member counts up by one.
    /// ApiDmaChannelTypeError and ApiDmaNotPaused, which only PCIBus.DmaStatus names, come after
    /// the codes RETURN_CODE_63 holds, so none of those shifts.
    /// </summary>
    public enum RETURN_CODE
    {
        ApiSuccess = 0x200,
        ApiFailed,
        ApiNullParam,
        ApiUnsupportedFunction,
        ApiNoActiveDriver,
        ApiConfigAccessFailed,
        ApiInvalidDeviceInfo,
        ApiInvalidDriverVersion,
        ApiInvalidOffset,
        ApiInvalidData,
        ApiInvalidSize,
        ApiInvalidAddress,
        ApiInvalidAccessType,
        ApiInvalidIndex,
        ApiInvalidPowerState,
        ApiInvalidIopSpace,
        ApiInvalidHandle,
        ApiInvalidPciSpace,
        ApiInvalidBusIndex,
        ApiInsufficientResources,
        ApiWaitTimeout,
        ApiWaitCanceled,
        ApiDmaChannelUnavailable,
        ApiDmaChannelInvalid,
        ApiDmaDone,
        ApiDmaPaused,
        ApiDmaInProgress,
        ApiDmaCommandInvalid,
        ApiDmaInvalidChannelPriority,
        ApiDmaSglPagesGetError,
        ApiDmaSglPagesLockError,
        ApiMuFifoEmpty,
        ApiMuFifoFull,
        ApiPowerDown,
        ApiHSNotSupported,
        ApiVPDNotSupported,
        ApiDmaChannelTypeError,
        ApiDmaNotPaused,
        ApiLastError
    }

    /// <summary>
    /// DMA commands. PlxAPI35 and PlxApi44 take them as they are (0 to 2, the numbering of
    /// eDMA_COMMAND_52); the newer drivers convert them. There is no DmaPauseImmediate.
    /// </summary>
    public enum eDMA_COMMAND
    {
        DmaPause = 0,
        DmaResume,
        DmaAbort
    }

    /// <summary>
    /// DMA channels of PlxAPI35 and PlxApi44. ConvertChan maps the int channel 0 to 3 onto these,
    /// the same numbers the newer drivers take as the channel.
    /// </summary>
    public enum eDMA_CHANNEL
    {
        PrimaryPciChannel0 = 0,
        PrimaryPciChannel1,
        PrimaryPciChannel2,
        PrimaryPciChannel3
    }

    /// <summary>
    /// Channel priority in DMA_CHANNEL_DESC (PlxAPI35, PlxApi44). Priority mode: TRUE = Rotational,
    /// FALSE = Fixed (see DMA_CHANNEL_PROP_63, bit 30).
    /// </summary>
    public enum eDMA_CHANNEL_PRIORITY
    {
        Rotational = 1
    }

    /// <summary>
    /// EEPROM type passed to PlxAPI35's PlxSerialEepromRead and PlxSerialEepromWrite.
    /// </summary>
    public enum eEEPROM_TYPE
    {
        Eeprom93CS56
    }

    /// <summary>
    /// What PCIBus.DmaStatus reports for a channel; every return code it does not list is
    /// DmaStatusINVALID.
    /// </summary>
    public enum eDMA_STATUS
    {
        DmaChannelInvalid,
        DmaChannelTypeError,
        DmaChannelUnavailable,
        DmaCommandInvalid,
        DmaDone,
        DmaInProgress,
        DmaPaused,
        DmaNotPaused,
        DmaStatusINVALID
    }

    /// <summary>
    /// Access width of a TRegister. The RBW sizes read, modify and write only the masked field;
    /// the plain sizes write the whole register.
    /// </summary>
    public enum eREG_SIZE
    {
        BYTE,
        WORD,
        LONG,
        RBW_BYTE,
        RBW_WORD,
        RBW_LONG
    }

    /// <summary>
    /// State of a DAC channel.
    /// </summary>
    public enum eDACState
    {
        PoweredDown,
        Uninitlized,
        Ready
    }
}
