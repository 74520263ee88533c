using Xunit;

// The native stand-in is one library per process and the FS_SIM pipes have fixed names, so no
// two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
