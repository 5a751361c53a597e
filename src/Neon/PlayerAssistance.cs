using System;
using System.Collections.Generic;

using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// How much a spin is helped, from an expression over the player's standard constants (see
	/// PlayerFunctions) and the caller's extra ones. The expression comes from the runtime
	/// configuration, or the serialized default when the key is absent.
	/// </summary>
	public class PlayerAssistance : MonoBehaviour
	{
		[SerializeField]
		private string _expressionConfigKey = "PlayerAssistance.Expression";

		[SerializeField]
		private string _defaultExpression = "0";

		public static PlayerAssistance Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// An expression that does not evaluate gives no assist (0).
		/// </summary>
		public float GetAssist(params KeyValuePair<string, double>[] extraConstants)
		{
			var expression = RuntimeConfiguration.Instance.GetValue(_expressionConfigKey, _defaultExpression);
			try
			{
				return (float)PlayerFunctions.CreateStandardParser(extraConstants).Evaluate(expression);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return 0f;
			}
		}
	}
}
