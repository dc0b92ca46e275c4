/*
 * Remembers one password per input file in memory; adding again for the same file replaces the
 * earlier password, and an unknown file gives null.
 */
using Lornetec.Dms.InputFile;
using System.Collections.Generic;

namespace Lornetec.CompareTool.CompareSelector {

    public class InputPasswordProvider {
        private readonly Dictionary<IInputFile, string> _passwordCache = new  Dictionary<IInputFile, string>();

        public void Add(IInputFile inputFile, string password) => _passwordCache[inputFile] = password;

        public string Get(IInputFile inputFile) => _passwordCache.TryGetValue(inputFile, out string password) ? password : null;
    }
}
