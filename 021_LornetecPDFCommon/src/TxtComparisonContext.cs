using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Lornetec.PDF.Common
{
    /// <summary>
    /// This class exists to predispose the migration to always-on extracted text in the future; 
    /// replacing it by `string` type won't be straightforward; 
    /// any change in this class must care the backwards compatibility with the already send one
    /// </summary>
    [PublicAPI]
    [Serializable]
    [DataContract]
    public class TxtComparisonContext
    {
        [DataMember]
        public string LeftText { get; private set; }

        [DataMember]
        public string RightText { get; private set; }

        /// <summary>
        /// Null means no text was extracted for that side. An empty string still counts as set.
        /// </summary>
        public bool IsSetLeft => LeftText != null;

        public bool IsSetRight => RightText != null;

        public TxtComparisonContext(string leftText, string rightText)
        {
            LeftText = leftText;
            RightText = rightText;
        }
    }
}
