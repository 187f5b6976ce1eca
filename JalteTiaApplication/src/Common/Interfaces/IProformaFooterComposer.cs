namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Composes the footer block printed at the bottom of a hotel proforma PDF.
/// </summary>
public interface IProformaFooterComposer
{
    /// <summary>
    /// Builds the footer text for one proforma number of the given order.
    /// </summary>
    Task<string> ComposeFooterAsync(int orderId, int proformaNumber, CancellationToken cancellationToken);
}
