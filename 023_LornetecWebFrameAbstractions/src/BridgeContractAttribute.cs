using System;

namespace Lornetec.WebFrame.Abstractions
{
    /// <summary>
    /// Marks a class as implementing a generated .NET interface for bridge-contract
    /// business commands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class BridgeContractAttribute : Attribute
    {
        private readonly Type _generatedInterface;

        /// <summary>
        /// The interface type is stored as given; null is not rejected here.
        /// </summary>
        public BridgeContractAttribute(Type generatedInterface)
        {
            _generatedInterface = generatedInterface;
        }

        public Type GeneratedInterface => _generatedInterface;
    }
}
