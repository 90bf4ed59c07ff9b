/*
 * Serves two entries of the Read_Atmos.Properties.Resources resource set, embedded in this
 * assembly, as byte arrays. Every property read asks the one shared ResourceManager again, with no
 * caching here.
 */
namespace Read_Atmos.Properties {
    /// <summary>
    /// The images of Resources.resx, looked up by name.
    /// </summary>
    internal static class Resources {
        static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Read_Atmos.Properties.Resources", typeof(Resources).Assembly);

        internal static byte[] red_circle_16x16 => (byte[])resourceManager.GetObject("red_circle_16x16")!;

        internal static byte[] green_circle_16x16 => (byte[])resourceManager.GetObject("green_circle_16x16")!;
    }
}
