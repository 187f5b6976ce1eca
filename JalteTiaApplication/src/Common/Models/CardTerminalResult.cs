namespace JalteTia.Application.Common.Models;

/// <summary>
/// Outcome of a card payment on a terminal.
/// </summary>
public record CardTerminalResult(bool Success, string? Reference = null, string? ErrorMessage = null);
