/*
 * Maps numeric message-type codes read from captured blocks to short labels used in log output.
 * The constants also serve as keys in other lookup tables, and GetName turns a code into its
 * label.
 */
using System.Collections.Generic;

namespace FFXIVHook.FFXIV
{
    public static class FFXIVPacketType
    {
        public const int Position = 0;
        public const int ChatMessage = 100;
        public const int QuestCancel = 169;
        public const int QuestDialog = 289;
        public const int QuestConversation = 296;
        public const int QuestAsk = 299;
        public const int QuestState1 = 312;
        public const int MapMarker = 323;
        public const int AllQuests = 338;
        public const int QuestState2 = 339;
        public const int QuestObjective = 347;
        public const int QuestInquire = 352;
        public const int QuestTalk = 361;
        public const int QuestConversationDone = 362;
        public const int QuestAbandon = 384;

        /// <summary>
        /// Not every constant has a label here. Position and QuestTalk are absent, so GetName(0)
        /// and GetName(361) both yield "-".
        /// </summary>
        private static Dictionary<int, string> messageTypes =
            new Dictionary<int, string> {
                [ChatMessage] = "chat",
                [QuestAsk] = "ask",
                [QuestCancel] = "cancel",
                [QuestAbandon] = "abandon",
                [MapMarker] = "mapmark",
                [QuestDialog] = "dialog",
                [QuestInquire] = "inquired",
                [QuestState1] = "state1",
                [QuestState2] = "state2",
                [QuestObjective] = "objective",
                [AllQuests] = "allquests",
                [QuestConversationDone] = "conversation exit",
                [QuestConversation] = "intermediate quest"
            };

        /// <summary>
        /// Returns the label, or "-" for an unknown code, so it never throws for a missing key; for
        /// example, GetName(169) gives "cancel".
        /// </summary>
        public static string GetName(int type) {
            if (messageTypes.ContainsKey(type)) return messageTypes[type];
            return "-";
        }
    }
}
