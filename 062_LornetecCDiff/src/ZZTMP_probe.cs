namespace Lornetec.Utilities.NetStandard.Chars { internal static class CharCode { public static char[] Dashes = {'-'}; public static char[] Underscores = {'_'}; } }
