using Xunit;

// The program keeps its state in singletons and shared files, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
