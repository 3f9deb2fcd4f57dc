/*
 * Runs a challenge-response exchange over one characteristic. A challenge is stored first, and
 * Read then writes it and polls for a reply of at least 32 bytes. The exchange holds the
 * platform's SecurityBufferLock, so concurrent exchanges cannot interleave their writes and reads.
 * Each poll waits 500 ms and raises the MTU only for the read itself. Read returns null when no
 * challenge is set or no full reply arrives.
 */
using System;
using System.Threading.Tasks;
using BLE;
using Common;


namespace BLE.HI.GN {
    public class GNCloudLogin : PlatformProperty {
        
        private const int ChallengeResponseSize = 32;
        private const int MaxNumberOfRetries = 10;
        private byte[] challenge;

        /// <summary>
        /// Only stores the challenge. It is sent on the next Read.
        /// </summary>
        public void SetChallenge(byte[] challenge) {
            this.challenge = challenge;
        }

        public Task<byte[]> Challenge(byte[] challenge) {
            this.challenge = challenge;
            return Read();
        }

        /// <summary>
        /// Replaces the base Read completely, so the reply is returned to the caller but not stored
        /// in Data.
        /// </summary>
        public override async Task<byte[]> Read() {
            using (await platform.SecurityBufferLock.LockAsync()) {
                if (challenge == null) {
                    return null;
                }
                await Write(challenge);
                byte[] challengeResponse = null;
                int retryCounter = 1;
                // Makes up to 10 attempts, so about five seconds of delays, and stops early once
                // 32 or more payload bytes arrive.
                while (((challengeResponse == null) || (challengeResponse.Length < ChallengeResponseSize)) &&
                       (retryCounter <= MaxNumberOfRetries)) {
                    await Task.Delay(500);
                    // The large MTU is needed for the reply to fit. It is set back to normal right
                    // after each read.
                    await platform.Device.RequestMTU(GNConstants.LargeMTU);
                    var responseWithStatus = await base.InternalRead();
                    await platform.Device.RequestMTU(GNConstants.NormalMTU);

                    // The first byte of each reply is treated as a status and dropped. A reply of
                    // one byte or less leaves the previous attempt's result in place.
                    if (responseWithStatus != null && responseWithStatus.Length > 1) {
                        challengeResponse = new byte[responseWithStatus.Length - 1];
                        Array.Copy(responseWithStatus, 1, challengeResponse, 0, responseWithStatus.Length - 1);
                    }

                    retryCounter++;
                }
                // A reply still shorter than 32 bytes after all attempts is discarded as null.
                if (challengeResponse == null || challengeResponse.Length < ChallengeResponseSize) {
                    return null;
                }
                return challengeResponse;
            }
        }
        public override string ToString() {
            return "Cloud Login";
        }
    }
}
