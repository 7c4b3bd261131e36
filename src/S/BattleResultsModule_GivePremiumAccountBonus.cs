/*
 * MessagePack payload carrying the single isPremium argument of GivePremiumAccountBonus.
 */
namespace S
{
    using MessagePack;

    [MessagePackObject]
    public class BattleResultsModule_GivePremiumAccountBonus
    {
        [Key(1)]
        public bool isPremium { get; set; }
    }
}
