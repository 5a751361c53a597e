using System;

namespace ZenteNix.Neon
{
	/// <summary>
	/// A step of StartupManager's queue: Initialize starts it, InitializeComplete ends it.
	/// </summary>
	public interface IStartupInitializable
	{
		event EventHandler InitializeComplete;

		void Initialize();
	}
}
