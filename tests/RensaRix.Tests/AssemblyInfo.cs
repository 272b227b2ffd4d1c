using Xunit;

// Properties.Settings and the services are process-wide singletons: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
