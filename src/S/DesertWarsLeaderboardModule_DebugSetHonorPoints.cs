/*
 * A MessagePack payload holding the points value of DebugSetHonorPoints under key 1.
 */
using MessagePack;
using DraviBex.SharedLogicBase;
using S;

namespace S
{
    [MessagePackObject(false)]
    public class DesertWarsLeaderboardModule_DebugSetHonorPoints
    {
        [Key(1)]
        public int points { get; set; }
    }
}
