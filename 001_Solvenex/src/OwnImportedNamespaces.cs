// The game's own namespaces that files import (`using X;`) but from which nothing is used here:
// each needs one type to exist.

namespace Solvenex.Secret { internal static class NamespaceMarker { } }
namespace Solvenex.Function { internal static class NamespaceMarker { } }
namespace ND.Localization { internal static class NamespaceMarker { } }
namespace ND.Models { internal static class NamespaceMarker { } }
namespace ND.Passport { internal static class NamespaceMarker { } }
namespace ND.Platforms { internal static class NamespaceMarker { } }
namespace ND.Utilities { internal static class NamespaceMarker { } }
