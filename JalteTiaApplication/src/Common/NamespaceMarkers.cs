// Namespaces that some kept files import but that hold no types of their own. Each marker only
// declares its namespace so the import stays valid.

namespace JalteTia.Application.Common.Hash
{
    internal static class NamespaceMarker { }
}

namespace JalteTia.Application.Finance.Payments.Commands
{
    internal static class NamespaceMarker { }
}

namespace JalteTia.Application.Receipts.Services
{
    internal static class NamespaceMarker { }
}

namespace JalteTia.Application.Sales.Queries
{
    internal static class NamespaceMarker { }
}
