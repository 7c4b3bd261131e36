using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    /// <summary>
    /// Injected by other modules and called by none; its commands have no logic here.
    /// </summary>
    public class ChestSlotsModule : SharedLogicModule
    {
    }
}
