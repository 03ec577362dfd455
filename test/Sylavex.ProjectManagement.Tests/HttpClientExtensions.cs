/*
 * Wraps HttpClient calls so that each verb sends its request, asserts a success status and returns
 * the response JSON read as T. The failure message carries the status code and the body.
 * RefusalAsync does the reverse: it expects a 403 and returns the message from the error body.
 */
using System.Net;
using System.Text.Json;
using System.Net.Http.Json;
using Xunit;

namespace Sylavex.ProjectManagement.Tests;

public static class HttpClientExtensions
{
    /// <summary>
    /// The inner client.GetAsync(url) binds to HttpClient's own non-generic instance method, not
    /// back to this extension, so the call does not recurse.
    /// </summary>
    public static async Task<T> GetAsync<T>(this HttpClient client, string url) => await ReadAsync<T>(await client.GetAsync(url));

    public static async Task<T> PostAsync<T>(this HttpClient client, string url, object body = null) =>
        await ReadAsync<T>(await client.PostAsJsonAsync(url, body));

    public static async Task<T> PutAsync<T>(this HttpClient client, string url, object body = null) =>
        await ReadAsync<T>(await client.PutAsJsonAsync(url, body));

    /// <summary>
    /// System.Net.Http.Json has no DELETE-with-body helper, so the request message is built by hand
    /// and the body is attached as JSON content.
    /// </summary>
    public static async Task<T> DeleteAsync<T>(this HttpClient client, string url, object body = null) =>
        await ReadAsync<T>(await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, url) { Content = JsonContent.Create(body) }));

    /// <summary>The answer's JSON; default when the service returned null (204) or nothing.</summary>
    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {body}");
        // JsonSerializerOptions.Web matches camelCase property names case-insensitively. A body
        // that is the literal null gives null for reference types, which the tests check with
        // Assert.Null.
        return body.Length == 0 ? default : JsonSerializer.Deserialize<T>(body, JsonSerializerOptions.Web);
    }

    /// <summary>The message of a refused call (403).</summary>
    public static async Task<string> RefusalAsync(this Task<HttpResponseMessage> call)
    {
        var response = await call;
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>()).Error.Message;
    }

    /// <summary>
    /// Mirrors an error body shaped as an object whose error member holds a message.
    /// </summary>
    public record ErrorResponse(ErrorInfo Error);

    public record ErrorInfo(string Message);
}
