/*
 * Checks, imports, merges and reorders the shortcut library. ParseExport accepts a bare JSON array
 * of shortcuts or a version 1 export object, runs the links through Validate, then rebuilds the
 * collection list. Merge revalidates the combined list, so the entry cap and id repair apply to
 * the result.
 */
using System.IO; using System.Text.Json; using System.Text.RegularExpressions;
namespace Orbit;
public static class LibraryOperations {
  /// <summary>
  /// Any bad entry throws and rejects the whole batch. Lengths are checked before trimming, so
  /// padding counts toward 60. Blank, over-long or repeated ids get a fresh 32-character GUID, so
  /// the second of two entries sharing an id gets a new one. A group of " All " becomes "All
  /// (collection)".
  /// </summary>
  public static List<Shortcut> Validate(IEnumerable<Shortcut> input){ var result=new List<Shortcut>(); var ids=new HashSet<string>(); foreach(var x in input){ if(result.Count>=5000) throw new InvalidDataException("A library can contain at most 5,000 websites."); if(x is null || string.IsNullOrWhiteSpace(x.Name) || x.Name.Length>60 || string.IsNullOrWhiteSpace(x.Group) || x.Group.Length>60 || x.Url?.Length>2048 || !MainWindow.ValidUrl(x.Url,out var safeUrl)) throw new InvalidDataException("Every website needs a name, collection, and valid HTTP or HTTPS URL."); if(x.Color is null || !Regex.IsMatch(x.Color,"^#[0-9a-fA-F]{6}$")) throw new InvalidDataException("Invalid website accent color."); if(x.Icon is not null) CustomIcons.Decode(x.Icon); var id=x.Id; if(string.IsNullOrWhiteSpace(id) || id.Length>64 || !ids.Add(id)){id=Guid.NewGuid().ToString("N");ids.Add(id);} result.Add(x with {Id=id,Name=x.Name.Trim(),Url=safeUrl,Group=x.Group.Trim()=="All"?"All (collection)":x.Group.Trim()}); } return result; }
  /// <summary>
  /// Saved order comes first, then groups seen in entries. The reserved "All" is left out however it
  /// is padded, and names are trimmed. Distinct keeps the first occurrence.
  /// </summary>
  public static List<string> Collections(IEnumerable<Shortcut> entries, IEnumerable<string> order)=>order.Concat(entries.Select(x=>x.Group)).Where(x=>!string.IsNullOrWhiteSpace(x)&&x.Trim()!="All"&&x.Length<=60).Select(x=>x.Trim()).Distinct().ToList();
  /// <summary>
  /// Removing first shifts later items, so the target index is found afterwards: moving D before B
  /// in A,B,C,D gives A,D,B,C. A missing item or self-move returns an unchanged copy.
  /// </summary>
  public static List<T> MoveBefore<T>(IEnumerable<T> source,T moving,T target){var result=source.ToList();if(EqualityComparer<T>.Default.Equals(moving,target)||!result.Contains(moving)||!result.Contains(target))return result;result.Remove(moving);result.Insert(result.IndexOf(target),moving);return result;}
  /// <summary>
  /// Moving A after C in A,B,C,D removes A, finds C at 1 and inserts at 2, giving B,C,A,D.
  /// </summary>
  public static List<T> MoveAfter<T>(IEnumerable<T> source,T moving,T target){var result=source.ToList();if(EqualityComparer<T>.Default.Equals(moving,target)||!result.Contains(moving)||!result.Contains(target))return result;result.Remove(moving);result.Insert(result.IndexOf(target)+1,moving);return result;}
  /// <summary>
  /// Collections come from the validated links, so a renamed "All (collection)" group joins the
  /// saved order. A bare array brings no saved order.
  /// </summary>
  public static LibraryExport ParseExport(string json){if(json.Length>20_971_520)throw new InvalidDataException("Import is too large (20 MB maximum).");using var document=JsonDocument.Parse(json);List<Shortcut> links;var collections=new List<string>();if(document.RootElement.ValueKind==JsonValueKind.Array)links=JsonSerializer.Deserialize<List<Shortcut>>(document.RootElement)??throw new InvalidDataException("No websites found in the import.");else{var library=JsonSerializer.Deserialize<LibraryExport>(document.RootElement)??throw new InvalidDataException("Invalid library file.");if(library.Version!=1)throw new InvalidDataException("This library version is not supported.");links=library.Links??throw new InvalidDataException("No websites found in the import.");collections=library.Collections??new List<string>();} var validated=Validate(links); return new LibraryExport(1,validated,Collections(validated,collections));}
  /// <summary>
  /// A duplicate needs the exact URL plus the same name and group, ignoring case. Checking against
  /// the growing list also drops repeats within the import. Added entries get fresh ids.
  /// </summary>
  public static List<Shortcut> Merge(IEnumerable<Shortcut> existing,IEnumerable<Shortcut> incoming){var merged=existing.ToList(); foreach(var incomingLink in incoming) { if(!merged.Any(x=>x.Url==incomingLink.Url && x.Name.Equals(incomingLink.Name,StringComparison.OrdinalIgnoreCase) && x.Group.Equals(incomingLink.Group,StringComparison.OrdinalIgnoreCase))) merged.Add(incomingLink with {Id=Guid.NewGuid().ToString("N")}); } return Validate(merged);}
}
public record Shortcut(string Name, string Url, string Group, string Color, string? Icon=null, string Id="");
public sealed record LibraryExport(int Version,List<Shortcut>? Links,List<string>? Collections);
