// The engine stand-in keeps one world of objects, time and data: the tests take turns in it.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
