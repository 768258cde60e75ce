// The parts share static state (the console, the project model, the window's properties).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
