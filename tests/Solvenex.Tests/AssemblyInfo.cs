// The game keeps its state in statics and the engine stand-in has one frame loop, so no two tests run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
