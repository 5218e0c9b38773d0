namespace Syverio
{
	class BuildSignature
	{
		public const string value = "Sep 24 2021  13:36:54  7dda0939 2021.2.6";
		public const string compactValue = "7dda0939 2021.2.6";
		public const string company = "Syverio Inc.";
		/// <summary>
		/// Built from other constants, so this is still a compile-time constant.
		/// </summary>
		public const string copyright = "Copyright (C) 2015-2021, " + company;
		public const string suiteVersion = "2021.2.6.0";
	}
}
