// Stand-in for Unity Analytics (Unity.Services.Analytics): a service that is not signed in: collection may be
// started and stopped; an event recorded while collecting is logged with its data and not sent, as its server can't be
// reached from here.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
            bool collecting;

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
                if (!collecting) return;
                Debug.LogWarning("Analytics event " + eventName + " {" + string.Join(", ", eventParams.Select(p => p.Key + ": " + p.Value))
                    + "} not sent: the Unity Services server can't be reached.");
            }

            public void StartDataCollection() { collecting = true; }
            public void StopDataCollection() { collecting = false; }
        }
    }
}
