/*
 * Three settable size limits whose defaults are set in the constructor. The setters store any
 * value as given, so nothing here keeps MinTextLengthChars at or below MaxTextLengthChars or
 * rejects negatives.
 */
namespace Lornetec.HttpListener.Services.V2
{
    public class ValidationLimits
    {
        private long maxFileSizeBytes;

        private int minTextLengthChars;

        private int maxTextLengthChars;

        public long MaxFileSizeBytes {
            get {
                return maxFileSizeBytes;
            }
            set {
                maxFileSizeBytes = value;
            }
        }

        public int MinTextLengthChars {
            get {
                return minTextLengthChars;
            }
            set {
                minTextLengthChars = value;
            }
        }

        public int MaxTextLengthChars {
            get {
                return maxTextLengthChars;
            }
            set {
                maxTextLengthChars = value;
            }
        }

        public ValidationLimits() {
            // 52428800 bytes is 50 × 1024 × 1024, which is 50 MiB. The field is a long, so limits
            // above int.MaxValue also fit.
            maxFileSizeBytes = 52428800L;
            minTextLengthChars = 3;
            maxTextLengthChars = 100000;
        }
    }
}
