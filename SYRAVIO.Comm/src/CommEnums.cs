namespace SYRAVIO.Comm
{
    /// <summary>
    /// Parity as the library takes it: the letter of the setting, the same letters T9BIT passes
    /// to ComSetDataStopParity and a "57600,N,8,1" settings string uses.
    /// </summary>
    public enum Parity : byte
    {
        None = (byte)'N',
        Odd = (byte)'O',
        Even = (byte)'E',
        Mark = (byte)'M',
        Space = (byte)'S'
    }

    /// <summary>
    /// Number of stop bits, as T9BIT passes it to ComSetDataStopParity.
    /// </summary>
    public enum StopBits : byte
    {
        One = 1,
        Two = 2
    }

    /// <summary>
    /// TSCom's handshaking. SerialPort casts Handshake to it by number, so the values match.
    /// </summary>
    public enum Handshaking
    {
        None = 0,
        RequestToSend = 16,
        RequestToSendXOnXOff = 128
    }

    /// <summary>
    /// File transfer protocols used by the callers. The tree gives no numbers for these codes or
    /// for FileAction's.
    /// </summary>
    public enum Protocol
    {
        Kermit = 1,
        FbZModExMY = 2
    }

    /// <summary>
    /// Action code of a file event. Only the action the callers test is named (the whole queue of
    /// files is done); other codes pass through as numbers.
    /// </summary>
    public enum FileAction
    {
        acQUEUFIN = 4
    }
}
