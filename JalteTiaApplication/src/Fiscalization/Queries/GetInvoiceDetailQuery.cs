using MediatR;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// Full detail of one invoice; answers null when the id is unknown.
/// </summary>
public record GetInvoiceDetailQuery(int InvoiceId) : IRequest<InvoiceDetailDto?>;
