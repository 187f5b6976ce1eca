/*
 * Fiscalizes the payment for the current table order through a MediatR command, then updates the
 * order and its table. Payment rows become payment entries, and services come from a fresh DI
 * scope. The training-mode setting and the cashier's open shift are looked up before the command
 * is sent. On success, a split payment removes only the selected items, while a full payment
 * closes the order and frees its table. The UI then switches to the post-fiscal view. A failed
 * result or any exception shows the fiscal error view instead.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalteTia.ViewModels.Pages;

public partial class RestaurantTablesPageViewModel : ObservableObject
{
#region Fiscalization


    [RelayCommand(CanExecute = nameof(CanFiscalize))]
    private async Task Fiscalize()
    {
        // Repeats the CanExecute check, and IsFiscalizing blocks a second run while the awaits
        // below are pending.
        if (!CanFiscalize || IsFiscalizing || CurrentOrderId == null) return;
        IsFiscalizing = true;
        try
        {
            // Rows with a null or zero amount are dropped, because a lifted comparison with null
            // is false; that makes the null-forgiving Value read safe.
            var items = PaymentRows
                .Where(r => r.Amount > 0)
                .Select(r => new PaymentEntry(r.Method, r.Amount!.Value, r.Bank, r.Reference))
                .ToList();

            // The mediator, settings and DbContext share this scope, so entities tracked here are
            // committed by the single save below.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var settingsService = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var dbContext = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            // A missing setting defaults to "false", and only a case-insensitive "true" enables
            // training mode.
            var trainingModeStr = await settingsService.GetAsync("System.TrainingMode", "false");
            bool isTrainingMode = string.Equals(trainingModeStr, "true", StringComparison.OrdinalIgnoreCase);

            // If the cashier has no open shift, ShiftId is sent as null.
            var activeShift = await dbContext.Shifts
                .FirstOrDefaultAsync(s => s.CashierId == _cashierId && s.Status == ShiftStatus.Open);

            var command = new FiscalizeSaleCommand(
                CashierId: _cashierId,
                CashierName: _cashierName,
                BuyerId: string.IsNullOrWhiteSpace(_selectedBuyerId) ? null : _selectedBuyerId.Trim(),
                Payments: items,
                IsTrainingMode: isTrainingMode,
                ShiftId: activeShift?.Id,
                CustomerId: _selectedCustomerId);
            var result = await mediator.Send(command);

            if (result.Success)
            {
                var order = await dbContext.Orders
                    .Include(o => o.Items)
                    .FirstAsync(o => o.Id == CurrentOrderId.Value);

                // A non-null id set marks a split payment covering only those items.
                if (_splitPaymentItemIds != null)
                {
                    var paidItems = order.Items.Where(i => _splitPaymentItemIds.Contains(i.Id)).ToList();
                    dbContext.OrderItems.RemoveRange(paidItems);

                    // The order closes only when the paid items cover all loaded items. With 3
                    // items and 2 paid, 3 <= 2 fails and the order stays open; with 2 of 2 paid it
                    // closes.
                    if (order.Items.Count <= paidItems.Count)
                    {
                        order.Status = OrderStatus.Closed;
                        order.ClosedAt = DateTime.UtcNow;
                        var table = await dbContext.Tables.FirstAsync(t => t.Id == order.TableId);
                        table.Status = TableStatus.Free;
                        // For a merged table, the primary table is freed as well and the merge
                        // link is cleared on both.
                        if (table.MergedWithTableId.HasValue)
                        {
                            var primaryTable = await dbContext.Tables.FirstAsync(t => t.Id == table.MergedWithTableId);
                            primaryTable.Status = TableStatus.Free;
                            primaryTable.MergedWithTableId = null;
                            table.MergedWithTableId = null;
                        }
                    }
                    // Cleared so the next payment settles the whole order unless a split is chosen
                    // again.
                    _splitPaymentItemIds = null;
                }
                else
                {
                    order.Status = OrderStatus.Closed;
                    order.ClosedAt = DateTime.UtcNow;
                    var table = await dbContext.Tables.FirstAsync(t => t.Id == order.TableId);
                    table.Status = TableStatus.Free;
                    if (table.MergedWithTableId.HasValue)
                    {
                        var primaryTable = await dbContext.Tables.FirstAsync(t => t.Id == table.MergedWithTableId);
                        primaryTable.Status = TableStatus.Free;
                        primaryTable.MergedWithTableId = null;
                        table.MergedWithTableId = null;
                    }
                }

                await dbContext.SaveChangesAsync();

                // Takes the newest invoice for the sale; the stored id is 0 when none is found.
                var invoice = await dbContext.FiscalInvoices
                    .OrderByDescending(f => f.CreatedAt)
                    .FirstOrDefaultAsync(f => f.SaleId == result.SaleId);

                _lastFiscalizedInvoiceId = invoice?.Id ?? 0;
                IsPaymentDialogVisible = false;
                IsPostFiscalProforma = false;
                ClearCustomerState();
                PostFiscalInvoiceNumber = result.InvoiceNumber;
                PostFiscalTotal = result.TotalAmount;
                PostFiscalChange = result.ChangeAmount;
                PostFiscalHasChange = result.ChangeAmount > 0;
                PostFiscalJournal = result.Journal;
                PostFiscalQrCode = result.QRCodeBase64;
                PostFiscalPaymentSummary = result.PaymentSummary;
                ReceiptStatusMessage = null;
                IsPostFiscalVisible = true;
            }
            else
            {
                FiscalErrorMessage = result.ErrorMessage;
                IsFiscalErrorVisible = true;
            }
        }
        catch (Exception ex)
        {
            FiscalErrorMessage = ex.Message;
            IsFiscalErrorVisible = true;
        }
        finally
        {
            // Runs on success, failure or exception, so the command can be used again.
            IsFiscalizing = false;
        }
    }
#endregion
}
