using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Interface for card payment terminal adapters.
/// </summary>
public interface ICardTerminalAdapter
{
    /// <summary>
    /// Processes a card payment for the given amount.
    /// </summary>
    Task<CardTerminalResult> ProcessPaymentAsync(decimal amount);

    /// <summary>
    /// Gets a human-readable name for this adapter.
    /// </summary>
    string AdapterName { get; }
}
