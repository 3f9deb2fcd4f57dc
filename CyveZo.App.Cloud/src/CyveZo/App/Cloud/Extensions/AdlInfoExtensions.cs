/*
 * Converts app-side registration and ADL data into the cloud's transfer models.
 * ToMobileDeviceWithHI copies device details into a MobileDeviceWithHearingInstruments and asks
 * the agent for one challenge. It then fans that same challenge out to every non-null instrument
 * through AddChallenge, concurrently via Task.WhenAll, and stores each instrument's base64
 * response on its data model. ToADLDataModel and ToCloudJSON wrap raw ADL bytes as base64 together
 * with one instrument and optionally serialize the result to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.App.Model;
using Convert = System.Convert;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Cloud.Extensions
{
    static class AdlInfoExtensions
    {
        /// <summary>
        /// The package always lists exactly one instrument, the one passed in, alongside the base64
        /// form of info.ADLData.
        /// </summary>
        public static ADLDataModel ToADLDataModel(this ADLInfo info, IHearingInstrument hi)
        {
            return new ADLDataModel()
            {
                ADLPackage = Convert.ToBase64String(info.ADLData),
                HearingInstruments = new List<HearingInstrumentDataModel>()
                {
                    hi.ToHIDataModel()
                },
            };
        }

        public static string ToCloudJSON(this ADLInfo info, IHearingInstrument hi)
        {
            return JsonConvert.SerializeObject(info.ToADLDataModel(hi));
        }

        /// <summary>
        /// Convenience overload that uses the registration's own HearingInstrumentInfos as the set
        /// of instruments to challenge.
        /// </summary>
        public static Task<MobileDeviceWithHearingInstruments> ToMobileDeviceWithHI(this AppRegistrationInfo info, ICloudAgent agent, string mobileDeviceId, string baiduUserId = "")
        {
            return info.ToMobileDeviceWithHI(agent, mobileDeviceId, info.HearingInstrumentInfos, baiduUserId);
        }

        public static async Task<MobileDeviceWithHearingInstruments> ToMobileDeviceWithHI(this AppRegistrationInfo info, ICloudAgent agent, string mobileDeviceId, IEnumerable<HearingInstrumentInfo> his, string baiduUserId = "")
        {
            var logger = LogProvider.LogManager.GetLogger<AppRegistrationInfo>();

            var result =
                new MobileDeviceWithHearingInstruments()
                {
                    DeviceType = info.DeviceInfo.DeviceType.ToString(),
                    PNSHandle = info.DeviceInfo.PNSHandle,
                    OSVersion = info.DeviceInfo.OSVersion,
                    DeviceID = mobileDeviceId,
                    Manufacturer = info.DeviceInfo.Manufacturer,
                    Model = info.DeviceInfo.Model,
                    PackageId = info.DeviceInfo.AppPackageName,
                    AppVersion = info.DeviceInfo.AppVersion,
                    IsVOIPNotificationEnabled = info.DeviceInfo.IsVOIPNotificationEnabled,
                    VOIPPNSHandle = info.DeviceInfo.VOIPPNSHandle,
                    NotificationUserId = baiduUserId,
                    NotificationPlatform = string.IsNullOrWhiteSpace(baiduUserId) ? "" : "Baidu",
                };

            // Enum.TryParse matches the manufacturer string against Platform member names,
            // case-sensitively, and also accepts numeric strings. Any non-matching manufacturer
            // falls back to the enum's default value.
            if (Enum.TryParse(info.DeviceInfo.Manufacturer, out Platform platform))
            {
                result.Platform = platform;
            }
            else
            {
                result.Platform = default(Platform);
            }

            result.Language = info.DeviceInfo.UILanguage;

            logger.Trace("Requests challenge");
            // One challenge is requested per registration and shared by every instrument, so all
            // responses answer the same server challenge.
            var challenge = await agent.GetHearingInstrumentsChallengeAsync();
            logger.Trace("Get the challenge {0}", challenge);
            var challengeToSend = ConversionHelpers.GetBytesFromBase64EncodedString(challenge);


            logger.Trace("Create the data models", challenge);
            // Null entries are dropped before conversion. WhenAll runs every instrument's
            // challenge exchange at once and returns the models in the input order.
            result.HearingInstruments =
                (await Task.WhenAll(his.Where(x => x != null)
                                    .Select(x => x.ToHIDataModel())
                                    .Select(e => AddChallenge(info, challengeToSend, e))
                                    )).ToList();

            return result;
        }

        /// <summary>
        /// Returns the same data model it was given. Challenge is set only when a matching
        /// instrument answers; otherwise the model is returned unchanged.
        /// </summary>
        static async Task<HearingInstrumentDataModel> AddChallenge(AppRegistrationInfo info, byte[] challenge, HearingInstrumentDataModel hiDataModel)
        {
            var logger = LogProvider.LogManager.GetLogger<AppRegistrationInfo>();

            // Matching is by comparing the model's HIID string with the base64 encoding of each
            // connected instrument's HIID bytes. With no match, no request is sent.
            var hi = info.HearingInstruments.FirstOrDefault(x => hiDataModel.HIID == ConversionHelpers.GetBase64StringFromBytes(x.Info.HIID));
            if (hi != null)
            {
                // The instrument is asked at most five times. A null response counts as a failure,
                // followed by a 200 ms pause, so five failures cost five calls and about one
                // second of delay before giving up.
                int maxAttempts = 5;
                do
                {
                    var responseForChallenge = await hi.GetChallengeResponseAsync(challenge);
                    logger.Trace("Response from hi was success == {0} in attempt {1}", responseForChallenge != null, 9 - maxAttempts);

                    if (responseForChallenge != null)
                    {
                        var challengeString =
                            ConversionHelpers.GetBase64StringFromBytes(responseForChallenge);
                        logger.Trace("Challenge in datamodel was {0}", challengeString);
                        hiDataModel.Challenge = challengeString;
                        // The first non-null response ends the retry loop immediately, without a
                        // further delay.
                        break;
                    }
                    maxAttempts--;
                    await Task.Delay(200);
                } while (maxAttempts > 0);
            }

            return hiDataModel;
        }

    }


}
