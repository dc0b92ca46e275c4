using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Processor;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Handles an <see cref="ObfuscateDocxRequest"/> and its <see cref="ObfuscateDocxResponse"/>
    /// </summary>
    public class ObfuscateDocxRequestHandler
    {
        private readonly Obfuscator m_obfuscator;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ObfuscateDocxRequestHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="ObfuscateDocxRequestHandler"/> class.
        /// </summary>
        public ObfuscateDocxRequestHandler(Obfuscator obfuscator)
        {
            m_obfuscator = obfuscator;
        }

        /// <summary>
        /// Handles an <see cref="ObfuscateDocxRequest"/>
        /// </summary>
        public ObfuscateDocxResponse Handle(ObfuscateDocxRequest request)
        {
            Log.Info("Obfuscating documents");
            // The original and modified files are passed together in one call, and the handler
            // returns the pair of paths it gets back.
            var (original, modified) = m_obfuscator.Run(request.OriginalFilePath, request.ModifiedFilePath);

            return new ObfuscateDocxResponse(request)
            {
                OriginalFilePath = original,
                ModifiedFilePath = modified
            };
        }
    }
}
