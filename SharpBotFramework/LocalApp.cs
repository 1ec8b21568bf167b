using System;
using System.IO;

namespace SharpBotFramework
{
	public class LocalApp
	{
		/// <summary>
		/// The folder of the running program, without a trailing separator
		/// </summary>
		public static string LocalExecutionPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}
	}
}
