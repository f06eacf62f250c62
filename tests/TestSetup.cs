using Xunit;

// The form and the thread managers keep static state, and all tests share APP_DATA.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
