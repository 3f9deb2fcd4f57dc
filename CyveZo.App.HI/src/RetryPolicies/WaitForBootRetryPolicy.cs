/*
 * Runs an async step under a Polly retry policy. Disconnections and reboot-wait exceptions are
 * retried up to three more times, two seconds apart, and other exceptions pass straight through.
 * Every attempt receives the shared secret and cancellation token given to the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using BLE;
using Common.Logging;

namespace BLE.HI.RetryPolicies
{ 
    public class WaitForBootRetryPolicy
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<WaitForBootRetryPolicy>();
        private readonly TimeSpan _delayBetweenRetries = TimeSpan.FromSeconds(2);
        private const int _retryAttempts = 3;
        private readonly CancellationToken _cancellationToken;
        private readonly byte[] _sharedSecret;
        private readonly PolicyBuilder _policyBuilder;

        public WaitForBootRetryPolicy(CancellationToken cancellationToken, byte[] sharedSecret)
        {
            _cancellationToken = cancellationToken;
            _sharedSecret = sharedSecret;
            _policyBuilder = Policy
                .Handle<BLEDeviceDisconnectedException>()
                .Or<HIWaitsForRebootException>();
        }
        
        public Task<byte> Run(Func<CancellationToken, Task> onRetry, Func<byte[], CancellationToken, Task<byte>> retryFunc)
        {
            
            // Only a reboot-wait exception calls onRetry; a disconnection is just logged before
            // the delay. Once the third retry has failed, the last exception propagates through
            // the returned task.
            var policy = _policyBuilder.WaitAndRetryAsync(
                _retryAttempts,
                retryNumber => _delayBetweenRetries,
                async (exception, timespan) =>
                {
                    logger.Trace("retryFunc threw exception {0}, will wait {1} seconds before next retryFunc execution",
                        exception, timespan.Seconds);
                    if (exception is HIWaitsForRebootException)
                    {
                        await onRetry(_cancellationToken);   
                    }
                });

            return policy.ExecuteAsync(ctx => retryFunc(_sharedSecret, _cancellationToken), new Context());
        }
    }
}
