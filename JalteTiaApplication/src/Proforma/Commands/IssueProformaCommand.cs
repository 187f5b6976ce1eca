using MediatR;

namespace JalteTia.Application.Proforma.Commands;

/// <summary>
/// Issues a signed proforma for the open order OrderId.
/// </summary>
public record IssueProformaCommand(int OrderId, int CashierId) : IRequest<IssueProformaResponse>;
