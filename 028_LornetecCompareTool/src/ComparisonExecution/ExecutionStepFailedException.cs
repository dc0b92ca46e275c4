/*
 * Exception for a failed execution step that carries only a message. The protected constructor
 * lets this [Serializable] type be rebuilt by runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.ComparisonExecution
{
    [Serializable]
    public class ExecutionStepFailedException : Exception
    {
        public ExecutionStepFailedException(string message) : base(message)
        {
        }

        protected ExecutionStepFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
