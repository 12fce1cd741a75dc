using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

// the CommServ stand-in's state is static: one test at a time, each with the state read anew
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class WebServerTest : IDisposable
{
    /// <summary>
    /// xUnit builds a new test instance per test, so every test gets its own application and a
    /// freshly read state. Dispose stops it.
    /// </summary>
    private readonly WebApplicationFactory<Program> App = new WebApplicationFactory<Program>();

    protected async Task<(int status, string body)> Send(string method, string url, string body = null,
        string contentType = "application/json", string token = "operator-token", string accept = null)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), url);
        if (body != null)
        {
            request.Content = new StringContent(body, Encoding.UTF8, contentType);
        }
        if (token != null)
        {
            request.Headers.Add("Authtoken", token);
        }
        if (accept != null)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(accept));
        }
        // A new client per request, so no cookies carry over between requests.
        var response = await App.CreateClient().SendAsync(request);
        return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    // the JSON answer of a request that must succeed
    protected async Task<JToken> Json(string method, string url, string body = null, string contentType = "application/json", string token = "operator-token")
    {
        var (status, text) = await Send(method, url, body, contentType, token);
        // The failure message holds the status and body so a failing test shows the server's
        // answer.
        Assert.True(status == 200, $"{method} {url}: {status} {text}");
        return JToken.Parse(text);
    }

    protected Task<JToken> Get(string url) => Json("GET", url);

    public void Dispose() => App.Dispose();
}
