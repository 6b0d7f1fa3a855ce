using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Obvovio.Core.Support;

/// <summary>
/// Один запрос к серверу поддержки (лицензии, обновления, обратная связь): JSON туда и обратно.
/// Адрес сервера берётся из настроек; сам сервер в этой сборке не живёт.
/// </summary>
internal static class ServerCall
{
    /// <summary>Сколько ждать ответа сервера.</summary>
    internal static TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>POST с телом JSON; ответ - разобранный JSON или null при пустом ответе.</summary>
    internal static JsonDocument Post(string server, string path, Dictionary<string, object> body)
    {
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        return Send(new HttpRequestMessage(HttpMethod.Post, Address(server, path)) { Content = content });
    }

    /// <summary>GET с параметрами в строке запроса.</summary>
    internal static JsonDocument Get(string server, string path, Dictionary<string, string> query = null)
    {
        var address = Address(server, path);
        if (query != null && query.Count > 0)
        {
            var parts = new List<string>();
            foreach (var (key, value) in query)
                parts.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? ""));
            address += "?" + string.Join("&", parts);
        }
        return Send(new HttpRequestMessage(HttpMethod.Get, address));
    }

    static JsonDocument Send(HttpRequestMessage request)
    {
        using var client = new HttpClient { Timeout = Timeout };
        using var response = client.Send(request);
        // An error status is a failed call, not an answer: the caller reports it.
        response.EnsureSuccessStatusCode();
        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        return text.Trim().Length == 0 ? null : JsonDocument.Parse(text);
    }

    static string Address(string server, string path) => server.TrimEnd('/') + "/" + path;

    /// <summary>Строковое поле ответа или пустая строка.</summary>
    internal static string Text(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    /// <summary>Логическое поле ответа; нет поля - false.</summary>
    internal static bool Flag(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
}
