using System;

namespace Teeth
{
    public class ItemShapeElement
    {
        /// <summary>Уровень предмета римской цифрой (I–VI).</summary>
        public static string LevelText(int level) { throw new NotImplementedException(); }
    }
}
