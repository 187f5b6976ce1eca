/*
 * Defines a MediatR request that carries a PIN, and the response that wraps its verification
 * result.
 */
using MediatR;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Interfaces;

namespace JalteTia.Application.Sdc.Commands;

public record VerifySdcPinCommand(string Pin) : IRequest<VerifySdcPinResponse>;
public record VerifySdcPinResponse(JalteTia.Application.Common.Models.SdcPinVerifyResult Result);
