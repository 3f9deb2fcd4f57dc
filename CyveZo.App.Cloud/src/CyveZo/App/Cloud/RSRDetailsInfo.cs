/*
 * Holds the details of one RSR: its id, status, date, package data, dispenser message and
 * questionnaire.
 */
using CyveZo.XPlatform.CloudCommonData.Models;
using System;


namespace CyveZo.App.Cloud
{
	public class RSRDetailsInfo
	{
		public string DispenserMsg { get; set; }
		public string ID { get; set; }
		public String PackageData { get; set; }
		public RSRStatus Status { get; set; }
		public DateTimeOffset Date { get; set; }
		public RSRQuestionnaireInfo Questionnaire { get; set; }
	}
}
