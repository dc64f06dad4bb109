/*
 * Wraps hand-built bundles of 48-byte message blocks in Ethernet/IPv4/TCP frames, feeds them to
 * FFXIVPacketParser.GetBlocks and checks the returned blocks with QuestUtil. Cases cover plain and
 * zlib bodies, bundles split over two frames, and non-bundle payloads. A split bundle joins only
 * when the second frame's IPv4 id follows the first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FFXIVHook.FFXIV;
using FFXIVHook.Utilities;
using SharpPcap;
using PacketDotNet;
using Xunit;

// The parser's reassembly state and Logging.Level are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FFXIVHook.Tests
{
    public class ParserTests
    {
        /// <summary>A 48-byte message block of the given type, quest id at questOffset and scene id at 44.</summary>
        internal static byte[] Block(short type, int questOffset = 40, short quest = 0, byte scene = 0)
        {
            var block = new byte[48];
            BitConverter.GetBytes((short)block.Length).CopyTo(block, 0);
            BitConverter.GetBytes(type).CopyTo(block, 18);
            BitConverter.GetBytes(quest).CopyTo(block, questOffset);
            block[44] = scene;
            return block;
        }

        static byte[] Bundle(bool zlib, params byte[][] blocks)
        {
            var body = blocks.SelectMany(b => b).ToArray();
            if (zlib) {
                var output = new MemoryStream();
                using (var z = new ZLibStream(output, CompressionLevel.Optimal)) z.Write(body);
                body = output.ToArray();
            }
            // Header layout: 'R','R' at 0, the whole bundle length as an int at 24, the block
            // count as a short at 30, and the body from 40. For zlib, that length counts the
            // compressed body.
            var bundle = new byte[40 + body.Length];
            bundle[0] = (byte)'R';
            bundle[1] = (byte)'R';
            BitConverter.GetBytes(bundle.Length).CopyTo(bundle, 24);
            BitConverter.GetBytes((short)blocks.Length).CopyTo(bundle, 30);
            body.CopyTo(bundle, 40);
            return bundle;
        }

        /// <summary>Ethernet + IPv4 + TCP frame around payload; byte 19 is the low byte of the IPv4 id.</summary>
        static RawCapture Frame(byte ipId, byte[] payload)
        {
            // 54 bytes of headers: 14 Ethernet, 20 IPv4 and 20 TCP, with no options.
            var frame = new byte[54 + payload.Length];
            // 0x0800 is the IPv4 EtherType and 0x45 means version 4 with a 20-byte header. Bytes
            // 16–17 hold the IPv4 total length. 64 is the TTL, 6 the TCP protocol number, and 0x50
            // a 20-byte TCP header.
            frame[12] = 0x08;
            frame[14] = 0x45;
            frame[16] = (byte)((40 + payload.Length) >> 8);
            frame[17] = (byte)(40 + payload.Length);
            frame[19] = ipId;
            frame[22] = 64;
            frame[23] = 6;
            frame[46] = 0x50;
            payload.CopyTo(frame, 54);
            return new RawCapture(LinkLayers.Ethernet, new PosixTimeval(), frame);
        }

        static void AssertChatThenInquire(Payload[] blocks)
        {
            Assert.Equal(2, blocks.Length);
            Assert.Equal(FFXIVPacketType.ChatMessage, blocks[0].GetMessageType());
            // The second block starts 48 bytes into the body, right after the chat block.
            Assert.Equal(48, blocks[1].start);
            Assert.True(QuestUtil.IsDialogueTrigger(blocks[1]));
            Assert.Equal(65, QuestUtil.GetQuestId(blocks[1]));
            Assert.Equal(3, QuestUtil.GetSceneId(blocks[1]));
        }

        static byte[] ChatThenInquire(bool zlib) =>
            Bundle(zlib, Block(FFXIVPacketType.ChatMessage), Block(FFXIVPacketType.QuestInquire, 40, 65, 3));

        [Fact]
        public void WholePlainBundleInOneFrame()
        {
            AssertChatThenInquire(FFXIVPacketParser.GetBlocks(Frame(1, ChatThenInquire(false))));
        }

        [Fact]
        public void ZlibBundleIsDecompressed()
        {
            var bundle = ChatThenInquire(true);
            // The body starts with the zlib header, so the parser really is given compressed data.
            Assert.Equal(new byte[] { 0x78, 0x9c }, bundle.Skip(40).Take(2));
            AssertChatThenInquire(FFXIVPacketParser.GetBlocks(Frame(1, bundle)));
        }

        [Fact]
        public void BundleOverTwoFramesJoinsOnlyOnTheNextIpId()
        {
            var bundle = ChatThenInquire(false);
            // 60 bytes hold the header and only part of the chat block, so nothing is complete
            // yet; 8 follows 7, so the rest is joined.
            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(7, bundle.Take(60).ToArray())));
            AssertChatThenInquire(FFXIVPacketParser.GetBlocks(Frame(8, bundle.Skip(60).ToArray())));

            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(20, bundle.Take(60).ToArray())));
            // Not id 21, so this frame is a new message rather than the rest of the open one.
            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(22, bundle.Skip(60).ToArray())));
            // A complete bundle in one frame still parses right after the dropped fragment.
            AssertChatThenInquire(FFXIVPacketParser.GetBlocks(Frame(23, bundle)));

            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(255, bundle.Take(60).ToArray())));
            // The one-byte id wraps, so 0 counts as the id after 255.
            AssertChatThenInquire(FFXIVPacketParser.GetBlocks(Frame(0, bundle.Skip(60).ToArray())));

            // Over 32767 bytes, with the inquire block last.
            var large = Bundle(false, Enumerable.Repeat(Block(FFXIVPacketType.ChatMessage), 700)
                .Append(Block(FFXIVPacketType.QuestInquire, 40, 65, 3)).ToArray());
            // 701 blocks of 48 bytes plus the 40-byte header make 33688 bytes, so the length at
            // offset 24 must be read as an int. The first frame carries 1460 bytes and id 31
            // carries the rest.
            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(30, large.Take(1460).ToArray())));
            var blocks = FFXIVPacketParser.GetBlocks(Frame(31, large.Skip(1460).ToArray()));
            Assert.Equal(701, blocks.Length);
            Assert.Equal(65, QuestUtil.GetQuestId(blocks[700]));
        }

        [Fact]
        public void PayloadWithoutRRGivesNoBlocks()
        {
            // Plain ASCII text lacks the 'R','R' start, so it is not taken as a bundle.
            Assert.Empty(FFXIVPacketParser.GetBlocks(Frame(1, System.Text.Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\n"))));
        }
    }
}
