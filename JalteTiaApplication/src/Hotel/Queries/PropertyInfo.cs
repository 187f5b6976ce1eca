using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>Lightweight view: what kind of property is this install configured for?</summary>
public record PropertyInfo(PropertyKind? Kind, string? PropertyName);

public record GetPropertyInfoQuery : MediatR.IRequest<PropertyInfo>;
