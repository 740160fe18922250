#if !SILVERLIGHT
namespace fastJSON
{
    public sealed class DatasetSchema
    {
        public System.Collections.Generic.List<string> Info { get; set; }
        public string Name { get; set; }
    }
}
#endif
