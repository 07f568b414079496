/*
 * Turns a picked image file into a base64 PNG string and decodes such strings back into frozen
 * 96-pixel-wide bitmaps. FromFile runs its own output through Decode, so an icon that would fail
 * on load is rejected when chosen.
 */
using System.IO; using System.Windows.Media; using System.Windows.Media.Imaging;
namespace Orbit;
public static class CustomIcons {
  /// <summary>
  /// OnLoad caching reads the whole stream inside EndInit, so it can be disposed right after. The
  /// 5,242,880-byte limit is checked on disk before any reading.
  /// </summary>
  public static string FromFile(string path){ if(new FileInfo(path).Length>5_242_880) throw new InvalidDataException("Choose an image smaller than 5 MB."); using var stream=File.OpenRead(path); var image=new BitmapImage(); image.BeginInit(); image.CacheOption=BitmapCacheOption.OnLoad; image.DecodePixelWidth=96; image.StreamSource=stream; image.EndInit(); image.Freeze(); var encoder=new PngBitmapEncoder(); encoder.Frames.Add(BitmapFrame.Create(image)); using var memory=new MemoryStream(); encoder.Save(memory); var encoded=Convert.ToBase64String(memory.ToArray()); Decode(encoded); return encoded; }
  /// <summary>
  /// Only width is fixed, so height keeps the aspect ratio: a 100×2000 source decodes to 96×1920
  /// and is rejected.
  /// </summary>
  public static BitmapSource Decode(string encoded){ if(encoded.Length>350_000) throw new InvalidDataException("Custom icon is too large."); var bytes=Convert.FromBase64String(encoded); using var stream=new MemoryStream(bytes); var image=new BitmapImage(); image.BeginInit(); image.CacheOption=BitmapCacheOption.OnLoad; image.DecodePixelWidth=96; image.StreamSource=stream; image.EndInit(); image.Freeze(); if(image.PixelHeight>1024) throw new InvalidDataException("Custom icon has unsupported dimensions."); return image;}
}
