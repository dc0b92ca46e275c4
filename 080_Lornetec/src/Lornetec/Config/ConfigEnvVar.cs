/*
 * Holds the name of the environment variable that may point to an extra JSON configuration file;
 * Setup accepts one non-blank name and throws on any later call.
 */
using System;

namespace Lornetec.Config
{
    public static class ConfigEnvVar
    {
        public static string Name { get; private set; }

        public static void Setup(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Configuration environment variable cannot be empty or whitespace.");

            if (Name != null)
                throw new InvalidOperationException("Configuration environment variable has already been setup.");

            Name = name;
        }
    }
}
