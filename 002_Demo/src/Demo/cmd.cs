namespace Demo
{
    /// <summary>
    /// Command byte of a frame (byte 1). Replies carry the command of their request; a refused
    /// request comes back as UN_DO with its command in byte 4.
    /// </summary>
    public enum cmd : byte
    {
        get_fw_version = 0xB0,
        get_iap_version = 0xB1,
        upgrade_req = 0xB2,
        is_in_boot_mode = 0xB3,
        file_infomation_trans = 0xB4,
        fw_packet_trans = 0xB5,
        fw_tans_finised = 0xB6,
        read_dev_sn = 0xB7,
        wrte_dev_sn = 0xB8,
        read_pram = 0xBD,
        write_pram = 0xBE,
        get_dev_info = 0xC0,
        goto_to_bl_mode = 0xC1,
        UN_DO = 0xFF
    }
}
