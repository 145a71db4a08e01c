// The game's own namespaces that files import (`using X;`) but from which nothing is used here:
// each needs one type to exist.

namespace Solvenex.Secret { internal static class _ { } }
namespace Solvenex.Function { internal static class _ { } }
namespace ND.Localization { internal static class _ { } }
namespace ND.Models { internal static class _ { } }
namespace ND.Passport { internal static class _ { } }
namespace ND.Platforms { internal static class _ { } }
namespace ND.Utilities { internal static class _ { } }
