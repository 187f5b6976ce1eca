/*
 * Reports a licence as activated to a remote licence service and turns the outcome into a boolean.
 * Each call creates an HTTP client from the factory and posts the command as JSON to the activate
 * endpoint under LicenseHelper.BaseUrl. It returns true only for a success status code. A failed
 * status logs its response body, and any exception, including cancellation, is logged and becomes
 * false rather than reaching the caller.
 */
using MediatR;
using JalteTia.Application.Common.Helpers;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace JalteTia.Application.License.Commands;

public class MarkLicenceAsActivatedCommandHandler : IRequestHandler<MarkLicenceAsActivatedCommand, bool>
{
    private readonly ILogger<MarkLicenceAsActivatedCommandHandler> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public MarkLicenceAsActivatedCommandHandler(
        ILogger<MarkLicenceAsActivatedCommandHandler> logger,
        IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<bool> Handle(MarkLicenceAsActivatedCommand request, CancellationToken cancellationToken)
    {
        try
        {
            using var client = _httpClientFactory.CreateClient();
            // The whole command is serialised as the request body, so its property names are what
            // the endpoint receives.
            var response = await client.PostAsJsonAsync($"{LicenseHelper.BaseUrl}/api/license/activate", request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The body is read only so the logged error shows the server's reason.
                var error = await response.Content.ReadAsStringAsync(cancellationToken);

                _logger.LogError("Failed to mark license as activated. Status: {StatusCode}, Error: {Error}",
                    response.StatusCode, error);

                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking license as activated");

            return false;
        }
    }
}
