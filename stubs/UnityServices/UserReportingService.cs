// Stand-in for Unity User Reporting (Unity.Services.UserReporting): the service keeps the configuration it is given
// and sends no report anywhere.
namespace Unity.Services.UserReporting.Client
{
    public enum MetricsGatheringMode { Disabled = 3 }
}

namespace Unity.Services.UserReporting
{
    using Unity.Services.UserReporting.Client;

    public class UserReportingClientConfiguration
    {
        public int MaximumEventCount { get; set; }
        public int MaximumMeasureCount { get; set; }
        public int FramesPerMeasure { get; set; }
        public int MaximumScreenshotCount { get; set; }
        public MetricsGatheringMode MetricsGatheringMode { get; set; }

        public UserReportingClientConfiguration(int maximumEventCount, int maximumMeasureCount, int framesPerMeasure, int maximumScreenshotCount, MetricsGatheringMode metricsGatheringMode)
        {
            MaximumEventCount = maximumEventCount;
            MaximumMeasureCount = maximumMeasureCount;
            FramesPerMeasure = framesPerMeasure;
            MaximumScreenshotCount = maximumScreenshotCount;
            MetricsGatheringMode = metricsGatheringMode;
        }
    }

    public interface IUserReportingService
    {
        void Configure(UserReportingClientConfiguration configuration);
    }

    public static class UserReportingService
    {
        public static IUserReportingService Instance { get; } = new OfflineUserReportingService();

        sealed class OfflineUserReportingService : IUserReportingService
        {
            UserReportingClientConfiguration configuration;
            /// <summary>
            /// Only keeps the configuration: unlike the Unity service, nothing gathers events,
            /// measures or screenshots, and no report is made or sent.
            /// </summary>
            public void Configure(UserReportingClientConfiguration configuration) { this.configuration = configuration; }
        }
    }
}
