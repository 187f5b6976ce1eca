using MediatR;
using JalteTia.Application.Common;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Promotions.Queries;

/// <summary>
/// Record equality compares Conditions by list reference, so DTOs with identical conditions can
/// still differ.
/// </summary>
public record PromotionDto(
    int Id,
    string Name,
    PromotionType Type,
    DiscountType DiscountType,
    decimal Value,
    DateTime ValidFrom,
    DateTime ValidTo,
    bool IsActive,
    List<PromotionConditionDto> Conditions
);

/// <summary>
/// One condition with the name of the product or category it targets (null when unknown); the
/// quantities and cart minimum let the editor show a stored promotion again.
/// </summary>
public record PromotionConditionDto(
    int Id,
    PromotionConditionType ConditionType,
    int? TargetId,
    string? TargetName,
    int? MinQuantity = null,
    int? FreeQuantity = null,
    decimal? MinCartTotal = null);

public record GetAllPromotionsQuery(bool IncludeInactive = false) : IRequest<List<PromotionDto>>;
