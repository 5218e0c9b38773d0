/*
 * Returns fixed build and production labels; the version text comes from a licensing call on each
 * read.
 */
using System;

namespace TorveRa
{
    internal class BuildInfo
    {
        public string Build { get { return "Sep 24 2021  13:37:49  7dda0939 2021.2.6"; } }
        public string Version { get { return Syverio.Licensing.VersionInfo();}}
        public string Production { get { return "Production"; } }
    }
}
