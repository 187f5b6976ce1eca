using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Client interface for communicating with the SDC device.
/// </summary>
public interface ISdcClient
{
    /// <summary>
    /// Fetches the current SDC device status.
    /// </summary>
    Task<SdcStatusResponse?> GetStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Emits an invoice for the given request payload. The request id, when given, goes to the SDC
    /// with the invoice, so GetInvoiceByRequestIdAsync finds it later.
    /// </summary>
    Task<SdcInvoiceResponse> CreateInvoiceAsync(SdcInvoiceRequest request, string locale = "en-US", CancellationToken cancellationToken = default, Guid? requestId = null);

    /// <summary>
    /// Retrieves an invoice previously created with the given request ID.
    /// </summary>
    Task<SdcInvoiceResponse?> GetInvoiceByRequestIdAsync(Guid requestId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifies the device access PIN.
    /// </summary>
    Task<SdcPinVerifyResult> VerifyPinAsync(string pin, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks whether the device is licensed for Pro mode.
    /// </summary>
    Task<SdcProLicenseStatus> CheckProLicenseAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches the cumulative advance recap for the given anchor invoice.
    /// </summary>
    Task<SdcAdvanceRecap?> GetAdvanceRecapAsync(string anchorInvoiceNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches the advance chain for the given anchor invoice.
    /// </summary>
    Task<IReadOnlyList<SdcAdvanceCollectionEntry>?> GetAdvanceChainAsync(string anchorInvoiceNumber, CancellationToken cancellationToken = default);
}
