/*
 * Gets a challenge response from the device: it writes the challenge, then polls the reply until
 * it is long enough or the retries run out. The whole exchange holds the platform's
 * SecurityBufferLock and uses the large MTU, which is set back to normal afterwards.
 */
using System;
using System.Threading.Tasks;
using BLE;
using Common;

namespace BLE.HI.GN
{
    public class GNDHR : PlatformProperty
    {
        const int ChallengeResponseSize = 68;
        const int MaxNumberOfRetries = 10;

        /// <summary>
        /// Stays set after Read, so later Read calls resend the same challenge.
        /// </summary>
        byte[] challenge;

        public void SetChallenge(byte[] challenge)
        {
            this.challenge = challenge;
        }

        public async Task<byte[]> GetDHR(byte[] challenge)
        {
            SetChallenge(challenge);
            return await Read();
        }

        public override async Task<byte[]> Read()
        {
            using (await platform.SecurityBufferLock.LockAsync())
            {
                // With no challenge set, this returns null without touching the device or the MTU.
                if (challenge == null)
                {
                    return null;
                }
                await platform.Device.RequestMTU(GNConstants.LargeMTU);
                await Write(challenge);
                byte[] challengeResponse = null;
                // Polls at most ten times with delays of 100, 200 … 1000 ms, about 5.5 s in total
                // when no reply qualifies.
                for (int retryCounter = 1; (challengeResponse == null || challengeResponse.Length < ChallengeResponseSize) && retryCounter <= MaxNumberOfRetries; retryCounter++)
                {
                    await Task.Delay(100 * retryCounter);
                    var rawChallengeResponse = await InternalRead();
                    // The first byte of each reply is dropped, e.g. a 69-byte reply yields 68
                    // bytes and ends the loop; a reply of one byte or less keeps the previous
                    // candidate.
                    if (rawChallengeResponse != null && rawChallengeResponse.Length > 1)
                    {
                        challengeResponse = new byte[rawChallengeResponse.Length - 1];
                        Array.Copy(rawChallengeResponse, 1, challengeResponse, 0, rawChallengeResponse.Length - 1);
                    }
                }
                await platform.Device.RequestMTU(GNConstants.NormalMTU);
                // Anything shorter than 68 bytes after the last try becomes null.
                if (challengeResponse != null && challengeResponse.Length >= ChallengeResponseSize)
                {
                    return challengeResponse;
                }
                return null;
            }
        }

        public override string ToString()
        {
            return "Device History Record";
        }
    }
}
