// Stand-in for the RestSharp.Serializers.NewtonsoftJson package, whose versions for RestSharp 106
// are not served here: UseNewtonsoftJson makes a RestSharp 106 client write request bodies and read
// responses with Newtonsoft.Json.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client)
        {
            return client.UseSerializer(() => new JsonNetSerializer());
        }

        private sealed class JsonNetSerializer : IRestSerializer
        {
            public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "*+json" };

            public DataFormat DataFormat => DataFormat.Json;

            public string ContentType { get; set; } = "application/json";

            public string Serialize(object obj) => JsonConvert.SerializeObject(obj);

            public string Serialize(Parameter parameter) => Serialize(parameter.Value);

            public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
