using Xunit;

// SharedData holds the add-in's state in statics (settings, parameter map, storage), as it does in
// Revit, where commands run one at a time: the tests run one at a time too.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
