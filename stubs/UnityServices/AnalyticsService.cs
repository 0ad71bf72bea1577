// Stand-in for Unity Analytics (Unity.Services.Analytics): a service that is not signed in: collection may be
// started and stopped, and events go nowhere.
using System.Collections.Generic;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void CustomData(string eventName, IDictionary<string, object> eventParams);
        void StartDataCollection();
        void StopDataCollection();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new OfflineAnalyticsService();

        sealed class OfflineAnalyticsService : IAnalyticsService
        {
            public void CustomData(string eventName, IDictionary<string, object> eventParams) { }
            public void StartDataCollection() { }
            public void StopDataCollection() { }
        }
    }
}
