using System.Runtime.CompilerServices;

namespace MiteRix.UI.Assets;

/// <summary>
/// Ribbon button images, embedded in the plug-in as MiteRix.UI.Assets.&lt;Name&gt;.png. The art is
/// missing, so each image is a blank placeholder.
/// </summary>
internal static class Resources
{
    public static byte[] Login => Read();
    public static byte[] ProjectInfo => Read();
    public static byte[] CodesLibrary => Read();
    public static byte[] AINavigator => Read();
    public static byte[] Elements => Read();
    public static byte[] Schedule => Read();
    public static byte[] Consultations => Read();
    public static byte[] PlanReview => Read();
    public static byte[] Help => Read();

    private static byte[] Read([CallerMemberName] string name = "")
    {
        using var stream = typeof(Resources).Assembly.GetManifestResourceStream("MiteRix.UI.Assets." + name + ".png")!;
        var data = new byte[stream.Length];
        stream.ReadExactly(data);
        return data;
    }
}
