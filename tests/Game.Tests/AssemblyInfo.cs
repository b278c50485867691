using Xunit;

// The game and the engine stand-in keep their state in statics, as Unity does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
