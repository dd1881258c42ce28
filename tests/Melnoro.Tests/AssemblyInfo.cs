using Xunit;

// The stand-in servers, WCF clients and SimpleIoc are shared by the tests: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
