namespace JalteTia.Hardware;

/// <summary>A screen the customer display can open on: zero-based index and its label.</summary>
public record MonitorOption(int Index, string Label);
