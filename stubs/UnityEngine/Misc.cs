// Stand-in for Unity's engine: attributes, KeyCode, Screen, SystemInfo and the Android bridge (AndroidJavaObject).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		public static int sleepTimeout;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

		// Stable per machine and user, as a SHA-1 hex string like Unity's desktop value.
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var h = System.Security.Cryptography.SHA1.Create())
					return BitConverter.ToString(h.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).Replace("-", "").ToLowerInvariant();
			}
		}
	}

	// The phone's Java plugins are devices: each static call is recorded and printed, nothing runs.
	public class AndroidJavaObject
	{
		public static readonly List<string> Calls = new List<string>();
		readonly string _className;

		public AndroidJavaObject(string className, params object[] args) { _className = className; }

		public void CallStatic(string methodName, params object[] args)
		{
			string line = _className + "." + methodName + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture)).ToArray()) + ")";
			Calls.Add(line);
			Host.Out.WriteLine(line);
		}
	}
}
