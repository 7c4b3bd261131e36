// Stand-in for the game engine (UnityEngine). The shared logic imports its namespace but uses none
// of its types, so the namespace alone is declared here.
namespace UnityEngine
{
}
