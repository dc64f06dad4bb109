/*
 * Reads a block's message type as a 16-bit integer at offset 18 from its start.
 */
using System;
using FFXIVHook.Utilities;

namespace FFXIVHook.FFXIV
{
    static class PayloadExtensions
    {
        const short TypeOffset = 18;
        
        public static short GetMessageType(this Payload payload) => BitConverter.ToInt16(payload.data, payload.start + TypeOffset);
    }
}
