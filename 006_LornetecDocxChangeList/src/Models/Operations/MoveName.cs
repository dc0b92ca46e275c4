using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
  /// <summary>
  /// Serialized through its ToString, so JSON carries the bare native identifier as a plain string
  /// rather than an object.
  /// </summary>
  [Serializable]
  [JsonConverter(typeof(ToStringConverter<MoveName>))]
  public sealed record MoveName
    {
        private readonly string _id;
        
        /// <summary>
        /// Private so every instance is made through From; the identifier is stored as given, with
        /// no check for null or empty.
        /// </summary>
        private MoveName(string id)
        {
            _id = id;
        }

        /// <summary>
        /// Converts the native document identifier to the change list type
        /// </summary>
        /// <param name="id">Native identifier</param>
        /// <returns>Name object</returns>
        public static MoveName From(string id)
        {
            return new MoveName(id);
        }
        
        /// <summary>Returns the native identifier of this move.</summary>
        /// <returns>A <see cref="T:System.String" /> containing the native identifier.</returns>
        public override string ToString() =>  _id;
    
  }
}
