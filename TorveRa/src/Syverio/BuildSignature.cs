/*
 * Build identification text held as compile-time string constants, in a full form and a compact
 * form.
 */
namespace Syverio {
	internal class BuildSignature {
		public const string value            = "Sep 24 2021  13:37:49  7dda0939 2021.2.6";
		public const string compactValue     = "7dda0939 2021.2.6";
		public const string company          = "Syverio Inc.";
		public const string copyright        = "Copyright (C) 2015-2021, Syverio Inc.";
		public const string suiteVersion     = "2021.2.6.0";
	}
}
