/*
 * Empty MessagePack payload for the argument-free GiveBonusToPlayer command.
 */
namespace S
{
    using MessagePack;

    [MessagePackObject]
    public class BonusModuleLogic_GiveBonusToPlayer
    {
    }
}
