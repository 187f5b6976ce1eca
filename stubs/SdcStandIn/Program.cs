// Stand-in for the SDC fiscal device: a loopback HTTP service with the TaxCore-style v3 endpoints
// the POS uses (status, PIN, invoices, invoice by request id) and the vendor extensions
// (Pro licence: always "no", advance recap and chain by anchor invoice number).
// Start: dotnet run --project stubs/SdcStandIn -- --port 8888 [--Sdc:Pin=1234] [--Sdc:TaxRates=A=20,B=10,F=0]
//    or: ... -- --urls http://127.0.0.1:8888
using SdcStandIn;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["port"] ?? "8888"}");
builder.Services.AddSingleton<SdcDevice>();

var app = builder.Build();

app.MapGet("/api/v3/attention", () => Results.Ok());

app.MapGet("/api/v3/status", (SdcDevice device) => Results.Ok(device.Status()));

app.MapPost("/api/v3/pin", async (HttpRequest request, SdcDevice device) =>
{
    using var reader = new StreamReader(request.Body);
    return Results.Text(device.VerifyPin(await reader.ReadToEndAsync()), "text/plain");
});

app.MapPost("/api/v3/invoices", (InvoiceRequest body, HttpRequest request, SdcDevice device) =>
{
    var requestId = Guid.TryParse(request.Headers["RequestId"], out var id) ? id : Guid.NewGuid();
    var (result, error) = device.Sign(requestId, body);
    return result is not null ? Results.Ok(result) : Results.BadRequest(new { message = error });
});

app.MapGet("/api/v3/invoices/{requestId:guid}", (Guid requestId, SdcDevice device) =>
    device.Find(requestId) is { } result ? Results.Ok(result) : Results.NotFound());

app.MapGet("/api/v3/pro-license", () => Results.Ok(new { isPro = false }));

app.MapGet("/api/v3/advances/{anchor}/recap", (string anchor, SdcDevice device) =>
    device.Recap(anchor) is { } recap ? Results.Ok(recap) : Results.NotFound());

app.MapGet("/api/v3/advances/{anchor}/chain", (string anchor, SdcDevice device) =>
    device.Chain(anchor) is { } chain ? Results.Ok(chain) : Results.NotFound());

app.Run();
