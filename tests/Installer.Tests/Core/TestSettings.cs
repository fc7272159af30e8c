using Xunit;

// The core's singletons (the temp folder, the installation details logger) are shared by every
// test, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
