using System;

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
        public static EndlessEntry Record(int score, int oaths, string vowIds, int bosses, int seconds, bool endless, string build)
        {
            throw new NotImplementedException();
        }
    }
}
