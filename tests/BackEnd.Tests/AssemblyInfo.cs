using Xunit;

// The stand-in BASS is one process-wide state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
