namespace Demo
{
    /// <summary>Board type, byte 10 of the device-info reply.</summary>
    public enum T_PcbType
    {
        Standard = 0,
        Extended = 1
    }
}
