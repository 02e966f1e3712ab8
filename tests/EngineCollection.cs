using Xunit;

// The stand-in engine is static: tests that run frames share it one at a time.
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }
