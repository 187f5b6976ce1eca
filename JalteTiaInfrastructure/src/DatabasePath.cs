/*
 * Wraps a database path string in a record that compares by value.
 */
namespace JalteTia.Infrastructure;

public record DatabasePath(string Path);
