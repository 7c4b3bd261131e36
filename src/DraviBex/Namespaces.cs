// Namespaces that the first commit's files import and that nothing here fills.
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
