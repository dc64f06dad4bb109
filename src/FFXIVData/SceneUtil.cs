using System;
using System.Collections.Generic;
using System.IO;

namespace FFXIVData
{
    /// <summary>
    /// One spoken line of a quest scene, in Japanese and English.
    /// </summary>
    public class SceneEntry
    {
        public string ja;
        public string en;
    }

    public static class SceneUtil
    {
        private static Dictionary<(int, short), List<SceneEntry>> scenes = new Dictionary<(int, short), List<SceneEntry>>();

        /// <summary>
        /// Reads scenes.tsv from the program's directory: one row per line of dialogue, tab-separated
        /// quest id, scene id, Japanese line and English line, in the order they are spoken.
        /// </summary>
        public static void Init()
        {
            var loaded = new Dictionary<(int, short), List<SceneEntry>>();
            foreach (var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "scenes.tsv")))
            {
                if (line.Trim() == "") continue;
                var fields = line.Split('\t');
                var key = (int.Parse(fields[0]), short.Parse(fields[1]));
                if (!loaded.ContainsKey(key)) loaded[key] = new List<SceneEntry>();
                loaded[key].Add(new SceneEntry { ja = fields[2], en = fields[3] });
            }
            scenes = loaded;
        }

        /// <summary>
        /// The scene's lines in spoken order; an empty list when the scene has none.
        /// </summary>
        public static List<SceneEntry> GetQuestScene(int quest, short scene) =>
            scenes.TryGetValue((quest, scene), out var entries) ? entries : new List<SceneEntry>();
    }
}
