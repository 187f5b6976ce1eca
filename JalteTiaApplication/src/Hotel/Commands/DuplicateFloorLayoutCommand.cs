/*
 * Immutable MediatR request holding two floor ids, an int-to-string mapping and a cashier id,
 * answered with Unit.
 */
using System.Collections.Generic;
using MediatR;

namespace JalteTia.Application.Hotel.Commands;

public record DuplicateFloorLayoutCommand(int SourceFloorId, int TargetFloorId, IReadOnlyDictionary<int, string> NumberMapping, int CashierId) : IRequest<Unit>;
