namespace Lornetec.Office.Word;

/// <summary>
///     Represents a policy for how Word should be accessed using Interop.
/// </summary>
public sealed class WordInteropPolicy
{
   private readonly WordInteropInstancePolicy _instancePolicy;

   public WordInteropInstancePolicy InstancePolicy { 
      get => _instancePolicy;
      init => _instancePolicy = value;
   }

   /// <summary>
   /// Defaults to a single shared Word instance unless an initializer sets InstancePolicy.
   /// </summary>
   public WordInteropPolicy()
   {
      _instancePolicy = WordInteropInstancePolicy.SingleInstance;
   }
}
