using System;
using System.Linq;
using AppKit;
using Foundation;

public class Tools
{
    public static void SaveImage(string location,NSImage bitmap)
    {
        using (var imageRep = new NSBitmapImageRep(bitmap.CGImage))
        {
            // A compression factor of 1.0 means no compression. PNG output does not lose data
            // either way.
            NSDictionary compressionSettings = NSDictionary.FromObjectAndKey(
                new NSNumber(1.0), new NSString("NSImageCompressionFactor"));
            using (var imagedata = imageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, compressionSettings))
            {
                imagedata.Save(location, false);
            }
        }
    }
    public static object InvokeMethodStatic(Type aType, string methodName, params object[] methodParams)
    {
        const System.Reflection.BindingFlags DEFAULT_FLAGS = System.Reflection.BindingFlags.NonPublic
                   | System.Reflection.BindingFlags.Public
                   | System.Reflection.BindingFlags.Instance
                   | System.Reflection.BindingFlags.Static;

        // A null params array counts as zero arguments. A null element inside it throws here.
        var types = methodParams == null ? null : methodParams.Select(p => p.GetType()).ToArray();
        if (types == null)
        {
            types = new Type[] { };
        }
        var binding = DEFAULT_FLAGS;
        System.Reflection.MethodInfo method = null;
        // Walks up the base types until a method matches the name and the runtime argument types,
        // so inherited statics are found too.
        for (Type type = aType; (method == null) && (type != null); type = type.BaseType)
        {
            method = type.GetMethod(
                   methodName,
                   binding,
                   Type.DefaultBinder,
                   types,
                   null);
        }

        // Returns null when no method is found. The call has no target object, so an instance
        // method would fail.
        return method?.Invoke(null, methodParams);
    }

}
