/*
 * Holds a key as one byte, one 16-bit word and two 32-bit words.
 */
using static LotusNotesAgent.LotusLayer;

public struct ENCRYPTION_KEY
{
    public byte Byte1;
    public ushort Word1;
    public uint dw1;
    public uint dw2;
};
