// Stand-in for the subscriptions service's HTTP client library, which can't be had here.
// Only the types that src/ names; the settings feed DefaultTokenService's group-info URL.
namespace GALBENO.API.Subscriptions.Client.NetCore
{
    public class SubscriptionProxySettings
    {
        public string BaseUrl { get; set; }
        public string RelativeGroupInfoServiceApi { get; set; }
        public string RelativeGroupInfoServiceWithUserApi { get; set; }
    }
}

namespace GALBENO.API.Subscriptions.Client.NetCore.Domain
{
    public class APIClientResponse<T>
    {
    }
}

namespace GALBENO.API.Subscriptions.Client.NetCore.Response
{
    public class SubscriberFormTemplateClientMapRs
    {
    }
}
