/*
 * Provides two helpers: one saves a bitmap as PNG, the other finds and calls a method by name
 * through reflection.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

public class Tools
{
    public static void SaveImage(string location, Bitmap bitmap)
    {
        // PNG output does not lose data.
        bitmap.Save(location, ImageFormat.Png);
    }
    /// <summary>
    /// Starting at aType and walking up through its base types, it looks for the first method whose
    /// parameters match the runtime types of the arguments. That method is invoked with a null
    /// target, and null is returned if nothing matches.
    /// </summary>
    public static object InvokeMethodStatic(Type aType, string methodName, params object[] methodParams)
    {
        const System.Reflection.BindingFlags DEFAULT_FLAGS = System.Reflection.BindingFlags.NonPublic
                   | System.Reflection.BindingFlags.Public
                   | System.Reflection.BindingFlags.Instance
                   | System.Reflection.BindingFlags.Static;

        // Each argument's runtime type is used, so an argument whose runtime type is a subclass
        // still matches only through the binder's usual conversions.
        var types = methodParams == null ? null : methodParams.Select(p => p.GetType()).ToArray();
        if (types == null)
        {
            types = new Type[] { };
        }
        var binding = DEFAULT_FLAGS;
        System.Reflection.MethodInfo method = null;
        for (Type type = aType; (method == null) && (type != null); type = type.BaseType)
        {
            method = type.GetMethod(
                   methodName,
                   binding,
                   Type.DefaultBinder,
                   types,
                   null);
        }

        return method?.Invoke(null, methodParams);
    }

}
