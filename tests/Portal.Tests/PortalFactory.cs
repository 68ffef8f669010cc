/*
 * Hosts the real program for the integration tests. At construction it drops the test database,
 * then points the app's DefaultConnection at it. ClientFor issues bearer tokens signed with the
 * app's own Jwt:Key, so a request passes authentication as any employee with the chosen permission
 * claims. WithDb gives a scoped DbContext for seeding and checks, and the Json extensions read
 * responses and assert success. One instance is shared by every class in the "portal" collection.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using portal.Db;
using portal.Models;

namespace Portal.Tests;

/// <summary>
/// Starts the program as it runs, on a fresh PostgreSQL database (portal_test, made ready by
/// scripts/postgres.sh), and hands out clients signed in as an employee with permissions.
/// </summary>
public class PortalFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Used by the app and, with the database name swapped, for the drop below.
    /// </summary>
    public const string ConnectionString = "Host=localhost;Port=5432;Database=portal_test;Username=portal;Password=portal";

    public PortalFactory()
    {
        // Clears pooled connections first; a pooled connection still open on portal_test would get
        // in the way of the drop.
        NpgsqlConnection.ClearAllPools();
        // Connects to the postgres maintenance database, because a database can't be dropped from
        // a session connected to it.
        using var connection = new NpgsqlConnection(ConnectionString.Replace("Database=portal_test", "Database=postgres"));
        connection.Open();
        // IF EXISTS lets the first run pass; FORCE ends any sessions still connected.
        using var drop = new NpgsqlCommand("DROP DATABASE IF EXISTS portal_test WITH (FORCE)", connection);
        drop.ExecuteNonQuery();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Overrides the connection string the app would otherwise read from its configuration.
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
    }

    public HttpClient ClientFor(int employeeId, params string[] permissions)
    {
        // Taken from the app's own configuration, so the token validates against the same key.
        var key = Services.GetRequiredService<IConfiguration>()["Jwt:Key"]!;
        // The employee id goes in "sub" and each permission becomes its own "permission" claim.
        var claims = new List<Claim> { new("sub", employeeId.ToString()) };
        claims.AddRange(permissions.Select(p => new Claim("permission", p)));
        // HMAC-SHA256 token valid for one hour.
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256),
        });
        // Every call returns a new client with the token fixed in its default headers.
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Runs work on a context of its own, outside any request, as another part of the portal would
    /// write its rows.
    /// </summary>
    public async Task<T> WithDb<T>(Func<ApplicationDbContext, Task<T>> work)
    {
        // The scope, and the context with it, is disposed once the work finishes.
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>
    /// Non-generic form that wraps the work and returns a dummy 0.
    /// </summary>
    public Task WithDb(Func<ApplicationDbContext, Task> work) => WithDb(async db => { await work(db); return 0; });

    public Task AddEmployees(params int[] ids) => WithDb(async db =>
    {
        // Find skips ids that already exist, so tests can repeat or share ids without inserting
        // duplicates.
        foreach (var id in ids.Where(id => db.Employees.Find(id) == null))
            db.Employees.Add(new Employee { Id = id, FirstName = $"First{id}", MiddleName = "Mid", LastName = $"Last{id}" });
        await db.SaveChangesAsync();
    });
}

/// <summary>
/// Binds PortalFactory as the fixture shared by the classes in the "portal" collection.
/// </summary>
[CollectionDefinition("portal")]
public class PortalCollection : ICollectionFixture<PortalFactory>
{
}

public static class Json
{
    /// <summary>
    /// An empty body, as with 204, yields a default JsonElement; otherwise the root is cloned so it
    /// doesn't depend on the parsed document.
    /// </summary>
    public static async Task<JsonElement> Read(this HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        return string.IsNullOrEmpty(text) ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    public static async Task<JsonElement> PostJson(this HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        // On failure the message shows the url, the status code and the response body.
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await response.Read();
    }

    public static async Task<JsonElement> GetJson(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await response.Read();
    }
}
