/*
 * Issues a fixed 10.00 test invoice through the SDC client and stores the result as a
 * FiscalInvoice keyed by the command's RequestId. If a Submitted record with that RequestId
 * already exists, it is returned as a replay and the device is not contacted. Otherwise a one-item
 * cash request is built, using the status monitor's first tax label. It is sent to the device, and
 * the device's response fields are saved and returned. Three SDC exception types become Success
 * false responses with an error message, and nothing is saved for them.
 */
using JalteTia.Application.Common.Exceptions;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Sdc.Commands;

public class FiscalizeTestInvoiceHandler : IRequestHandler<FiscalizeTestInvoiceCommand, FiscalizeTestInvoiceResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly ISdcStatusMonitor _statusMonitor;

    public FiscalizeTestInvoiceHandler(IJalteTiaDbContext dbContext, ISdcClient sdcClient, ISdcStatusMonitor statusMonitor)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _statusMonitor = statusMonitor;
    }

    public async Task<FiscalizeTestInvoiceResponse> Handle(FiscalizeTestInvoiceCommand command, CancellationToken cancellationToken)
    {
        // Idempotency check
        var existing = await _dbContext.FiscalInvoices.FirstOrDefaultAsync(fi => fi.RequestId == command.RequestId, cancellationToken);
        // Only a Submitted record counts as a replay. A record with the same RequestId but any
        // other status falls through, and the device is called again.
        if (existing != null && existing.Status == InvoiceStatus.Submitted)
        {
            return new FiscalizeTestInvoiceResponse(
                Success: true,
                WasIdempotentReplay: true,
                InvoiceNumber: existing.InvoiceNumber,
                InvoiceCounter: existing.InvoiceCounter,
                TotalAmount: existing.TotalAmount,
                VerificationUrl: existing.VerificationUrl,
                VerificationQRCode: existing.VerificationQRCode,
                Journal: existing.Journal);
        }

        // The item is tagged with the first tax label the status monitor currently holds. If the
        // monitor has no labels yet, "A" is used.
        var firstLabel = _statusMonitor.TaxLabels.Count > 0 ? _statusMonitor.TaxLabels[0].Label : "A";
        // Training mode sends the "Training" invoice type to the device and also changes the
        // InvoiceType saved locally.
        var transactionType = "Normal";
        var invType = command.UseTrainingMode ? "Training" : "Positive";

        // The payment of 10.00 cash matches the single line item (1 × 10.00), so both sides total
        // 10.00. The issue time is local time, while CreatedAt below uses UTC.
        var sdcRequest = new SdcInvoiceRequest(
            DateAndTimeOfIssue: DateTime.Now,
            Cashier: command.CashierName,
            BuyerId: null,
            BuyerCostCenterId: null,
            TransactionType: transactionType,
            InvoiceType: invType,
            Payment: new()
            {
                new SdcPaymentItem(10.00m, "Cash")
            },
            Items: new()
            {
                new SdcLineItem(null, "Test Item 1", 1, new() { firstLabel }, 10.00m, 10.00m)
            });

        try
        {
            var sdcResponse = await _sdcClient.CreateInvoiceAsync(sdcRequest, "invoices", cancellationToken);

            // The record is built only after the device call returns. Number, counter, total and
            // signature come from the device response, not from the request.
            var invoice = new FiscalInvoice
            {
                RequestId = command.RequestId,
                InvoiceNumber = sdcResponse.InvoiceNumber,
                InvoiceCounter = sdcResponse.InvoiceCounter,
                InvoiceType = command.UseTrainingMode ? InvoiceType.Training : InvoiceType.Positive,
                TransactionType = TransactionType.Sale,
                TotalAmount = sdcResponse.TotalAmount,
                SdcDateTime = sdcResponse.SdcDateTime,
                VerificationUrl = sdcResponse.VerificationUrl,
                VerificationQRCode = sdcResponse.VerificationQRCode,
                Journal = sdcResponse.Journal,
                CashierName = command.CashierName,
                CashierId = command.CashierId,
                SignedBy = sdcResponse.SignedBy,
                Signature = sdcResponse.Signature,
                Status = InvoiceStatus.Submitted,
                PaymentSummary = "10.00 Cash",
                CreatedAt = DateTime.UtcNow
            };

            _dbContext.FiscalInvoices.Add(invoice);
            // Only the three SDC exception types below are caught. Anything else, including a
            // failed save here, propagates to the caller even though the device has already issued
            // the invoice.
            await _dbContext.SaveChangesAsync(cancellationToken);

            return new FiscalizeTestInvoiceResponse(
                Success: true,
                WasIdempotentReplay: false,
                InvoiceNumber: sdcResponse.InvoiceNumber,
                InvoiceCounter: sdcResponse.InvoiceCounter,
                TotalAmount: sdcResponse.TotalAmount,
                VerificationUrl: sdcResponse.VerificationUrl,
                VerificationQRCode: sdcResponse.VerificationQRCode,
                Journal: sdcResponse.Journal);
        }
        catch (SdcValidationException ex)
        {
            // Each validation error is flattened into one "Property: code" line per code. For
            // example, a property X with codes c1 and c2 produces "X: c1" and "X: c2", which are
            // then joined with "; ".
            var errorLines = new List<string>();
            foreach (var dto in ex.Errors)
            {
                foreach (var code in dto.ErrorCodes)
                {
                    errorLines.Add($"{dto.Property}: {code}");
                }
            }
            // If the exception carries no codes, the exception message is used instead.
            var first = errorLines.Count > 0 ? "SDC validation: [" + string.Join("; ", errorLines) : "SDC validation failed: " + ex.Message;

            // Failure responses report the requested 10.00 as the total because no device response
            // exists.
            return new FiscalizeTestInvoiceResponse(
                Success: false,
                WasIdempotentReplay: false,
                InvoiceNumber: null,
                InvoiceCounter: null,
                TotalAmount: 10.00m,
                VerificationUrl: null,
                VerificationQRCode: null,
                Journal: null,
                ErrorMessage: first);
        }
        catch (SdcUnavailableException ex)
        {
            return new FiscalizeTestInvoiceResponse(
                Success: false,
                WasIdempotentReplay: false,
                InvoiceNumber: null,
                InvoiceCounter: null,
                TotalAmount: 10.00m,
                VerificationUrl: null,
                VerificationQRCode: null,
                Journal: null,
                ErrorMessage: "SDC error: " + ex.Message);
        }
        catch (SdcUnreachableException)
        {
            // The exception detail is not used; a fixed hint about the device app is returned
            // instead.
            return new FiscalizeTestInvoiceResponse(
                Success: false,
                WasIdempotentReplay: false,
                InvoiceNumber: null,
                InvoiceCounter: null,
                TotalAmount: 10.00m,
                VerificationUrl: null,
                VerificationQRCode: null,
                Journal: null,
                ErrorMessage: "SDC device unreachable. Check if eFiscal App is open and API is enabled.");
        }
    }
}
