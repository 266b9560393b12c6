// Stand-in for namespaces of MAUI, Mopups and CommunityToolkit.Maui that the app imports with `using` but takes
// no member from: one internal marker each, so that the imports resolve as they do against the real packages.
namespace Microsoft.Maui.Platform { static class Marcador { } }
namespace Mopups.Animations { static class Marcador { } }
namespace CommunityToolkit.Maui.Core.Extensions { static class Marcador { } }
namespace CommunityToolkit.Maui.Layouts { static class Marcador { } }
namespace CommunityToolkit.Maui.Converters { static class Marcador { } }
namespace CommunityToolkit.Maui.ApplicationModel { static class Marcador { } }
namespace Microsoft.Maui.Controls.Shapes { static class Marcador { } }
