// Namespaces that the modules import and that nothing here fills.
namespace DraviBex.Utils
{
}

namespace DraviBex.SharedLogic.Commands
{
}

namespace DraviBex.SharedLogicBase.Converters
{
}

namespace DraviBex.SharedLogicBase.Tutorial
{
}
