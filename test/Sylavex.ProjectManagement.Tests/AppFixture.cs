/*
 * Gives the tests a shared running copy of the program and a way to act on it as different users.
 * InitializeAsync drops the test database on the local PostgreSQL server and points the program's
 * Default connection string at it. It then starts the program in memory and signs in the seeded
 * admin. Each client it hands out signs in by posting to the login endpoint and carries the
 * returned bearer token. OrganizationUserAsync mixes HTTP registration with direct SQL inserts
 * through SqlAsync to give a new user an organization, a role and permission claims before signing
 * in.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;

namespace Sylavex.ProjectManagement.Tests;

/// <summary>
/// Starts the program as Program.cs does, on a database of its own made anew, and signs in as the
/// admin that the program seeds.
/// </summary>
public class AppFixture : IAsyncLifetime
{
    private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    private const string Database = "ProjectManagementTests";
    public const string ConnectionString = Server + ";Database=" + Database;

    public WebApplicationFactory<Program> Factory { get; private set; }

    /// <summary>Signed in as admin@abp.io, who holds the role admin.</summary>
    public HttpClient Admin { get; private set; }

    public async Task InitializeAsync()
    {
        // The drop runs from the server's postgres database, since PostgreSQL refuses to drop the
        // database a session is connected to; WITH (FORCE) ends other sessions still open on it,
        // and the quotes keep the mixed-case name from being folded to lower case.
        await using (var connection = new NpgsqlConnection(Server + ";Database=postgres"))
        {
            await connection.OpenAsync();
            await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Database}\" WITH (FORCE)", connection).ExecuteNonQueryAsync();
        }
        // Set before the first client is created, which is when WebApplicationFactory builds the
        // host and reads configuration; the double underscore maps to the key
        // ConnectionStrings:Default.
        Environment.SetEnvironmentVariable("ConnectionStrings__Default", ConnectionString);
        Factory = new WebApplicationFactory<Program>();
        Admin = await SignInAsync("admin@abp.io", "1q2w3E*");
    }

    /// <summary>
    /// Only the host is disposed; the test database stays until the next run drops it.
    /// </summary>
    public Task DisposeAsync()
    {
        Factory.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new client on each call, with no Authorization header.
    /// </summary>
    public HttpClient Anonymous() => Factory.CreateClient();

    public async Task<HttpClient> SignInAsync(string email, string password)
    {
        var client = Factory.CreateClient();
        var response = await client.PostAsJsonAsync("/api/account/login", new { email, password });
        // Throws HttpRequestException on a refused sign-in, so a test fails here rather than later
        // with an unauthenticated client.
        response.EnsureSuccessStatusCode();
        var token = await response.Content.ReadFromJsonAsync<TokenResponse>();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        return client;
    }

    /// <summary>
    /// Registers a user linked to a new organization with the given cascade id, in a new role that
    /// holds the given permissions, and signs them in.
    /// </summary>
    public async Task<HttpClient> OrganizationUserAsync(string cascadeId, params string[] permissions)
    {
        // A random address per call, so repeated calls and test runs never collide on an existing
        // user.
        var email = $"{Guid.NewGuid():N}@test.io";
        const string password = "1q2w3E*";
        (await Anonymous().PostAsJsonAsync("/api/account/register", new { email, password })).EnsureSuccessStatusCode();

        var roleId = Guid.NewGuid();
        var organizationId = await OrganizationAsync(cascadeId, null, cascadeId);
        // The user is found by email because registration does not return its id; if no row
        // matched, the SELECT would insert nothing and raise no error.
        await SqlAsync("""INSERT INTO "UserOrganizations" ("UserId", "OrganizationId") SELECT "Id", @p0 FROM "AspNetUsers" WHERE "Email" = @p1""", organizationId, email);
        // The role is named after the email, so each user gets a role of its own; NormalizedName
        // is upper-cased because Identity looks roles up by it.
        await SqlAsync("""INSERT INTO "AspNetRoles" ("Id", "Name", "NormalizedName") VALUES (@p0, @p1, @p2)""", roleId, email, email.ToUpperInvariant());
        await SqlAsync("""INSERT INTO "AspNetUserRoles" ("UserId", "RoleId") SELECT "Id", @p0 FROM "AspNetUsers" WHERE "Email" = @p1""", roleId, email);
        foreach (var permission in permissions)
        {
            // Each permission becomes a role claim of type Permission, the claim
            // PermissionPolicyProvider checks; sign-in comes only after all rows exist.
            await SqlAsync("""INSERT INTO "AspNetRoleClaims" ("RoleId", "ClaimType", "ClaimValue") VALUES (@p0, 'Permission', @p1)""", roleId, permission);
        }
        return await SignInAsync(email, password);
    }

    /// <summary>A row of the CommonService's organization tree.</summary>
    public async Task<Guid> OrganizationAsync(string name, Guid? pid, string cascadeId)
    {
        var id = Guid.NewGuid();
        // A null parent is sent as DBNull.Value, the ADO.NET form of SQL NULL.
        await SqlAsync("""INSERT INTO "Organizations" ("Id", "Name", "Pid", "CascadeId") VALUES (@p0, @p1, @p2, @p3)""",
            id, name, pid.HasValue ? pid.Value : DBNull.Value, cascadeId);
        return id;
    }

    public async Task SqlAsync(string sql, params object[] values)
    {
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        // Values fill @p0, @p1 and so on by position; for example (roleId, email) fill @p0 and
        // @p1.
        for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i]);
        await command.ExecuteNonQueryAsync();
    }

    private record TokenResponse(string AccessToken);
}

/// <summary>
/// xUnit gives every class in the collection "app" one AppFixture and runs those classes one after
/// another rather than in parallel.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
