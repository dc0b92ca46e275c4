/*
 * Serializable data contract that groups each side's style outputs, the index-to-name style maps
 * for left and right, and the list of style changes. Each member is optional. Because
 * EmitDefaultValue is false, a null list is left out of the serialized output instead of being
 * written as null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lornetec.PDF.Compare.StylesDiff
{
    [Serializable]
    [DataContract]
    public class StylesInfo
    {
        [DataMember(Name = "leftStyles", EmitDefaultValue = false, IsRequired = false)]
        public IReadOnlyList<StyleOutput> StylesLeft { get; set; }

        [DataMember(Name = "rightStyles", EmitDefaultValue = false, IsRequired = false)]
        public IReadOnlyList<StyleOutput> StylesRight { get; set; }

        /// <summary>
        /// Index to name, i.e. [0] = 'serif-1', [1] = 'serif-2'.
        /// </summary>
        [DataMember(Name = "leftStyleMap", EmitDefaultValue = false, IsRequired = false)]
        public IReadOnlyList<string> StylesMapLeft { get; set; }

        /// <summary>
        /// Index to name, i.e. [0] = 'serif-1', [1] = 'serif-2'.
        /// </summary>
        [DataMember(Name = "rightStyleMap", EmitDefaultValue = false, IsRequired = false)]
        public IReadOnlyList<string> StylesMapRight { get; set; }

        [DataMember(Name = "styleChanges", EmitDefaultValue = false, IsRequired = false)]
        public IReadOnlyList<StyleChangeOutput> StyleChanges { get; set; }
    }
}
