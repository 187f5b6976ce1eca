// Stand-in for the SDC fiscal device: the device state (counters, tax rates, PIN, signed invoices
// by request id, advance chains by anchor). It signs nothing for real; numbers, signature and QR
// only look like a TaxCore-style device's answer.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using QRCoder;

namespace SdcStandIn;

public enum InvoiceType { Normal, Proforma, Copy, Training, Advance }
public enum TransactionType { Sale, Refund }
public enum PaymentType { Other, Cash, Card, Check, WireTransfer, Voucher, MobileMoney }

public record TaxRate(string Label, string Name, decimal Rate);

public record InvoiceRequest(
    DateTime? DateAndTimeOfIssue,
    string? Cashier,
    string? BuyerId,
    string? BuyerCostCenterId,
    string? InvoiceType,
    string? TransactionType,
    List<PaymentItem>? Payment,
    List<Item>? Items,
    string? ReferentDocumentNumber,
    DateTime? ReferentDocumentDT);

public record PaymentItem(decimal Amount, string? PaymentType);
public record Item(string? Gtin, string? Name, decimal Quantity, List<string>? Labels, decimal UnitPrice, decimal TotalAmount);

public record TaxItem(string Label, string CategoryName, decimal Rate, decimal Amount);

public record InvoiceResult(
    string RequestedBy,
    string SignedBy,
    DateTime SdcDateTime,
    string InvoiceCounter,
    string InvoiceCounterExtension,
    string InvoiceNumber,
    List<TaxItem> TaxItems,
    string VerificationUrl,
    string VerificationQRCode,
    string Journal,
    string Messages,
    string Signature,
    int TotalCounter,
    int TransactionTypeCounter,
    decimal TotalAmount,
    string BusinessName,
    string Tin,
    string LocationName,
    string Address);

public record ChainEntry(string InvoiceNumber, string? ReferentDocumentNumber, string InvoiceType, string TransactionType, DateTime SdcDateTime, decimal TotalAmount);

public record AdvanceRecap(string AnchorInvoiceNumber, DateTime FirstActivityAt, DateTime LastActivityAt,
    decimal TotalAdvanceSales, decimal TotalAdvanceRefunds, decimal FinalAmount, bool IsClosed);

/// <summary>
/// One device. Settings (section "Sdc", from args such as --Sdc:Pin=4321 or env Sdc__Pin=4321):
/// Uid (STNDIN01), Pin (1234), TaxRates ("A=20,B=10,F=0": label=rate percent),
/// RequirePin (false: when true the device starts locked until the PIN is given),
/// VerificationUrl (prefix of the verification link).
/// </summary>
public class SdcDevice
{
    private const int Width = 40;

    private readonly object _lock = new();
    private readonly Dictionary<Guid, InvoiceResult> _byRequestId = new();
    private readonly Dictionary<string, string> _anchorOf = new();
    private readonly Dictionary<string, List<ChainEntry>> _chains = new();
    private readonly Dictionary<string, int> _typeCounters = new();
    private int _totalCounter;
    private string? _lastInvoiceNumber;
    private bool _pinRequired;

    public string Uid { get; }
    public string Pin { get; }
    public List<TaxRate> TaxRates { get; }
    public string VerificationUrl { get; }
    public string BusinessName { get; } = "Stand-in Shop";
    public string Tin { get; } = "100000001";
    public string LocationName { get; } = "Stand-in Shop";
    public string Address { get; } = "1 Loopback Street";

    public SdcDevice(IConfiguration configuration)
    {
        var sdc = configuration.GetSection("Sdc");
        Uid = sdc["Uid"] ?? "STNDIN01";
        Pin = sdc["Pin"] ?? "1234";
        _pinRequired = bool.TryParse(sdc["RequirePin"], out var requirePin) && requirePin;
        VerificationUrl = sdc["VerificationUrl"] ?? "https://verify.sdc-standin.invalid/v/?vl=";
        TaxRates = (sdc["TaxRates"] ?? "A=20,B=10,F=0")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(part => part.Split('='))
            .Select(kv => new TaxRate(kv[0], decimal.Parse(kv[1], CultureInfo.InvariantCulture) > 0 ? "VAT" : "No VAT",
                decimal.Parse(kv[1], CultureInfo.InvariantCulture)))
            .ToList();
    }

