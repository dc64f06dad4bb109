/*
 * Finds quest and scene identifiers inside blocks. The 16-bit quest id sits at an offset that
 * depends on the message type, and the scene id is one byte at a fixed offset.
 */
using System.Collections.Generic;
using FFXIVHook.Utilities;
using static FFXIVHook.FFXIV.FFXIVPacketType;
using static System.BitConverter;

namespace FFXIVHook.FFXIV
{
    public static class QuestUtil
    {
        private static Dictionary<short, short> messageTypeToOffset = new Dictionary<short, short> {
            [QuestAsk] = 40,
            [QuestDialog] = 20,
            [QuestObjective] = 32,
            [QuestState1] = 32,
            [QuestState2] = 36,
            [QuestInquire] = 40,
            [QuestTalk] = 40,
            [QuestConversationDone] = 32
        };

        public static bool HasQuestId(Payload payload) => messageTypeToOffset.ContainsKey(payload.GetMessageType());

        /// <summary>
        /// Throws KeyNotFoundException for a type that is not in the table, so callers check
        /// HasQuestId first.
        /// </summary>
        public static int GetQuestId(Payload block) => ToInt16(block.GetBytes(messageTypeToOffset[block.GetMessageType()], 2), 0);

        public static bool HasSceneId(Payload payload) => payload.GetMessageType() == QuestInquire;

        public static short GetSceneId(Payload payload) => payload.GetBytes(44, 1)[0];

        /// <summary>
        /// QuestInquire is in the offset table, so this is true exactly for QuestInquire blocks,
        /// whose quest id is at offset 40 and scene at 44.
        /// </summary>
        public static bool IsDialogueTrigger(Payload payload) => HasQuestId(payload) && HasSceneId(payload);

    }
}
