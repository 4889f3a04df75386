/*
 * Starts the web application once per test collection against a new PostgreSQL database whose name
 * carries a fresh GUID. It gives tests helpers to call the HTTP API, run code inside a unit of
 * work, and move Excel workbooks in and out. ConfigureWebHost points the Default connection string
 * at that database and sends every log line into the shared Logs queue, which tests read to see
 * what was published. InitializeAsync starts the server before any test runs. Teardown stops the
 * host, clears Npgsql's connection pools and then drops the database with FORCE, so lingering
 * sessions cannot block the drop.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using NPOI.XSSF.UserModel;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Tests;

/// <summary>
/// xUnit gives every test class marked with this collection name the same HostFixture, and so the
/// same host and database, and runs those classes one after another.
/// </summary>
[CollectionDefinition(nameof(HostCollection))]
public class HostCollection : ICollectionFixture<HostFixture>;

public class HostFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string ServerConnectionString = "Host=localhost;Port=5432;Username=postgres;Password=postgres";
    /// <summary>
    /// Formatting the GUID as N drops the dashes, so the name is a plain identifier; the unquoted
    /// DROP DATABASE at teardown depends on that.
    /// </summary>
    private readonly string _database = $"melteria_test_{Guid.NewGuid():N}";

    /// <summary>
    /// LogSink fills this queue from whatever thread the host logs on, hence the concurrent type.
    /// It is never cleared, so readers must filter by ids of their own.
    /// </summary>
    public ConcurrentQueue<string> Logs { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"{ServerConnectionString};Database={_database}");
        builder.ConfigureLogging(logging => logging.AddProvider(new LogSink(Logs)));
    }

    /// <summary>
    /// Fails the test on any non-success status, putting method, url, status and body in the
    /// message. An empty body yields a default JsonElement. An object with a value property is
    /// unwrapped to that property, so wrapped results read like bare ones.
    /// </summary>
    public async Task<JsonElement> SendAsync(HttpMethod method, string url, object? body = null)
    {
        using var response = await CreateClient().SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{method} {url}: {(int)response.StatusCode} {text}");
        var json = text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
        return json.ValueKind == JsonValueKind.Object && json.TryGetProperty("value", out var value) ? value : json;
    }

    /// <summary>
    /// Unlike SendAsync, this asserts nothing and returns the status with the parsed body, so tests
    /// can check refused calls.
    /// </summary>
    public async Task<(int Status, JsonElement Body)> SendRawAsync(HttpMethod method, string url, object? body = null)
    {
        using var response = await CreateClient().SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        return ((int)response.StatusCode, await response.Content.ReadFromJsonAsync<JsonElement>());
    }

    /// <summary>
    /// Takes the first eight hex characters of a new GUID, giving a prefix that keeps each test's
    /// data apart in the shared database.
    /// </summary>
    public static string Unique() => Guid.NewGuid().ToString("N")[..8];

    public async Task<T> InUnitOfWorkAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        // requiresNew opens a separate unit of work, so CompleteAsync commits the action's changes
        // whatever unit is already active. If the action throws, CompleteAsync is never reached.
        using var unitOfWork = Services.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
        var result = await action(Services);
        await unitOfWork.CompleteAsync();
        return result;
    }

    public async Task<XSSFWorkbook> ExportAsync(string url, object body = null)
    {
        // A null body is sent as an empty JSON object, so export endpoints always receive a body.
        using var response = await CreateClient().PostAsJsonAsync(url, body ?? new { });
        response.EnsureSuccessStatusCode();
        return new XSSFWorkbook(await response.Content.ReadAsStreamAsync());
    }

    public async Task<(int Status, JsonElement Body)> UploadRawAsync(string url, XSSFWorkbook workbook)
    {
        // Computes and caches the result of every formula cell before writing, so the server reads
        // values instead of formulas without results.
        XSSFFormulaEvaluator.EvaluateAllFormulaCells(workbook);
        using var stream = new MemoryStream();
        workbook.Write(stream, true);
        using var content = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "excelSheet", "data.xlsx" } };
        using var response = await CreateClient().PostAsync(url, content);
        return ((int)response.StatusCode, await response.Content.ReadFromJsonAsync<JsonElement>());
    }

    public async Task<JsonElement> UploadAsync(string url, XSSFWorkbook workbook)
    {
        var (status, body) = await UploadRawAsync(url, workbook);
        // Only status 200 passes; the response body becomes the failure message.
        Assert.True(status == 200, body.ToString());
        return body;
    }

    public Task InitializeAsync()
    {
        // Reading Server builds and starts the test host, so startup work and startup failures
        // land in fixture setup instead of the first test.
        _ = Server;
        return Task.CompletedTask;
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        // The host is disposed first so it stops using the database. Clearing the pools closes
        // idle pooled connections, and FORCE ends any session still open, so the drop can go
        // through.
        await DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using var connection = new NpgsqlConnection(ServerConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS {_database} WITH (FORCE)", connection);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Serves as both provider and logger: every category gets this same instance, every level is
    /// enabled and scopes are ignored. Each entry is queued only as the text the formatter renders,
    /// without level or category.
    /// </summary>
    private sealed class LogSink(ConcurrentQueue<string> logs) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            => logs.Enqueue(formatter(state, exception));
        public void Dispose()
        {
        }
    }
}
