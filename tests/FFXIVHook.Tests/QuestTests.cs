/*
 * Checks that message names and quest-id lookups depend on the block's message type, and that
 * SceneUtil returns a scene's lines in file order.
 */
using FFXIVData;
using FFXIVHook.FFXIV;
using FFXIVHook.Utilities;
using Xunit;

namespace FFXIVHook.Tests
{
    public class QuestTests
    {
        [Fact]
        public void NamesAndQuestIdsFollowTheMessageType()
        {
            Assert.Equal("inquired", FFXIVPacketType.GetName(FFXIVPacketType.QuestInquire));
            Assert.Equal("-", FFXIVPacketType.GetName(FFXIVPacketType.QuestTalk));

            // For a QuestDialog block the quest id is read from offset 20, not 40.
            var dialog = new Payload(0, 48, ParserTests.Block(FFXIVPacketType.QuestDialog, 20, 70));
            Assert.True(QuestUtil.HasQuestId(dialog));
            Assert.Equal(70, QuestUtil.GetQuestId(dialog));
            Assert.False(QuestUtil.IsDialogueTrigger(dialog));

            var chat = new Payload(0, 48, ParserTests.Block(FFXIVPacketType.ChatMessage));
            Assert.False(QuestUtil.HasQuestId(chat));
            Assert.False(QuestUtil.IsDialogueTrigger(chat));
        }

        [Fact]
        public void SceneLinesComeInSpokenOrder()
        {
            // Init reads scenes.tsv beside the test binaries, so these values depend on that
            // file's rows for quest 65, scene 3.
            SceneUtil.Init();
            var lines = SceneUtil.GetQuestScene(65, 3);
            Assert.Equal(2, lines.Count);
            Assert.Equal("Good morning. Let us go to the market today.", lines[0].en);
            Assert.Equal("荷物は私が持ちます。", lines[1].ja);
            // A scene with no rows gives an empty list.
            Assert.Empty(SceneUtil.GetQuestScene(65, 4));
        }
    }
}