    public object Status()
    {
        lock (_lock)
        {
            return new
            {
                isPinRequired = _pinRequired,
                auditRequired = false,
                sdcDateTime = DateTime.Now,
                lastInvoiceNumber = _lastInvoiceNumber,
                protocolVersion = "3.0",
                softwareVersion = "SdcStandIn 1.0",
                deviceSerialNumber = "SI-" + Uid,
                make = "JalteTia",
                model = "SDC stand-in",
                mssc = Array.Empty<string>(),
                gsc = new[] { _pinRequired ? "1500" : "0000" },
                supportedLanguages = new[] { "en-US" },
                uid = Uid,
                currentTaxRates = new
                {
                    groupId = 1,
                    taxCategories = TaxRates.GroupBy(r => r.Name).Select((g, i) => new
                    {
                        name = g.Key,
                        categoryType = 0,
                        orderId = i + 1,
                        taxRates = g.Select(r => new { rate = r.Rate, label = r.Label }).ToList(),
                    }).ToList(),
                },
            };
        }
    }

    /// <summary>TaxCore-style answer codes: 0100 PIN OK, 2100 PIN wrong.</summary>
    public string VerifyPin(string body)
    {
        lock (_lock)
        {
            if (body.Trim().Trim('"') != Pin) return "2100";
            _pinRequired = false;
            return "0100";
        }
    }

    public InvoiceResult? Find(Guid requestId)
    {
        lock (_lock) return _byRequestId.GetValueOrDefault(requestId);
    }

    public List<ChainEntry>? Chain(string anchor)
    {
        lock (_lock) return _chains.TryGetValue(anchor, out var chain) ? chain.ToList() : null;
    }

    public AdvanceRecap? Recap(string anchor)
    {
        lock (_lock)
        {
            if (!_chains.TryGetValue(anchor, out var chain)) return null;
            decimal Sum(string type, string tx) =>
                chain.Where(e => e.InvoiceType == type && e.TransactionType == tx).Sum(e => e.TotalAmount);
            var finals = chain.Skip(1).Where(e => e.InvoiceType == nameof(InvoiceType.Normal)
                && e.TransactionType == nameof(TransactionType.Sale)).ToList();
            return new AdvanceRecap(anchor, chain[0].SdcDateTime, chain[^1].SdcDateTime,
                Sum(nameof(InvoiceType.Advance), nameof(TransactionType.Sale)),
                Sum(nameof(InvoiceType.Advance), nameof(TransactionType.Refund)),
                finals.Sum(e => e.TotalAmount), finals.Count > 0);
        }
    }

    /// <summary>Signs the request, or gives back the invoice already signed under this request id.
    /// Returns an error text (starting with a TaxCore-style code) when the request is refused.</summary>
    public (InvoiceResult? Result, string? Error) Sign(Guid requestId, InvoiceRequest request)
    {
        lock (_lock)
        {
            if (_byRequestId.TryGetValue(requestId, out var existing)) return (existing, null);
            if (_pinRequired) return (null, "1500: PIN code required");
            if (!TryParse<InvoiceType>(request.InvoiceType, out var invoiceType))
                return (null, $"2802: invalid InvoiceType '{request.InvoiceType}'");
            if (!TryParse<TransactionType>(request.TransactionType, out var transactionType))
                return (null, $"2802: invalid TransactionType '{request.TransactionType}'");
            if (request.Items is not { Count: > 0 }) return (null, "2802: no items");
            var payments = request.Payment ?? new();
            foreach (var payment in payments)
                if (!TryParse<PaymentType>(payment.PaymentType, out _))
                    return (null, $"2802: invalid PaymentType '{payment.PaymentType}'");

            // tax per label: an item's gross holds all its labels' taxes, tax = gross * rate / (100 + rates)
            var taxByLabel = new Dictionary<string, decimal>();
            for (var i = 0; i < request.Items.Count; i++)
            {
                var item = request.Items[i];
                var rates = new List<TaxRate>();
                foreach (var label in item.Labels ?? new())
                {
                    var rate = TaxRates.FirstOrDefault(r => r.Label == label);
                    if (rate is null) return (null, $"2310: invalid tax label '{label}' on item {i + 1}");
                    rates.Add(rate);
                }
                if (rates.Count == 0) return (null, $"2310: no tax label on item {i + 1}");
                var rateSum = rates.Sum(r => r.Rate);
                foreach (var rate in rates)
                    taxByLabel[rate.Label] = taxByLabel.GetValueOrDefault(rate.Label)
                        + item.TotalAmount * rate.Rate / (100m + rateSum);
            }
            var taxItems = TaxRates.Where(r => taxByLabel.ContainsKey(r.Label))
                .Select(r => new TaxItem(r.Label, r.Name, r.Rate, Math.Round(taxByLabel[r.Label], 4)))
                .ToList();
            var total = request.Items.Sum(i => i.TotalAmount);

            var code = $"{invoiceType.ToString()[0]}{transactionType.ToString()[0]}";
            var typeCounter = _typeCounters[code] = _typeCounters.GetValueOrDefault(code) + 1;
            _totalCounter++;
            var number = $"{Uid}-{Uid}-{_totalCounter}";
            var counter = $"{typeCounter}/{_totalCounter}";
            var now = DateTime.Now;
            var data = $"{number}|{total.ToString(CultureInfo.InvariantCulture)}|{now:O}|{requestId}";
            var url = VerificationUrl + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(data)));
            var qr = Convert.ToBase64String(PngByteQRCodeHelper.GetQRCode(url, QRCodeGenerator.ECCLevel.L, 4));
            var signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
            var journal = Journal(request, invoiceType, transactionType, payments, taxItems, total, now, number, counter + code);

