/*
 * Signals that the ROS service is unavailable. Because it derives from CloudException,
 * CloudException handlers also catch it.
 */
using System;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.App.Cloud
{
	public class ROSUnavailableException : CloudException
	{ 
		public ROSUnavailableException() { }
		public ROSUnavailableException(string message) : base(message) { }
		public ROSUnavailableException(string message, Exception inner) : base(message, inner) { }
	}
}
