namespace Lornetec.CompareRunner
{
    public static class OcrUiOptionHelper
    {
        public static string ToFriendlyString(this OcrUiOption option)
        {
            switch (option)
            {
                case OcrUiOption.Yes:
                    return "Always";
                case OcrUiOption.No:
                    return "Never";
                case OcrUiOption.Ask:
                    return "Customize per comparison";
                case OcrUiOption.Auto:
                // Any value outside the four named members, such as a cast integer, also shows
                // the automatic wording, so every input yields a label.
                default:
                    return "Automatic (only use OCR when text data is missing)";
            }
        }

        public static OcrUiOption FromFriendlyString(this string option)
        {
            switch (option)
            {
                case "Always":
                    return OcrUiOption.Yes;
                case "Never":
                    return OcrUiOption.No;
                case "Customize per comparison":
                    return OcrUiOption.Ask;
                // Matching is exact and case-sensitive; null, empty or the automatic label itself
                // all map to Auto.
                default:
                    return OcrUiOption.Auto;
            }
        }
    }
}
