// Stand-in for host framework namespaces that the algo's files name in using lines but take no
// type from. A namespace reaches another assembly only through a type, hence one internal marker each.
namespace DataIO.LumenX.Message.Driver.BitPacking { internal static class NamespaceMarker { } }

namespace DataIO.LumenX.Message.Driver.Device { internal static class NamespaceMarker { } }

namespace DataIO.Viper.DriverInterface.Driver.MitnasTypes { internal static class NamespaceMarker { } }

namespace DataIO.Viper.EquipIntf { internal static class NamespaceMarker { } }
