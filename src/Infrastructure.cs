/*
 * Stores the app's settings as versioned JSON in a per-user folder, migrating from a registry key
 * and an older JSON file on first read. It also maps a light palette to dark replacements through
 * shared bound brushes, and fetches a small site icon by scanning a page's link tags and falling
 * back to /favicon.ico. Each SettingsStore save re-reads the current settings, changes one part
 * and writes the whole record back, so the other fields survive. Theme.Apply recolors every brush
 * that Brush has handed out so far. Icon fetches run at most four at a time under nested timeouts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Orbit;

public sealed class SettingsStore
{
    private readonly string registryPath; private readonly string legacyPath;
    public string Location { get; }
    public string SettingsPath => Path.Combine(Location, "settings.json");
    /// <summary>
    /// By default the legacy file is shortcuts.json beside the executable, and Location is an Orbit
    /// folder under local application data.
    /// </summary>
    public SettingsStore(string registryPath = @"Software\OrbitShortcutsPanel", string? legacyPath = null, string? directory = null)
    { this.registryPath = registryPath; this.legacyPath = legacyPath ?? Path.Combine(AppContext.BaseDirectory, "shortcuts.json"); Location = directory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Orbit"); }
    /// <summary>
    /// The folder is created first so that Explorer always has a folder to open, even before any
    /// settings have been written.
    /// </summary>
    public void OpenLocation() { Directory.CreateDirectory(Location); Process.Start(new ProcessStartInfo("explorer.exe", $"\"{Location}\"") { UseShellExecute = true }); }
    /// <summary>
    /// When settings.json exists it is the only source, and a malformed or wrong-version file
    /// throws rather than falling back to the legacy sources.
    /// </summary>
    private Data Read()
    {
        if (File.Exists(SettingsPath))
        {
            var file = JsonSerializer.Deserialize<Data>(File.ReadAllText(SettingsPath));
            if (file is null) throw new InvalidDataException("Empty settings file.");
            if (file.Version != 1) throw new InvalidDataException("Unsupported settings version.");
            // Links may be absent, but when present it must be a JSON array.
            if (file.Links is { } links && links.ValueKind != JsonValueKind.Array) throw new InvalidDataException("Invalid links in settings.");
            return file;
        }
        var data = new Data();
        using var key = Registry.CurrentUser.OpenSubKey(registryPath);
        var value = key?.GetValue("Library");
        if (value is not null and not string) throw new InvalidDataException("Invalid legacy library type.");
        // A registry string takes precedence, and the legacy file is read only when that value is
        // missing.
        var library = value as string; if (library is null && File.Exists(legacyPath)) library = File.ReadAllText(legacyPath);
        if (library is not null) data.Links = ParseLinks(library);
        // Only a DWORD equal to 1 counts as dark; any other value or type reads as false.
        data.DarkTheme = key?.GetValue("DarkTheme") is int b && b == 1;
        // The migrated data is written only when a legacy source existed, so later reads take the
        // settings.json branch. With no legacy source nothing is written, and defaults are rebuilt
        // on every call.
        if (library is not null || key?.GetValue("DarkTheme") is not null) Write(data);
        return data;
    }
    /// <summary>
    /// Clone is required because the root element otherwise points into the document's memory,
    /// which is released when the using disposes it.
    /// </summary>
    private static JsonElement ParseLinks(string json) { using var document = JsonDocument.Parse(json); if (document.RootElement.ValueKind != JsonValueKind.Array) throw new InvalidDataException("Links must be a JSON array."); return document.RootElement.Clone(); }
    private void Write(Data data)
    {
        // The data goes to a uniquely named temp file that is then swapped in, and File.Replace
        // keeps the previous file as settings.json.bak. The finally removes the temp file if a
        // step fails before the move.
        Directory.CreateDirectory(Location); var temp = Path.Combine(Location, $"settings-{Guid.NewGuid():N}.tmp");
        try { File.WriteAllText(temp, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true })); if (File.Exists(SettingsPath)) File.Replace(temp, SettingsPath, SettingsPath + ".bak"); else File.Move(temp, SettingsPath); }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
    /// <summary>
    /// Returns null when no links have been stored.
    /// </summary>
    public string? Load() => Read().Links?.GetRawText();
    public bool LoadDarkTheme() => Read().DarkTheme;
    public List<string> LoadCollections() => Read().Collections ?? new List<string>();
    /// <summary>
    /// If json is not an array, ParseLinks throws before Write, so the file on disk is left
    /// unchanged.
    /// </summary>
    public void SaveLibrary(string json, List<string> collections) { var data = Read(); data.Links = ParseLinks(json); data.Collections = collections; Write(data); }
    /// <summary>
    /// Version defaults to 1, the only version Read accepts. An explicit JSON null deserializes
    /// Collections as null, which LoadCollections replaces with an empty list.
    /// </summary>
    public sealed class Data { public JsonElement? Links { get; set; } public bool DarkTheme { get; set; } public int Version { get; set; } = 1; public List<string> Collections { get; set; } = new(); }
    public void SaveDarkTheme(bool dark) { var data = Read(); data.DarkTheme = dark; Write(data); }
    public void Save(string json) { var data = Read(); data.Links = ParseLinks(json); Write(data); }
}

public static class Theme
{
    /// <summary>
    /// Keys are light colors and values are their dark replacements, matched case-insensitively. In
    /// dark mode, a color missing from the table is used unchanged.
    /// </summary>
    private static readonly Dictionary<string,string> DarkColors = new(StringComparer.OrdinalIgnoreCase){["#FAF9F6"]="#202020",["#252924"]="#EEEEEE",["#F1F2ED"]="#252525",["#E2E5DD"]="#3B3B3B",["#294B3D"]="#505050",["#294B3C"]="#E0E0E0",["#80877D"]="#AAAAAA",["#8C9388"]="#AAAAAA",["#838B7F"]="#AAAAAA",["#7B8377"]="#BBBBBB",["#868D80"]="#AAAAAA",["#DFE6DA"]="#3D3D3D",["#374632"]="#E5E5E5",["#FFFFFF"]="#2B2B2B",["#A2AA9B"]="#AAAAAA",["#F5F6F2"]="#EAEAEA",["#252D23"]="#EEEEEE",["#8B9285"]="#AAAAAA",["#E5E8E0"]="#414141",["#ACBDA4"]="#777777",["#EEF0E9"]="#3A3A3A",["#DDE2D6"]="#555555",["#A83C38"]="#FFB3AB",["#F8E9E5"]="#583936",["#53654B"]="#505050",["#738B65"]="#999999",["#528462"]="#777777",["#AACB94"]="#BBBBBB",["#8A9485"]="#666666"};
    public static bool IsDark { get; private set; }
    private static readonly Dictionary<string, SolidColorBrush> Brushes = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, ThemeColor> Colors = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Raising PropertyChanged is what makes the binding push a new color into the brush.
    /// </summary>
    private sealed class ThemeColor : System.ComponentModel.INotifyPropertyChanged { public System.Windows.Media.Color Color { get; private set; } public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged; public void Set(System.Windows.Media.Color color) { Color = color; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Color))); } }
    /// <summary>
    /// Returns one cached brush per light color, so Brush("#faf9f6") and Brush("#FAF9F6") share an
    /// instance. The color arrives through a binding, so a later Apply changes it in place for
    /// everything already using the brush.
    /// </summary>
    public static SolidColorBrush Brush(string light)
    {
        if (Brushes.TryGetValue(light, out var brush)) return brush;
        var observable = new ThemeColor(); observable.Set(ColorFor(light)); Colors[light] = observable;
        Brushes[light] = brush = new SolidColorBrush();
        BindingOperations.SetBinding(brush, SolidColorBrush.ColorProperty, new Binding(nameof(ThemeColor.Color)) { Source = observable });
        return brush;
    }
    /// <summary>
    /// For example, with IsDark set "#FAF9F6" becomes "#202020", while in light mode the input is
    /// parsed as-is. A string that is not a valid color makes ConvertFromString throw.
    /// </summary>
    private static System.Windows.Media.Color ColorFor(string light) => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(IsDark && DarkColors.TryGetValue(light, out var dark) ? dark : light);
    public static void Apply(bool dark)
    {
        IsDark = dark;
        // The existing brushes are recolored before the resources are published below.
        foreach (var pair in Colors) pair.Value.Set(ColorFor(pair.Key));
        var r = Application.Current.Resources;
        // Because Brush caches its results, later calls store the same brush objects again.
        r["WindowBackground"] = Brush("#FAF9F6"); r["Ink"] = Brush("#252924"); r["ControlBackground"] = Brush("#EEF0E9"); r["InputBackground"] = Brush("#FFFFFF"); r["InputBorder"] = Brush("#DDE2D6"); r["FocusBorder"] = Brush("#738B65"); r["SwitchOn"] = Brush("#528462"); r["SwitchOff"] = Brush("#8A9485"); r["SwitchFocus"] = Brush("#AACB94");
    }
}

public static class WebsiteIcons
{
    /// <summary>
    /// The client is shared, Slots caps concurrent fetches at four, and every regex match is
    /// bounded at 200 ms, after which it throws a timeout exception.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(12) };
    private static readonly SemaphoreSlim Slots = new(4);
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(200);
    public static IEnumerable<Uri> Discover(string html, Uri page)
    {
        // Only the first base tag counts. With none present, Value is empty and Attributes returns
        // an empty dictionary.
        if (Attributes(Regex.Match(html, "<base\\b[^>]*>", RegexOptions.IgnoreCase, RegexTimeout).Value).TryGetValue("href", out var baseHref))
        {
            var baseUri = SafeUri(page, baseHref); if (baseUri is not null) page = baseUri;
        }
        var candidates = new List<(Uri Uri, int Priority)>();
        foreach (Match link in Regex.Matches(html, "<link\\b[^>]*>", RegexOptions.IgnoreCase, RegexTimeout))
        {
            var attrs = Attributes(link.Value);
            if (attrs.TryGetValue("rel", out var rel) && attrs.TryGetValue("href", out var href))
            {
                // Splitting rel on whitespace lets "shortcut icon" yield the token icon.
                var tokens = rel.ToLowerInvariant().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Contains("icon") || tokens.Contains("apple-touch-icon") || tokens.Contains("apple-touch-icon-precomposed"))
                {
                    var uri = SafeUri(page, href);
                    // SVG icons are skipped, whether detected by path extension or by the type
                    // attribute.
                    if (uri is not null && !uri.AbsolutePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && !attrs.GetValueOrDefault("type", "").Contains("svg", StringComparison.OrdinalIgnoreCase))
                        candidates.Add((uri, tokens.Contains("apple-touch-icon") ? 0 : 1));
                }
            }
        }
        // Only apple-touch-icon gets priority 0, and the precomposed variant ranks with plain
        // icons. OrderBy is stable, so document order is kept within each priority, and at most
        // six distinct URIs are returned.
        return candidates.OrderBy(x => x.Priority).Select(x => x.Uri).Distinct().Take(6).ToArray();
    }
    private static Dictionary<string, string> Attributes(string tag)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Values may be double-quoted, single-quoted or bare, and are entity-decoded. A repeated
        // attribute keeps its last value.
        foreach (Match attr in Regex.Matches(tag, "([\\w:-]+)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.None, RegexTimeout))
            result[attr.Groups[1].Value] = WebUtility.HtmlDecode(attr.Groups[2].Success ? attr.Groups[2].Value : attr.Groups[3].Success ? attr.Groups[3].Value : attr.Groups[4].Value);
        return result;
    }
    /// <summary>
    /// Resolves href against the page and rejects non-http(s) schemes and any URL carrying user
    /// info.
    /// </summary>
    private static Uri? SafeUri(Uri page, string href) => Uri.TryCreate(page, href, out var uri) && (uri.Scheme is "http" or "https") && string.IsNullOrEmpty(uri.UserInfo) ? uri : null;
    private static async Task<(byte[] Bytes, Uri Uri)> Download(Uri uri, int limit, CancellationToken token)
    {
        using var response = await Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();
        // The declared length is rejected early, but the read loop still enforces the limit
        // because the header may be absent or understated.
        if (response.Content.Headers.ContentLength > limit) throw new IOException("Icon response too large.");
        await using var stream = await response.Content.ReadAsStreamAsync(token);
        using var output = new MemoryStream();
        var buffer = new byte[8192]; int read;
        while ((read = await stream.ReadAsync(buffer, token)) > 0) { if (output.Length + read > limit) throw new IOException("Icon response too large."); output.Write(buffer, 0, read); }
        // Returns the URI after redirects, so relative icon links resolve against the page
        // actually served.
        return (output.ToArray(), response.RequestMessage?.RequestUri ?? uri);
    }
    public static async Task<BitmapSource?> Fetch(string address)
    {
        // The slot is released in the finally on every path.
        await Slots.WaitAsync();
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            // An invalid address throws here, and the outer catch turns that into null.
            var page = new Uri(address); var candidates = new List<Uri>();
            // The page read is limited to 5 seconds and 1 MiB inside the overall 15 seconds, and
            // is decoded as UTF-8. Any failure is swallowed, leaving only the favicon fallback.
            try { using var pageTimeout = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token); pageTimeout.CancelAfter(TimeSpan.FromSeconds(5)); var page0 = await Download(page, 1024 * 1024, pageTimeout.Token); page = page0.Uri; candidates.AddRange(Discover(System.Text.Encoding.UTF8.GetString(page0.Bytes), page)); } catch { }
            // The root favicon of the final page's host is tried last, and Distinct drops it if it
            // was already discovered.
            candidates.Add(new Uri(page.GetLeftPart(UriPartial.Authority) + "/favicon.ico"));
            foreach (var uri in candidates.Distinct())
            {
                // Stops trying candidates once the overall 15 seconds are spent.
                if (timeout.IsCancellationRequested) break;
                try
                {
                    using var iconTimeout = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token); iconTimeout.CancelAfter(TimeSpan.FromSeconds(3));
                    var data = await Download(uri, 512 * 1024, iconTimeout.Token);
                    // OnLoad decodes immediately so the stream can be disposed, and Freeze lets
                    // the bitmap cross threads. The first candidate that decodes wins, and any
                    // failure moves on to the next one.
                    using var memory = new MemoryStream(data.Bytes); var bitmap = new BitmapImage(); bitmap.BeginInit(); bitmap.CacheOption = BitmapCacheOption.OnLoad; bitmap.DecodePixelWidth = 32; bitmap.StreamSource = memory; bitmap.EndInit(); bitmap.Freeze(); return bitmap;
                } catch { }
            }
            return null;
        }
        catch { return null; } finally { Slots.Release(); }
    }
}
