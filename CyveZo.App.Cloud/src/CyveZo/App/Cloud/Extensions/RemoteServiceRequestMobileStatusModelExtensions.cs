/*
 * Reads the JSON RSR package carried by a mobile status model. GetQuestionnaire finds the
 * questionnaire payload through the metadata's payload assignments. When an other-answer payload
 * also exists, it appends that text as an extra, already-selected question. GetCreationTime
 * returns the package's creation time. Both return a neutral value, null or
 * DateTimeOffset.MinValue, when the package string is null or whitespace.
 */
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.CloudCommonData;

namespace Cloud.Extensions
{
    internal static class RemoteServiceRequestMobileStatusModelExtensions
    {
        public static RSRQuestionnaireInfo GetQuestionnaire(this RemoteServiceRequestMobileStatusModel model)
        {
            if (String.IsNullOrWhiteSpace(model.RSRPackage))
            {
                return null;
            }

            PackageData package = JsonConvert.DeserializeObject<PackageData>(model.RSRPackage);
            // Only the first questionnaire assignment is used; its ContainerIndex selects the
            // entry in PayloadDataCollection whose RawData holds the questionnaire JSON.
            PayloadAssignment assignment = package.Metadata.PayloadAssignments
                .FirstOrDefault(x => x.PayLoadType == RsrPackageInfoType.Questionnaire);
            if (assignment == null)
            {
                return null;
            }

            RSRQuestionnaireInfo questionnaire = JsonConvert
                .DeserializeObject<RSRQuestionnaireInfo>(package.PayloadDataCollection[assignment.ContainerIndex].RawData);
            PayloadAssignment otherAssignment = package.Metadata.PayloadAssignments
                .FirstOrDefault(x => x.PayLoadType == RsrPackageInfoType.OtherAnswer);
            if (otherAssignment != null)
            {
                string otherAnswer = package.PayloadDataCollection[otherAssignment.ContainerIndex].RawData;
                // The free-text answer becomes one extra question titled by the key
                // "ROSOtherAnswerTitle" with a single selected Other answer, which requires
                // Questions to be non-null.
                questionnaire.Questions.Add(new RSRQuestionnaireQuestionInfo {
                    TitleId = "ROSOtherAnswerTitle",
                    Answers = new List<RSRQuestionnaireQuestionAnswerInfo> {
                        new RSRQuestionnaireQuestionAnswerInfo {
                            AnswerType =RSRQuestionnaireQuestionAnswerType.Other,
                            IsSelectedAnswer = true,
                            OtherAnswer = otherAnswer
                        }
                    }
                });
            }

            return questionnaire;
        }

        public static DateTimeOffset GetCreationTime(this RemoteServiceRequestMobileStatusModel model)
        {
            if (String.IsNullOrWhiteSpace(model.RSRPackage))
            {
                return DateTimeOffset.MinValue;
            }

            // Each call deserializes the whole package again just to read the creation time.
            PackageData package = JsonConvert.DeserializeObject<PackageData>(model.RSRPackage);
            return package.Metadata.PackageInformation.CreationTime;
        }
    }
}
