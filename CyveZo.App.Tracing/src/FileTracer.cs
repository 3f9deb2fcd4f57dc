/*
 * Implements ITracer by keeping spans in memory through a Correlator and, when a span finishes,
 * appending its text to a log file named after the local date. Initialize must run first, because
 * it validates the configured FilePath and creates the Correlator; until then every other method
 * dereferences a null field. Create, CreateAndStart and Start all just start a span, Log adds a
 * checkpoint to it, and Finish closes and writes it.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System;

namespace CyveZo.App.Tracing
{
    public class FileTracer : ITracer
    {
        private Correlator _correlator;

        public string ServiceName { get; set; }
        public ITracerEnvironmentVariables EnvironmentVariables { get; set; }
        public ILoggerFactory LoggerFactory { get; set; }
        public bool IsInitialized { get; set; }

        public void Create(string operationName)
        {
            _correlator.StartSpan(operationName);
        }

        public void CreateAndStart(string operationName, bool finishOnDispose = true)
        {
            _correlator.StartSpan(operationName);
        }

        public void Finish(string operationName)
        {
            // FinishSpan removes the span from the correlator, so the same key can start afresh;
            // an unknown key still yields a zero-length span, so a line is written either way.
            var result = _correlator.FinishSpan(operationName).ToString();

            using StreamWriter file = new StreamWriter(string.Format("{0}/{1:dd-MM-yyyy}.log", EnvironmentVariables.FilePath, DateTime.Now.Date), true);
            file.WriteLine(result);
        }

        public void Initialize()
        {
            if (this.EnvironmentVariables == null)
            {
                throw new MissingConfigurationException("EnvironmentVariables are missing!");
            }

            if (String.IsNullOrWhiteSpace(this.EnvironmentVariables.FilePath))
            {
                throw new MissingConfigurationException("EnvironmentVariables.FilePath is missing!");
            }

            try
            {
                this._correlator = new Correlator
                {
                    IsInDebugMode = true
                };
                this.IsInitialized = true;
            }
            catch (Exception ex)
            {
                this.IsInitialized = false;
                throw ex;
            }
        }

        public void Log(string operationName, string message)
        {
            // A checkpoint for a key with no active span is dropped without error.
            _correlator.AddCheckpoint(operationName, message);
        }

        public void Start(string operationName, bool finishOnDispose = true)
        {
            _correlator.StartSpan(operationName);
        }
    }
}
