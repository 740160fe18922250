/*
 * Shape of the decorator config JSON: an apis array whose entries give an API name and its
 * decorator type names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Utility.Decorator
{
    public class DecoratorConfig
    {
        [JsonProperty(Order = 1)]
        public List<ApiDecorator> apis;
    }

    public class ApiDecorator
    {
        [JsonProperty(Order = 1)]
        public string name;
        [JsonProperty(Order = 2)]
        public List<string> decorators;
    }
}
