// Stand-in for R2API, a modding library for the game: the network compatibility attribute a plug-in declares.
using System;

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync }

    public enum VersionStrictness { DifferentModVersionsAreOk }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }

        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
    }
}
