/*
 * MediatR request with no inputs, answered by CSV text plus its row count.
 */
using MediatR;

namespace JalteTia.Application.Products.Queries;

public record ExportProductsCsvQuery : IRequest<ExportProductsCsvResponse>;

public record ExportProductsCsvResponse(string CsvContent, int RowCount);
