/*
 * Captures traffic on a chosen network adapter and logs each block's type and contents for every
 * reassembled message. When a block marks a dialogue trigger, it looks up the matching scene lines
 * and sends each line's two texts to a local HTTP endpoint. Main sets the log level and
 * initializes the scene data before capture starts. The capture thread then drives the handler
 * until Enter is pressed.
 */
using System;
using FFXIVHook.Utilities;
using SharpPcap;
using SharpPcap.LibPcap;
using FFXIVData;
using FFXIVHook.FFXIV;
using static FFXIVHook.Utilities.Logging;

namespace FFXIVHook
{
    class Program
    {
        static int currentFile = 0;
        const string Outfile = @"C:/Data/ffxiv/";

        private static bool abort = false;

        

        private static byte[] EndBytes = new byte[] {0xff, 0xff, 0xff, 0xff};
        

        static void Main(string[] args)
        {
            // Level 1 keeps only the quest, scene and text lines; the per-block dumps logged at
            // level 2 are suppressed.
            Logging.Level = 1;
            SceneUtil.Init();
            Log("Starting capture", 1);
            Log("\n\n---------------------------------------------------------------------------------------------\n\n", 2);
            InitWinPcap();
            Console.WriteLine("stopped"); 
            Console.ReadLine();
        }
        public static void InitWinPcap()
        {
            // Retrieve the device list
            var devices = CaptureDeviceList.Instance;

            LibPcapLiveDevice deviz = null;
            // If several devices match, the last LibPcapLiveDevice whose description contains
            // "GBE" wins.
            foreach(var dev in devices)
            {
                if (dev is LibPcapLiveDevice) {
                    if (dev.ToString().Contains("GBE")) {
                        deviz = (LibPcapLiveDevice) dev;
                    }
                }
            }
            
            Console.WriteLine(deviz);
            // Frames are delivered on the capture thread and reach this handler from StartCapture
            // onward.
            deviz.OnPacketArrival += device_OnPacketArrival;
          
            const int readTimeoutMilliseconds = 1000;
            // Promiscuous mode also delivers frames not addressed to this adapter. The read
            // timeout bounds how long the driver waits before handing over buffered frames.
            deviz.Open(DeviceModes.Promiscuous, readTimeoutMilliseconds);

            

           
            Console.WriteLine("-- Listening on {0}, hit 'Enter' to stop...",
                deviz.Description);

            deviz.StartCapture();

            // Wait for 'Enter' from the user.
            Console.ReadLine();

            // Stop capturing packets
            deviz.StopCapture();

            // Close the pcap device
            deviz.Close();
        }

        private static void device_OnPacketArrival(object sender, PacketCapture e)
        {
            try {
                // The parser keeps reassembly state between calls, so frames must be handed to it
                // in arrival order.
                Payload[] blocks = FFXIVPacketParser.GetBlocks(e.GetPacket());
                Log("read blocks: " + blocks.Length, 2);
                foreach (var block in blocks) {
                    Log(string.Format("{0} ({1})\n{2}", block.GetMessageType(),
                        FFXIVPacketType.GetName(block.GetMessageType()), block.ToString()), 2);
                    if (QuestUtil.HasQuestId(block)) {
                        var id = QuestUtil.GetQuestId(block);
                        Log($"quest={id}", 2);
                    }

                    if (QuestUtil.IsDialogueTrigger(block)) {
                        var quest = QuestUtil.GetQuestId(block);
                        var scene = QuestUtil.GetSceneId(block);
                        Log($"quest={quest}", 1);
                        Log($"scene={scene}", 1);
                        var entries = SceneUtil.GetQuestScene(quest, scene);
                        foreach (var entry in entries)
                        {
                            Log(entry.ja, 1);
                            Log(entry.en, 1);
                            Log("", 1);

                            // Sends one request per scene entry, carrying the two texts as the
                            // text and trans query values. A failed request is printed and does
                            // not stop the loop.
                            RequestUtil.MakeRequest("http://localhost:1414/new-text", new System.Collections.Generic.Dictionary<string, string> {["text"] = entry.ja, ["trans"] = entry.en});
                        }
        }

                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), 2);
            }
        }

       
    }
}