            var result = new InvoiceResult(Uid, Uid, now, counter + code, code, number, taxItems, url, qr, journal,
                "Success", signature, _totalCounter, typeCounter, total, BusinessName, Tin, LocationName, Address);
            _byRequestId[requestId] = result;
            _lastInvoiceNumber = number;

            var anchor = request.ReferentDocumentNumber is { } referent && _anchorOf.TryGetValue(referent, out var a) ? a : number;
            _anchorOf[number] = anchor;
            if (!_chains.TryGetValue(anchor, out var chain)) _chains[anchor] = chain = new();
            chain.Add(new ChainEntry(number, request.ReferentDocumentNumber, invoiceType.ToString(), transactionType.ToString(), now, total));
            return (result, null);
        }
    }

    private static bool TryParse<T>(string? text, out T value) where T : struct, Enum =>
        Enum.TryParse(text, true, out value) && Enum.IsDefined(value);

    private string Journal(InvoiceRequest request, InvoiceType invoiceType, TransactionType transactionType,
        List<PaymentItem> payments, List<TaxItem> taxItems, decimal total, DateTime now, string number, string counter)
    {
        var sb = new StringBuilder();
        void Line(string left, string right = "") => sb.AppendLine(left + right.PadLeft(Math.Max(1, Width - left.Length)));
        string Money(decimal d) => d.ToString("N2", CultureInfo.InvariantCulture);
        string Centered(string text, char fill) => text.PadLeft((Width + text.Length) / 2, fill).PadRight(Width, fill);

        var notFiscal = invoiceType != InvoiceType.Normal && invoiceType != InvoiceType.Advance;
        sb.AppendLine(Centered(notFiscal ? " THIS IS NOT A FISCAL INVOICE " : " FISCAL INVOICE ", '='));
        Line("TIN:", Tin);
        Line("Company:", BusinessName);
        Line("Store:", LocationName);
        Line("Address:", Address);
        Line("Cashier:", request.Cashier ?? "");
        if (!string.IsNullOrEmpty(request.BuyerId)) Line("Buyer ID:", request.BuyerId);
        if (!string.IsNullOrEmpty(request.ReferentDocumentNumber)) Line("Ref. no:", request.ReferentDocumentNumber);
        sb.AppendLine(Centered($" {invoiceType} {transactionType} ".ToUpperInvariant(), '-'));
        sb.AppendLine("Items");
        sb.AppendLine(new string('=', Width));
        foreach (var item in request.Items!)
        {
            sb.AppendLine($"{item.Name} ({string.Join(", ", item.Labels ?? new())})");
            Line($"  {Money(item.UnitPrice)} x {item.Quantity.ToString(CultureInfo.InvariantCulture)}", Money(item.TotalAmount));
        }
        sb.AppendLine(new string('-', Width));
        Line(transactionType == TransactionType.Refund ? "Total refund:" : "Total purchase:", Money(total));
        foreach (var payment in payments) Line($"{payment.PaymentType}:", Money(payment.Amount));
        sb.AppendLine(new string('=', Width));
        sb.AppendLine("Label  Name      Rate          Tax");
        foreach (var tax in taxItems)
            Line($"{tax.Label,-6} {tax.CategoryName,-9} {tax.Rate.ToString("0.00", CultureInfo.InvariantCulture)}%", Money(tax.Amount));
        sb.AppendLine(new string('-', Width));
        Line("Total tax:", Money(taxItems.Sum(t => t.Amount)));
        sb.AppendLine(new string('=', Width));
        Line("SDC time:", now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
        Line("SDC invoice no:", number);
        Line("Invoice counter:", counter);
        sb.AppendLine(new string('=', Width));
        sb.AppendLine(Centered(notFiscal ? " THIS IS NOT A FISCAL INVOICE " : " END OF FISCAL INVOICE ", '='));
        return sb.ToString();
    }
}
