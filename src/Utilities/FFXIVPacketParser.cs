/*
 * Turns captured frames into arrays of blocks. GetBlocks takes the transport payload and either
 * adds it to a message spread over several frames or starts a new message at the "RR" header. It
 * hands each complete message to ProcessCompleteBuffer, which inflates or strips the body and
 * splits it into size-prefixed blocks. The partly assembled message lives in static fields, so
 * frames must pass through one caller in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SharpPcap;
using PacketDotNet;
using static FFXIVHook.Utilities.Logging;

namespace FFXIVHook.Utilities
{
    /// <summary>
    /// A view over a shared buffer. The indexer and GetBytes offsets are relative to start, and
    /// size bounds ToString and the parameterless GetBytes.
    /// </summary>
    public struct Payload {
        public int start;
        public short size;
        public byte[] data;

        public byte this[int i] => data[start + i];
        public Payload(int start, short size, byte[] data) {
            this.start = start;
            this.size = size;
            this.data = data;
        }

        public override string ToString() => data.ToHexString(start, size);

        public byte[] GetBytes() {
            return GetBytes(0, size);
        }

        public byte[] GetBytes(int start, int count) {
            return data.CopyRange(this.start + start, count);
        }
    }
    class FFXIVPacketParser
    {
        private static readonly Payload[] EmptyPayloads = new Payload[]{};

        private static readonly byte[] DataHeader = { (byte) 'R', (byte) 'R'};
        private static readonly byte[] CompressedByteCode = {0x78, 0x9c};


        /// <summary>
        /// A compressed message carries a two-byte marker at offset 40.
        /// </summary>
        public static bool IsCompressed(byte[] bytes) => bytes.ContainsAt(CompressedByteCode, CompressionTypeIndex);

        private static byte[] Decompress(byte[] bytes) {
            // Reading begins at 42, just past the marker, because DeflateStream expects the raw
            // deflate data that follows it.
            using (var input = new MemoryStream(bytes, 42, bytes.Length - 42)) {
                using (var output = new MemoryStream()) {
                    using (var dstream = new DeflateStream(input, CompressionMode.Decompress)) {
                        dstream.CopyTo(output);
                        return output.GetBuffer();
                    }
                }
            }
        }

        private const int IndexOffset = 19;
        private const int CompressionTypeIndex = 40;
        private const int SizeIndex = 24;

        /// <summary>
        /// Reassembly state holds the expected total length, the bytes received, the sequence byte
        /// of the last accepted piece, and the buffer. A null buffer means no message is open.
        /// </summary>
        private static int _openSize = 0;
        private static int _openPosition = 0;
        private static int _openIndex = 0;
        private static byte[] _openData = null;

        public static Payload[] GetBlocks(RawCapture rawPacket) {
            var p = Packet.ParsePacket(rawPacket.LinkLayerType, rawPacket.Data);
            if (p.PayloadPacket?.PayloadPacket == null || p.PayloadPacket.PayloadPacket.PayloadData == null) return null;
            var pbytes = p.PayloadPacket.PayloadPacket.PayloadData;
            // The sequence byte is read from the raw frame, not from the payload.
            var index = rawPacket.Data[IndexOffset];
            
            // A continuation is accepted only when the byte at offset 19 equals the previous value
            // plus one, wrapping from 255 to 0. Any other frame is parsed as a new message.
            if (_openData != null && (index == (byte)(_openIndex+1)))
            {
                Log("adding: "+index+"; "+pbytes.Length, 2);
                // The copy is limited to the space left, but the position advances by the full
                // payload length, so the completion test below still fires.
                Array.Copy(pbytes, 0, _openData, _openPosition, Math.Min(pbytes.Length, _openData.Length - _openPosition));
                _openIndex++;
                _openPosition += pbytes.Length;
                if (_openPosition >= _openSize)
                {
                    Log("finished data: " + _openPosition + "; " + _openSize, 2);
                    var completeData = _openData;
                    _openSize = 0;
                    _openPosition = 0;
                    _openData = null;
                    return ProcessCompleteBuffer(completeData, index);
                }
            }
            else
            {
                if (pbytes.ContainsAt(DataHeader, 0))
                {
                    // The 32-bit total length at offset 24 decides whether the frame holds the
                    // whole message. For example, 1460 bytes received of 3000 opens a buffer of
                    // 3000.
                    var size = BitConverter.ToInt32(pbytes, SizeIndex);
                    if (pbytes.Length < size)
                    {
                        Log("waiting for block: "+index+"; " + size + "; " + pbytes.Length, 2);
                        _openSize = size;
                        _openIndex = index;
                        _openPosition = 0;
                        _openData = new byte[size];
                        Array.Copy(pbytes, 0, _openData, _openPosition, pbytes.Length);
                        _openPosition += pbytes.Length;
                    }
                    else
                    {
                        return ProcessCompleteBuffer(pbytes, index);
                    }
                }
            }
            // A frame yields an empty array when it neither continues an open message nor starts
            // with the header, and also when it is only the first piece of a longer message.
            return EmptyPayloads;
        }

        public static Payload[] ProcessCompleteBuffer(byte[] bytes, int pi=0) {
            byte[] pb = null;
            if (IsCompressed(bytes)) {
                Log("decompressing", 2);
                pb = Decompress(bytes);
            } else {
                Log("not decompressing", 2);
                // An uncompressed body starts at offset 40, where the compressed marker would
                // otherwise be.
                pb = bytes.CopyRange(CompressionTypeIndex, bytes.Length - CompressionTypeIndex);
            }
            var blocknum = 0;
            // The block count is a 16-bit value at offset 30 of the original message, not of the
            // body. A buffer of 31 bytes or fewer gives zero blocks and an empty array.
            if (bytes.Length > 31) {
                blocknum = BitConverter.ToInt16(bytes, 30);
            }
            Log(blocknum + " blocks", 2);
            var payloads = new Payload[blocknum];
            
            int start = 0;
            for (int i = 0; i < blocknum; i++) {
                // Each block begins with its own 16-bit length, which also steps to the next
                // block: sizes 48 and 32 place blocks at 0 and 48.
                var blockSize = BitConverter.ToInt16(pb, start);
                payloads[i] = new Payload(start, blockSize, pb);
                start += blockSize;
                Log("*len: "+blockSize, 2);
            }
            return payloads;
        }
    }
}
