/*
 * Defines a parameterless MediatR request that returns a list of PromotionDto.
 */
using MediatR;
using System.Collections.Generic;

namespace JalteTia.Application.Promotions.Queries;

/// <summary>
/// Without members, every instance of this record equals every other.
/// </summary>
public record GetActivePromotionsQuery : IRequest<List<PromotionDto>>;
