/*
 * Empty MessagePack payload for the CleanResult shared command, which takes no arguments.
 */
namespace S
{
    using MessagePack;

    [MessagePackObject]
    public class BattleResultsModule_CleanResult
    {
    }
}
