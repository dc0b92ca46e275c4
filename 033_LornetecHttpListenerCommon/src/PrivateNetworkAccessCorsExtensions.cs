using System;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using log4net;

namespace Lornetec.HttpListener.Common;

/// <summary>
/// Extension methods for configuring CORS with Private Network Access support.
/// </summary>
public static class PrivateNetworkAccessCorsExtensions
{
    private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(PrivateNetworkAccessCorsExtensions));

    public const string PolicyName = "PrivateNetworkAccess";

    /// <summary>
    /// Adds CORS configuration with Private Network Access support to the service collection.
    /// </summary>
    /// <param name="services">The service collection</param>
    /// <param name="extraOrigins">Additional origins to allow (in addition to the default origins)</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddPrivateNetworkAccessCors(
        this IServiceCollection services,
        params string[] extraOrigins)
    {
        Logger.Info("PrivateNetworkAccessCorsExtensions - Custom CORS with PNA support active");
        
        services.AddCors(options =>
        {
            options.AddPolicy(PolicyName, policy =>
            {
                policy.SetIsOriginAllowed(origin =>
                {
                    // An origin passes if it matches the built-in patterns or equals one of the
                    // extra origins, ignoring case; an empty extraOrigins array adds nothing.
                    var allowed = IsOriginAllowed(origin) || 
                                  Array.Exists(extraOrigins, extra => 
                                      string.Equals(extra, origin, StringComparison.OrdinalIgnoreCase));
                    
                    return allowed;
                })
                .AllowAnyMethod()
                .AllowAnyHeader()
                .AllowCredentials()
                .WithExposedHeaders("Access-Control-Allow-Private-Network")
                .SetPreflightMaxAge(TimeSpan.FromSeconds(86400));
            });
        });

        return services;
    }

    /// <summary>
    /// Checks if the given origin is allowed for CORS.
    /// Allows localhost, 127.0.0.1, the vendor domain, and its subdomains.
    /// </summary>
    private static bool IsOriginAllowed(string? origin)
    {
        if (string.IsNullOrEmpty(origin))
        {
            // A null or empty origin is allowed.
            return true;
        }

        // Parse the origin URI to extract host
        if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri))
        {
            return false;
        }

        var scheme = uri.Scheme;
        var host = uri.Host;

        // Check against allowed patterns
        foreach (var allowed in AllowedOriginPatterns)
        {
            // "*" is not valid in a URI host, so it is swapped for a plain label to let the
            // pattern parse; the host check below looks for that swapped form.
            if (!Uri.TryCreate(allowed.Replace("*", "wildcard"), UriKind.Absolute, out var allowedUri))
                continue;

            if (scheme != allowedUri.Scheme)
                continue;

            var allowedHost = allowedUri.Host;

            // Handle wildcard subdomain matching
            if (allowedHost == "wildcard.vendor.example")
            {
                // Match any subdomain of the vendor domain
                if (host.EndsWith(".vendor.example", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            else if (allowedHost == host)
            {
                // Exact host match - also allow 127.0.0.1 for localhost
                if (host == "localhost" || host == "127.0.0.1")
                {
                    return true;
                }
                
                // Allow exact match for the vendor domain or any of its subdomains
                if (host.EndsWith(".vendor.example", StringComparison.OrdinalIgnoreCase) ||
                    host.Equals("vendor.example", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        // Anything that parses but matches no pattern, such as a different host or scheme, is
        // refused.
        return false;
    }

    /// <summary>
    /// Default allowed origin patterns.
    /// Includes localhost, 127.0.0.1, the vendor domain, and wildcard subdomains.
    /// </summary>
    private static readonly string[] AllowedOriginPatterns =
    [
        "http://localhost",
        "https://localhost",
        "http://127.0.0.1",
        "https://127.0.0.1",
        "https://vendor.example",
        "https://*.vendor.example"
    ];
}
