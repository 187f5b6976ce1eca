namespace JalteTia.Domain.Interfaces;

// Declares the namespace that several files import; it holds no types of its own.
internal static class NamespaceMarker
{
}
