/*
 * Builds the cloud-side data models for an ADL package and for a mobile app registration. The ADL
 * path turns the raw ADL bytes into base64 and pairs them with a model of exactly one hearing
 * instrument, with an optional JSON form. The registration path copies the device fields into a
 * MobileDeviceWithHearingInstruments and fetches one challenge from the cloud agent. It then has
 * every instrument that matches one in info.HearingInstruments answer that same challenge,
 * concurrently and with retries, and stores each answer as base64 on that instrument's model. The
 * challenge must be fetched before any instrument is asked, because all of them answer the same
 * bytes.
 */
namespace Cloud.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Common.Logging;

    using CyveZo.XPlatform.CloudAgentMobile.Models;
    using Model;
    using Newtonsoft.Json;
    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using CyveZo.XPlatform.Helpers;

    internal static class AdlInfoExtensions
    {

        /// <summary>
        /// Converts a AdlInfo to an AdlDataModel
        /// </summary>
        /// <param name="info">The AdlInfo to convert.</param>
        /// <param name="hi">The Hearing Instrument to include with the model.</param>
        /// <returns></returns>
        public static ADLDataModel ToADLDataModel(this ADLInfo info, IHearingInstrument hi)
        {
            // ADLData is sent as base64 text, and the list always holds exactly one instrument,
            // the one passed in as hi.
            var dataModel = new ADLDataModel
            {
                ADLPackage = System.Convert.ToBase64String(info.ADLData),
                HearingInstruments = new List<HearingInstrumentDataModel>
                {
                    hi.ToHIDataModel(),
                }
            };

            return dataModel;
        }

        /// <summary>
        /// Converts a <see cref="ADLInfo"/> to a CloudJSON
        /// </summary>
        /// <param name="info">The AdlInfo to convert.</param>
        /// <param name="hi">The Hearing Instrument to include with the model.</param>
        /// <returns>The JSON representation.</returns>
        public static string ToCloudJSON(this ADLInfo info, IHearingInstrument hi)
        {
            // Serializes the model built by ToADLDataModel with Newtonsoft's default settings, so
            // the JSON property names follow the ADLDataModel members.
            return JsonConvert.SerializeObject(info.ToADLDataModel(hi));
        }

        /// <summary>
        /// Converts <see cref="AppRegistrationInfo"/> to <see cref="MobileDeviceWithHearingInstruments"/>
        /// </summary>
        /// <param name="info"> <see cref="AppRegistrationInfo"/> to convert</param>
        /// <param name="agent"> cloud agent</param>
        /// <param name="mobileDeviceId"> deice id</param>
        /// <returns>the converted model</returns>
        public static Task<MobileDeviceWithHearingInstruments> ToMobileDeviceWithHI(
            this AppRegistrationInfo info,
            ICloudAgent agent,
            string mobileDeviceId,
            string baiduUserId = "")
        {
            // Uses every entry of info.HearingInstrumentInfos as the instrument list. Call the
            // other overload to send only a subset.
            return info.ToMobileDeviceWithHI(agent, mobileDeviceId, info.HearingInstrumentInfos, baiduUserId);
        }

        /// <summary>
        /// Converts the registration info to a MobileDevice with list of hi's.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="agent"> the cloud agent.</param>
        /// <param name="mobileDeviceId"> the device id for cloud.</param>
        /// <param name="his"> the hi's to add.</param>
        /// <returns>The converted model.</returns>
        public static async Task<MobileDeviceWithHearingInstruments> ToMobileDeviceWithHI(
            this AppRegistrationInfo info,
            ICloudAgent agent,
            string mobileDeviceId,
            IEnumerable<Cloud.HearingInstrumentInfo> his,
            string baiduUserId = "")
        {
            var logger = LogProvider.LogManager.GetLogger<AppRegistrationInfo>();
            // NotificationPlatform is "Baidu" only when baiduUserId has non-whitespace content.
            // With the default "" both notification fields stay empty.
            var result = new MobileDeviceWithHearingInstruments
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

            Platform platform;
            // The manufacturer string is parsed as a Platform value. Any text that does not parse
            // leaves the result on Platform.Automatic.
            if (Platform.TryParse(info.DeviceInfo.Manufacturer, out platform))
            {
                result.Platform = platform;
            }
            else
            {
                result.Platform = Platform.Automatic;
            }
            result.Language = info.DeviceInfo.UILanguage;

            logger.Trace("Requests challenge");
            // One challenge per call, fetched before any instrument model is built. Every
            // instrument below answers this same challenge.
            var challenge = await agent.GetHearingInstrumentsChallengeAsync();
            logger.Trace("Get the challenge {0}", challenge);
            // The agent returns the challenge as base64 text. It is decoded to raw bytes because
            // the instruments are sent bytes, not text.
            var challengeToSend = challenge.GetBytesFromBase64EncodedString();

            logger.Trace("Create the data models", challenge);

            // Null entries in his are dropped. Task.WhenAll runs one AddChallenge per remaining
            // instrument at the same time and returns the models in the same order as his.
            var hiModels = await Task.WhenAll(
                                his.Where(x => x != null).Select(x => x.ToHIDataModel()).Select(e => AddChallenge(info, challengeToSend, e)));

            result.HearingInstruments = hiModels.ToList();

            return result;
        }

        /// <summary>
        /// Finds the instrument in info.HearingInstruments whose HIID, as base64, equals the
        /// model's HIID. It asks that instrument for its answer to the challenge and stores the
        /// answer as base64 in hiDataModel.Challenge. The model is returned either way, so a caller
        /// cannot tell from the type whether a challenge was filled in.
        /// </summary>
        private static async Task<HearingInstrumentDataModel> AddChallenge(
            AppRegistrationInfo info,
            byte[] challenge,
            HearingInstrumentDataModel hiDataModel)
        {
            var logger = LogProvider.LogManager.GetLogger<AppRegistrationInfo>();

            // The match compares base64 strings, so the model's HIID must be the base64 form of
            // Info.HIID. With no match, the retry loop is skipped and Challenge stays unset.
            var hi = info.HearingInstruments.FirstOrDefault(x => hiDataModel.HIID == x.Info.HIID.GetBase64StringFromBytes());

            if (hi != null)
            {
                // Up to five requests per instrument. The loop stops early on the first non-null
                // response.
                var maxAttempts = 5;
                do
                {
                    var response = await hi.GetChallengeResponseAsync(challenge);

                    // 6 - maxAttempts turns the countdown into an attempt number: 5 remaining
                    // gives attempt 1, and 1 remaining gives attempt 5.
                    logger.Trace("Response from hi was success == {0} in attempt {1}", response != null, 6 - maxAttempts);

                    if (response != null)
                    {
                        var base64EncodedResponseData = response.GetBase64StringFromBytes();
                        logger.Trace("Challenge in datamodel was {0}", base64EncodedResponseData);
                        hiDataModel.Challenge = base64EncodedResponseData;
                        break;
                    }

                    maxAttempts--;
                    // After every null response, including the fifth, the loop waits 200 ms before
                    // checking the counter. Five failures therefore take at least one second per
                    // instrument.
                    await Task.Delay(200);
                }
                while (maxAttempts > 0);
            }

            // If all five attempts return null, the model leaves with Challenge unchanged.
            return hiDataModel;
        }
    }
}
