// The tests drive one app (static state, one app-data folder): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
