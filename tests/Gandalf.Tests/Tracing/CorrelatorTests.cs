/*
 * Checks the tracing Correlator and the FileTracer. The Correlator keeps active spans by key, adds
 * checkpoints to them and closes them. The FileTracer writes finished spans to a log file. The
 * first test nests two spans and traces each checkpoint's duration. The second covers finishing an
 * unknown key and rejecting a blank one. The third shows that FileTracer needs configured
 * environment variables before Initialize.
 */
using System;
using System.IO;
using CyveZo.App.Tracing;
using Xunit;

namespace Gandalf.Tests.Tracing
{
    public class CorrelatorTests
    {
        [Fact]
        public void NestedSpansKeepTheirOwnCheckpointsAndDurations()
        {
            var correlator = new Correlator();
            var t0 = DateTimeOffset.UtcNow;
            var outer = correlator.StartSpan("outer", t0);
            // Starting a key that is still active returns the existing span, and the later start
            // time is ignored.
            Assert.Same(outer, correlator.StartSpan("outer", t0.AddSeconds(9)));
            var inner = correlator.StartSpan("inner", t0);

            correlator.AddCheckpoint("outer", "a", t0);
            correlator.AddCheckpoint("inner", "b", t0.AddSeconds(1));
            correlator.AddCheckpoint("outer", "c", t0.AddSeconds(2));
            // A checkpoint for a key with no active span is dropped without throwing.
            correlator.AddCheckpoint("missing", "dropped");

            Assert.Same(inner, correlator.FinishSpan("inner", t0.AddSeconds(4)));
            var finished = correlator.FinishSpan("outer", t0.AddSeconds(5));

            Assert.False(finished.IsActive);
            Assert.Equal(new[] { "Key=outer - a", "Key=outer - c" }, finished.Checkpoints.ConvertAll(c => c.Message));
            // A duration runs to the next checkpoint of the same span, or else to its finish. For
            // outer, a at 0 s to c at 2 s gives 2, and c at 2 s to the finish at 5 s gives 3. For
            // inner, b at 1 s to its finish at 4 s gives 3.
            Assert.Equal(TimeSpan.FromSeconds(2), finished.Checkpoints[0].Duration);
            Assert.Equal(TimeSpan.FromSeconds(3), finished.Checkpoints[1].Duration);
            Assert.Equal(TimeSpan.FromSeconds(3), inner.Checkpoints[0].Duration);
            // Finishing removes the key, so starting it again creates a span with a new Id.
            Assert.Null(correlator.GetCorrelationByKey("outer"));
            Assert.NotEqual(outer.Id, correlator.StartSpan("outer").Id);
        }

        [Fact]
        public void UnknownFinishGivesAnEmptySpanAndBlankKeysThrow()
        {
            var correlator = new Correlator();
            var span = correlator.FinishSpan("never");
            // Finishing a key that was never started returns a new span whose start and end match
            // and whose text has no Checkpoints section.
            Assert.Equal(span.StartTime, span.EndTime);
            Assert.DoesNotContain("Checkpoints", span.ToString());
            Assert.Throws<ArgumentException>(() => correlator.StartSpan(" "));
        }

        [Fact]
        public void FileTracerWritesFinishedSpansIntoTheConfiguredFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // With no EnvironmentVariables set, Initialize throws MissingConfigurationException.
            Assert.Throws<MissingConfigurationException>(() => new FileTracer().Initialize());

            var tracer = new FileTracer { EnvironmentVariables = FileTracerEnvironmentVariablesFactory.Create(folder) };
            tracer.Initialize();
            tracer.CreateAndStart("connect");
            tracer.Log("connect", "scanning");
            tracer.Finish("connect");

            // The log is named after today's local date in dd-MM-yyyy form with a .log ending,
            // inside the configured folder.
            var file = Path.Combine(folder, DateTime.Now.ToString("dd-MM-yyyy") + ".log");
            var text = File.ReadAllText(file);
            Assert.Contains("Key=connect, Id=", text);
            Assert.Contains("Message=Key=connect - scanning", text);
            Directory.Delete(folder, true);
        }
    }
}
