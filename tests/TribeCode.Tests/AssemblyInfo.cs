using Xunit;

// The engine stand-in keeps one world in static state: the tests that run the game's code in this process share the
// collection "Engine" and run one at a time; the others each drive a player of their own and run beside them.
[assembly: CollectionBehavior(MaxParallelThreads = 3)]
