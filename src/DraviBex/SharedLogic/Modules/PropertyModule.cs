using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    /// <summary>
    /// Injected by other modules and called by none.
    /// </summary>
    public class PropertyModule : SharedLogicModule
    {
    }
}
