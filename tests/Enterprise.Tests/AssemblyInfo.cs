using Xunit;

// Windows Forms under Mono and the process-wide stand-in settings (environment variables) are not shared
// safely between test threads, so the test collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
