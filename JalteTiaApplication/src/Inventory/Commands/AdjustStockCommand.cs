/*
 * Declares a MediatR command carrying product id, decimal quantity, reason and cashier id,
 * returning nothing.
 */
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Interfaces;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Inventory.Commands;

public record AdjustStockCommand(int ProductId, decimal Quantity, string Reason, int CashierId) : IRequest;
