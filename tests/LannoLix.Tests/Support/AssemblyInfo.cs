using Xunit;

// The app keeps its state in statics (LannoLixImpl, the device, the main loop): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
