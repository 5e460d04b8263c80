using Xunit;

// The windows share one X11 connection and the tests read Application.OpenForms: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
