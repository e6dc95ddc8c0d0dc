using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Teeth
{
    /// <summary>Запись таблицы лидеров.</summary>
    [Serializable]
    public class EndlessEntry
    {
        public int score;
        public int oaths;
        public string vows;
        public int bosses;
        public int seconds;
        public bool endless;
        public string build;
    }

    /// <summary>Таблица лидеров: победы в бездне и бесконечные пути.</summary>
    public static class EndlessBoard
    {
        private const int MaxEntries = 50;

        [Serializable]
        private class Board
        {
            public List<EndlessEntry> entries = new List<EndlessEntry>();
        }

        // The board is shared by every slot, in the data folder beside the saves.
        public static string FilePath => Path.Combine(Application.persistentDataPath, "teeth_board.json");

        // Best first; a missing or unreadable file is an empty board.
        private static Board Load()
        {
            try
            {
                if (File.Exists(FilePath)) { return JsonUtility.FromJson<Board>(File.ReadAllText(FilePath)) ?? new Board(); }
            }
            catch (Exception e) { Debug.LogWarning("Teeth: таблица лидеров повреждена. " + e.Message); }
            return new Board();
        }

        // Adds the run to the board, best score first, and keeps the best MaxEntries.
        public static EndlessEntry Record(int score, int oaths, string vowIds, int bosses, int seconds, bool endless, string build)
        {
            var entry = new EndlessEntry { score = score, oaths = oaths, vows = vowIds, bosses = bosses, seconds = seconds, endless = endless, build = build };
            Board board = Load();
            board.entries.Add(entry);
            board.entries.Sort((a, b) => b.score.CompareTo(a.score));
            if (board.entries.Count > MaxEntries) { board.entries.RemoveRange(MaxEntries, board.entries.Count - MaxEntries); }
            try { File.WriteAllText(FilePath, JsonUtility.ToJson(board, true)); }
            catch (Exception e) { Debug.LogError("Teeth: не удалось сохранить таблицу лидеров. " + e.Message); }
            return entry;
        }
    }
}
