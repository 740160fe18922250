// Stands for the resource designer class of 128 (Properties/Resources, not shipped): the four decorator
// configs as bytes, read from the config files embedded in Security.dll (see part.props).
using System.IO;

namespace Core.Utility.Decorator.Properties
{
    internal static class Resources
    {
        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Core.Utility.Decorator." + name))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        internal static byte[] EntryDecorator => Read("EntryDecorator.config");
        internal static byte[] SingleServerDecorator => Read("SingleServerDecorator.config");
        internal static byte[] SingleResponseDecorator => Read("SingleResponseDecorator.config");
        internal static byte[] AggregatedResponseDecorator => Read("AggregatedResponseDecorator.config");
    }
}
