using Xunit;

// The tests share the database, the stand-ins' sessions and the running API: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
