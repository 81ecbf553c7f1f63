/*
 * Holds the match rules as static properties, so a single set of values is shared across the
 * program.
 */
namespace GalriTro
{
    class GameSettings
    {
        public static Mode Gamemode { get; set; }
        public static int Rounds { get; set; }
        public static bool CanSteal { get; set; }
        public static bool OneBullet { get; set; }
        public static bool RandomSpawn { get; set; }
        public static bool LimitedBullets { get; set; }
        public static bool LimitedAbilities { get; set; }
    }
}
