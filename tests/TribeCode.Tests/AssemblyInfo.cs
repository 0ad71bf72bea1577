using Xunit;

// The engine stand-in keeps one world in static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
