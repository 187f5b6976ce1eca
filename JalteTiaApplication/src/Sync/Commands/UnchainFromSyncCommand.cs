/*
 * Defines an empty MediatR request with no response value, sent through the mediator to its
 * handler.
 */
using MediatR;

namespace JalteTia.Application.Sync.Commands;

public record UnchainFromSyncCommand : IRequest;
