// Engine tests share one engine state, as in Unity, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
