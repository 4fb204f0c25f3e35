// The namespaces of the game's shared core library that PVP and privacy code import; what they use of it is in the global namespace here.
namespace Core
{
}

namespace Core.Extensions
{
}

namespace Core.Fx
{
}

namespace Core.Logger
{
}

namespace Core.Messages
{
}

namespace Core.Pools
{
}
