/*
 * MediatR command that carries a confirmation phrase for a factory reset and returns no value.
 */
using MediatR;

namespace JalteTia.Application.Settings.Commands;

public record FactoryResetCommand(string ConfirmationPhrase) : IRequest;
