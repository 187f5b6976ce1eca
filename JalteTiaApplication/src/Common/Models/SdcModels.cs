/*
 * Immutable records carry a device status reply with its tax-rate list, plus tax rates and
 * per-label tax amounts.
 */
using System.Collections.Generic;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// Only the first three values are required; omitted ones default to an offline state, false flags
/// and null strings.
/// </summary>
public record SdcStatusResponse(
    bool IsOnline,
    List<SdcTaxRate> TaxRates,
    string SoftwareVersion,
    SdcDeviceState State = SdcDeviceState.Offline,
    bool IsCardPresent = false,
    bool IsCardLocked = false,
    bool IsPinRequired = false,
    bool IsInitialized = false,
    bool IsAuditRequired = false,
    bool IsExpired = false,
    string DeviceSerialNumber = null,
    string Make = null,
    string Model = null,
    string Uid = null,
    string LastInvoiceNumber = null);

public record SdcTaxItem(string Label, string Name, decimal Rate, decimal Amount);
public record SdcTaxRate(string Label, string Name, decimal Rate);
