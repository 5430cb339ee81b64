using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameRateTests
{
    public FrameRateTests() { EngineHost.Reset(); }

    [Fact]
    public void ExampleClassSetsSixtyFramesPerSecondWhenWoken()
    {
        new GameObject("Settings").AddComponent<ExampleClass>();

        Assert.Equal(60, Application.targetFrameRate);
    }
}
