using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;

namespace JalteTia.Infrastructure.Sdc;

/// <summary>
/// ISdcClient over plain HTTP to a TaxCore-style SDC (v3 API) at the host and port from settings.
/// Pro licence, advance recap and advance chain are vendor extensions of the same API; a device
/// without them answers 404, read as "not Pro" / "nothing known".
/// </summary>
public class SdcHttpClient : ISdcClient
{
    private const string StatusPath = "api/v3/status";
    private const string PinPath = "api/v3/pin";
    private const string InvoicesPath = "api/v3/invoices";
    private const string ProLicensePath = "api/v3/pro-license";
    private const string AdvancesPath = "api/v3/advances"; // + /{anchor}/recap and /{anchor}/chain

    private const string DefaultHost = "localhost";
    private const string DefaultPort = "8888";
    private const string DefaultLocale = "en-US";

    // Requests go out as the records are written (PascalCase); answers are read case-insensitively.
    private static readonly JsonSerializerOptions WriteOptions = new();
    private static readonly JsonSerializerOptions ReadOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new TaxItemConverter() },
    };
    private static readonly Regex LocalePattern = new("^[a-z]{2}(-[A-Z][a-z]{3})?-[A-Z]{2}$");

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ISettingsService _settings;

    public SdcHttpClient(IHttpClientFactory httpClientFactory, ISettingsService settings)
    {
        _httpClientFactory = httpClientFactory;
        _settings = settings;
    }

    public async Task<SdcStatusResponse?> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        var status = await GetOrNullAsync<StatusDto>(StatusPath, cancellationToken);
        if (status is null) return null;

        // TaxCore general status codes: 1300 no card, 1400 audit required, 1500 PIN required,
        // 2110 card locked (too many PIN attempts), 2210 secure element locked, 2400 not configured.
        var gsc = status.Gsc ?? new List<string>();
        var isCardPresent = !gsc.Contains("1300");
        var isCardLocked = gsc.Contains("2110") || gsc.Contains("2210");
        var isPinRequired = status.IsPinRequired || gsc.Contains("1500");
        var isInitialized = !gsc.Contains("2400");
        var taxRates = (status.CurrentTaxRates?.TaxCategories ?? new List<TaxCategoryDto>())
            .SelectMany(c => (c.TaxRates ?? new List<TaxRateDto>()).Select(r => new SdcTaxRate(r.Label, c.Name, r.Rate)))
            .ToList();

        return new SdcStatusResponse(
            IsOnline: true,
            TaxRates: taxRates,
            SoftwareVersion: status.SoftwareVersion,
            State: SdcStateMapper.Map(true, isCardPresent, isCardLocked, isPinRequired, isInitialized),
            IsCardPresent: isCardPresent,
            IsCardLocked: isCardLocked,
            IsPinRequired: isPinRequired,
            IsInitialized: isInitialized,
            IsAuditRequired: status.AuditRequired || gsc.Contains("1400"),
            IsExpired: false,
            DeviceSerialNumber: status.DeviceSerialNumber,
            Make: status.Make,
            Model: status.Model,
            Uid: status.Uid,
            LastInvoiceNumber: status.LastInvoiceNumber);
    }

    public async Task<SdcInvoiceResponse> CreateInvoiceAsync(SdcInvoiceRequest request, string locale = "en-US",
        CancellationToken cancellationToken = default, Guid? requestId = null)
    {
        var body = request with
        {
            InvoiceType = NormaliseInvoiceType(request.InvoiceType),
            TransactionType = NormaliseTransactionType(request.TransactionType),
            Payment = request.Payment.Select(p => p with { PaymentType = NormalisePaymentType(p.PaymentType) }).ToList(),
        };

        var client = await CreateClientAsync();
        using var message = new HttpRequestMessage(HttpMethod.Post, InvoicesPath)
        {
            Content = JsonContent.Create(body, options: WriteOptions),
        };
        // Callers pass all sorts of words as locale; only a real tag such as en-US or sr-Cyrl-RS goes out.
        message.Headers.TryAddWithoutValidation("Accept-Language",
            locale is not null && LocalePattern.IsMatch(locale) ? locale : DefaultLocale);
        message.Headers.Add("RequestId", (requestId ?? Guid.NewGuid()).ToString());

        using var response = await client.SendAsync(message, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new HttpRequestException(
                $"SDC refused the invoice ({(int)response.StatusCode}): {error}", null, response.StatusCode);
        }

        return await response.Content.ReadFromJsonAsync<SdcInvoiceResponse>(ReadOptions, cancellationToken)
            ?? throw new HttpRequestException("SDC returned an empty invoice result");
    }

    public Task<SdcInvoiceResponse?> GetInvoiceByRequestIdAsync(Guid requestId, CancellationToken cancellationToken = default) =>
        GetOrNullAsync<SdcInvoiceResponse>($"{InvoicesPath}/{requestId}", cancellationToken);

    public async Task<SdcPinVerifyResult> VerifyPinAsync(string pin, CancellationToken cancellationToken = default)
    {
        string code;
        try
        {
            var client = await CreateClientAsync();
            using var response = await client.PostAsync(PinPath,
                new StringContent(pin, Encoding.UTF8, "text/plain"), cancellationToken);
            // The device answers with a status code as text, also on a refusal (e.g. 2100 with HTTP 423).
            code = (await response.Content.ReadAsStringAsync(cancellationToken)).Trim().Trim('"');
        }
        catch (HttpRequestException)
        {
            return SdcPinVerifyResult.Unreachable;
        }

        return code switch
        {
            "0100" => SdcPinVerifyResult.Verified,
            "2100" => SdcPinVerifyResult.IncorrectPin,
            "2110" or "2210" => SdcPinVerifyResult.CardLocked,
            "1300" => SdcPinVerifyResult.NoCard,
            _ => SdcPinVerifyResult.Unreachable,
        };
    }

    public async Task<SdcProLicenseStatus> CheckProLicenseAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var licence = await GetOrNullAsync<ProLicenseDto>(ProLicensePath, cancellationToken);
            return new SdcProLicenseStatus(licence?.IsPro ?? false, DateTime.UtcNow, null);
        }
        catch (HttpRequestException ex)
        {
            return new SdcProLicenseStatus(false, DateTime.UtcNow, ex.Message);
        }
    }

    public Task<SdcAdvanceRecap?> GetAdvanceRecapAsync(string anchorInvoiceNumber, CancellationToken cancellationToken = default) =>
        GetOrNullAsync<SdcAdvanceRecap>($"{AdvancesPath}/{Uri.EscapeDataString(anchorInvoiceNumber)}/recap", cancellationToken);

    public async Task<IReadOnlyList<SdcAdvanceCollectionEntry>?> GetAdvanceChainAsync(string anchorInvoiceNumber, CancellationToken cancellationToken = default) =>
        await GetOrNullAsync<List<SdcAdvanceCollectionEntry>>(
            $"{AdvancesPath}/{Uri.EscapeDataString(anchorInvoiceNumber)}/chain", cancellationToken);

    private async Task<HttpClient> CreateClientAsync()
    {
        var host = await _settings.GetAsync(SettingKeys.SdcHost, DefaultHost);
        var port = await _settings.GetAsync(SettingKeys.SdcPort, DefaultPort);
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(
            $"http://{(string.IsNullOrWhiteSpace(host) ? DefaultHost : host.Trim())}:{(string.IsNullOrWhiteSpace(port) ? DefaultPort : port.Trim())}/");
        return client;
    }

    /// <summary>GET a JSON answer; 404 gives null, any other failure throws.</summary>
    private async Task<T?> GetOrNullAsync<T>(string path, CancellationToken cancellationToken) where T : class
    {
        var client = await CreateClientAsync();
        using var response = await client.GetAsync(path, cancellationToken);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(ReadOptions, cancellationToken);
    }

    // The SDC accepts TaxCore names only; callers use several spellings (domain enum names,
    // "SALE", "COPY", "NORMAL_SALE", "T" for proforma, "C" for a cancellation). Anything unknown
    // goes out as the plain case (Normal / Sale / Other).
    private static string NormaliseInvoiceType(string? value) => Key(value) switch
    {
        "proforma" or "t" => "Proforma",
        "copy" or "copyofnormal" => "Copy",
        "training" => "Training",
        "advance" or "salesadvance" or "advancerefund" => "Advance",
        _ => "Normal",
    };

    private static string NormaliseTransactionType(string? value) => Key(value) switch
    {
        "refund" or "r" or "return" or "c" or "cancel" or "cancellation" => "Refund",
        _ => "Sale",
    };

    private static string NormalisePaymentType(string? value) => Key(value) switch
    {
        "cash" => "Cash",
        "card" => "Card",
        "check" or "cheque" or "cheques" or "bankcheque" => "Check",
        "wiretransfer" or "transfer" or "banktransfer" => "WireTransfer",
        "voucher" or "prepaid" => "Voucher",
        "mobilemoney" => "MobileMoney",
        _ => "Other",
    };

    private static string Key(string? value) =>
        new string((value ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    private record StatusDto(
        bool IsPinRequired,
        bool AuditRequired,
        string LastInvoiceNumber,
        string SoftwareVersion,
        string DeviceSerialNumber,
        string Make,
        string Model,
        string Uid,
        List<string>? Gsc,
        TaxRatesDto? CurrentTaxRates);

    private record TaxRatesDto(List<TaxCategoryDto>? TaxCategories);
    private record TaxCategoryDto(string Name, List<TaxRateDto>? TaxRates);
    private record TaxRateDto(string Label, decimal Rate);
    private record ProLicenseDto(bool IsPro);
    private record TaxItemDto(string Label, string? CategoryName, decimal Rate, decimal Amount);

    /// <summary>The device names a tax item's category "categoryName"; SdcTaxItem calls it Name.</summary>
    private sealed class TaxItemConverter : JsonConverter<SdcTaxItem>
    {
        public override SdcTaxItem Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var t = JsonSerializer.Deserialize<TaxItemDto>(ref reader, options)!;
            return new SdcTaxItem(t.Label, t.CategoryName ?? "", t.Rate, t.Amount);
        }

        public override void Write(Utf8JsonWriter writer, SdcTaxItem value, JsonSerializerOptions options) =>
            throw new NotSupportedException();
    }
}
