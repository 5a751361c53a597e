// Stand-in for B83.ExpressionParser: math expressions with named constants and functions, parsed and evaluated by NCalc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NCalc;

namespace B83.ExpressionParser
{
	public class ExpressionParser
	{
		readonly Dictionary<string, Func<double>> _consts = new Dictionary<string, Func<double>>();
		readonly Dictionary<string, Func<double[], double>> _funcs = new Dictionary<string, Func<double[], double>>();

		// A name added again replaces the earlier one.
		public void AddConst(string name, Func<double> value) { _consts[name] = value; }
		public void AddFunc(string name, Func<double[], double> f) { _funcs[name] = f; }

		/// <summary>Evaluates e.g. "clamp(playerLevel / 10 + 2 ^ streak, 0, 5)"; "^" is the power operator.
		/// Throws on a malformed expression or an unknown name.</summary>
		public double Evaluate(string expression)
		{
			var e = new Expression(expression.Replace("^", "**"), CultureInfo.InvariantCulture);
			e.Options = ExpressionOptions.IgnoreCaseAtBuiltInFunctions;
			foreach (var c in _consts)
			{
				var get = c.Value;
				e.DynamicParameters[c.Key] = _ => get();
			}
			foreach (var f in _funcs)
			{
				var fn = f.Value;
				e.Functions[f.Key] = args => fn(Enumerable.Range(0, args.Count).Select(i => ToDouble(args.Evaluate(i))).ToArray());
			}
			return ToDouble(e.Evaluate());
		}

		static double ToDouble(object value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);
	}
}
