using Xunit;

// The tests drive windows through one display and keyboard, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
