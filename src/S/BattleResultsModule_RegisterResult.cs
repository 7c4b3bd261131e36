/*
 * MessagePack payload for RegisterResult, keyed in the same order as its two parameters.
 */
namespace S
{
    using MessagePack;

    [MessagePackObject]
    public class BattleResultsModule_RegisterResult
    {
        [Key(1)]
        public BattleResult battleResult { get; set; }

        [Key(2)]
        public bool isPremium { get; set; }
    }
}
