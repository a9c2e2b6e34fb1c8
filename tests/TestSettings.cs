using Xunit;

// The tests share one running service and the device stand-in's process-wide state; they run one
// collection at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
