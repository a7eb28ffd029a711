using Xunit;

// The service processes the tests start share machine-wide state (the fleet history file, whose cross-process lock
// does not work under Mono, and fixed ports), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
