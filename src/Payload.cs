using UnityEngine;

namespace Teeth
{
    // One hit, in flight. Effects along the way can reshape it; RunController does what they leave behind.
    public class AttackInfo
    {
        public Vector2 origin, dir;
        public Enemy target;                                 // the one you're aiming at
        public bool mirror, chainUsed, area, piercing;       // mirror: a reflected copy; chainUsed: a Chain jump just happened
        public int serial;                                   // the shell index within a volley
        public bool sharp;                                   // a sharpened shot
        public bool noElements;                              // no elements/reactions this attack
        public bool lightning;                               // this hit rides a lightning bolt
        public ItemConfig artifact;                          // set when an artifact fired the hit
        public ItemConfig flaskElement;                      // the element a flask poured this swing
        public bool minion;                                  // the caller's own minion struck it
        public bool owlShown;                                // this hit is being re-walked; its kills aren't shown twice
        /// <summary>
        /// The scale for attacks made inside Extra; new AttackInfos read it through the field
        /// initialiser on scale.
        /// </summary>
        static float s_ExtraScale = 1f;
        /// <summary>
        /// The copy keeps target, area and piercing, but leaves serial, sharp and the element flags
        /// at their defaults.
        /// </summary>
        public AttackInfo Mirrored(float fraction) => new AttackInfo { origin = origin, dir = -dir, target = target, scale = fraction * scale, mirror = true, area = area, piercing = piercing, owl = owl };

        // The scale every attack made right now starts with.
        public static float CurrentScale => s_ExtraScale;

        // Run `attack` with every attack made inside it scaled by `scale`.
        public static void Extra(float scale, System.Action attack, bool owl = true)
        {
            // Saves and restores the previous values, so nested Extra calls multiply (0.5 inside
            // 0.5 gives 0.25) and unwind even if attack throws.
            float was = s_ExtraScale;
            bool wasOwl = s_ExtraOwl;
            s_ExtraScale = was * scale;
            s_ExtraOwl = owl;
            try { attack(); }
            finally { s_ExtraScale = was; s_ExtraOwl = wasOwl; }
        }
        /// <summary>
        /// Initialisers read the statics when the object is built, so only an AttackInfo created
        /// inside Extra picks up its scale and owl.
        /// </summary>
        public float scale = s_ExtraScale;                   // fraction of damage
        public bool owl = s_ExtraOwl;                        // kills this one makes can be re-walked
        static bool s_ExtraOwl;
    }

    public class HitInfo
    {
        public Enemy enemy;
        public float amount;
        public AttackInfo attack;
        public bool secondary;                               // an echo of another hit
    }

    // What you own, one line (re-read whenever the pile changes)
    public struct CompanionLink
    {
        public CompanionEffect effect;
        public ItemConfig config;
        public int level;
        public int uid;
        public float efficiency;          // 1 on the real pile; a bridged link is worth less (each effect decides how)

        // Aggregating the pile: an aware link stacks values in, otherwise the strongest wins
        public bool aware;
        /// <summary>
        /// With aware on, values above neutral add up, for example 1 plus (1.2 − 1) plus (1.3 − 1)
        /// with neutral 1 gives 1.5; otherwise the larger value wins.
        /// </summary>
        public float Best(float current, float value, float neutral = 0f)
            => aware ? current + (value - neutral) : Mathf.Max(current, value);
        public int Best(int current, int value)
            => aware ? current + value : Mathf.Max(current, value);

        public float Value => config.ValueAtLevel(level);
        public float Value2 => config.Value2AtLevel(level);

        // -- reading your own effect. A bridged link carries `efficiency` < 1 of its
        // strength; write effect math through these so a bridge's fraction is applied consistently:
        public bool Bridged => efficiency < 1f;
        public float Bonus(float value) => value * efficiency;                                     // scale a damage / reduction / factor
        /// <summary>
        /// The 0.001 absorbs float error, so 3 × 1.0 stays 3; 3 × 0.5 gives 2, and a count never
        /// falls below one.
        /// </summary>
        public int Count(float value) => Mathf.Max(1, Mathf.CeilToInt(value * efficiency - 0.001f));// ceiling count, at least one
        /// <summary>
        /// A full link always passes; a bridged link passes with probability efficiency, through
        /// the weapon's luck.
        /// </summary>
        public bool Roll(WeaponInstance w) => efficiency >= 1f || w.Chance(efficiency);            // a chance, rolled: bridged uses this exactly
    }

}
