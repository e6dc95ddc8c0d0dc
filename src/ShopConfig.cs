/*
 * Holds shop tuning: offer count, the sell-back share, backpack cell pricing, reroll pricing and
 * the chances of higher item levels per difficulty index.
 */
using UnityEngine;

namespace Teeth
{
    // Параметры магазина: число товаров, цена продажи, цена обновления товара, уровень товара
    [CreateAssetMenu(menuName = "Teeth/Shop Config")]
    public class ShopConfig : ScriptableObject
    {
        public int offerCount = 3;
        [Tooltip("Торговец выкупает предмет за эту долю его цены с учётом уровня")]
        [Range(0f, 1f)] public float sellFraction = 0.5f;
        /// <summary>
        /// With a step of 20, the third cell bought costs 60.
        /// </summary>
        [Tooltip("Цена клетки рюкзака = cellPriceStep × номер покупки")]
        public int cellPriceStep = 20;

        [Header("Обновление товара")]
        [Tooltip("Цена обновления — доля золота на счёте игрока")]
        [Range(0f, 1f)] public float rerollGoldFraction = 0.1f;
        [Tooltip("Каждое следующее обновление подряд дороже на эту долю от золота, что было перед первым обновлением")]
        [Range(0f, 1f)] public float rerollFractionStep = 0.05f;
        [Tooltip("Обновление не дешевле этой суммы")]
        public int rerollMinPrice = 20;
        [Tooltip("Обновление товара не дороже этого, сколько бы золота ни было")]
        public int rerollMaxPrice = 500;

        [Header("Уровень товара")]
        [Tooltip("Индекс — номер порога Гнева по порядку (0 — первый). Когда порог доступен хоть одному архетипу, товар с этим шансом приходит уровнем (индекс + 1): 3 клятвы — II, 6 — III, 10 — IV. Остальное — уровень I")]
        public float[] tierChanceByDifficulty = { 0f, 0.2f, 0.15f, 0.10f };
    }
}
