using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedResources
{
  private static ResourceManager resourceManager;

  private static CultureInfo resourceCulture;

  internal static ResourceManager GetResourceManager()
  {
    if (resourceManager == null)
    {
      resourceManager = new ResourceManager(StringTable.ctw(-1219226398), typeof(LocalizedResources).Assembly);
    }
    return resourceManager;
  }

  internal static CultureInfo GetCulture()
  {
    return resourceCulture;
  }

  internal static void SetCulture(CultureInfo value)
  {
    resourceCulture = value;
  }

  /// <summary>
  /// The interface texts as JSON: for each key, its text by language code.
  /// </summary>
  internal static byte[] GetBytesResource2()
  {
    using (var stream = typeof(LocalizedResources).Assembly.GetManifestResourceStream("translations.json"))
    using (var bytes = new System.IO.MemoryStream())
    {
      stream.CopyTo(bytes);
      return bytes.ToArray();
    }
  }

  private static Bitmap bitmapResource7;

  /// <summary>
  /// The raised-hand mark of the participant list. The image is not in the tree: a blank
  /// placeholder, made once.
  /// </summary>
  internal static Bitmap GetBitmapResource7()
  {
    if (bitmapResource7 == null)
    {
      bitmapResource7 = new Bitmap(32, 32);
    }
    return bitmapResource7;
  }

  // The images of the screens (echo test, settings, splash) are not in the tree: blank
  // placeholders, each made once.
  private static Bitmap bitmapResource1;
  private static Bitmap bitmapResource2;
  private static Bitmap bitmapResource3;
  private static Bitmap bitmapResource4;
  private static Bitmap bitmapResource5;

  /// <summary>
  /// The tick of a passed echo test step.
  /// </summary>
  internal static Bitmap GetBitmapResource1()
  {
    return bitmapResource1 ?? (bitmapResource1 = new Bitmap(32, 32));
  }

  /// <summary>
  /// The cross of an echo test step not passed.
  /// </summary>
  internal static Bitmap GetBitmapResource2()
  {
    return bitmapResource2 ?? (bitmapResource2 = new Bitmap(32, 32));
  }

  /// <summary>
  /// The settings' reconnect video button.
  /// </summary>
  internal static Bitmap GetBitmapResource3()
  {
    return bitmapResource3 ?? (bitmapResource3 = new Bitmap(32, 32));
  }

  /// <summary>
  /// The logo on the settings' logs page.
  /// </summary>
  internal static Bitmap GetBitmapResource4()
  {
    return bitmapResource4 ?? (bitmapResource4 = new Bitmap(32, 32));
  }

  /// <summary>
  /// The loading screen.
  /// </summary>
  internal static Bitmap GetBitmapResource5()
  {
    return bitmapResource5 ?? (bitmapResource5 = new Bitmap(32, 32));
  }
}
