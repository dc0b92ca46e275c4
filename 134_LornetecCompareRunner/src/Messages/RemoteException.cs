using System;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
///     Represents an error returned by the CompareRunner as a <see cref="RemoteException" />.
/// </summary>
public sealed class RemoteException : Exception
{
	#region Fields
	/// <summary>
	/// These hold values from the remote side. StackTrace returns the remote trace, not the local
	/// throw site.
	/// </summary>
	private readonly string m_originalTypeName;
	private readonly string m_stackTrace;


	#endregion
	#region Properties


	/// <summary>
	/// Gets the original type of the <see cref="Exception"/> that was sent back from the <see cref="CompareRunner"/>.
	/// </summary>
	public string OriginalTypeName => m_originalTypeName;

	/// <summary>
	/// Gets a string representation of the immediate frame on the call stack.
	/// </summary>
	public override string StackTrace => m_stackTrace;
	#endregion


	#region Constructors

	/// <summary>
	/// Carries the details of <paramref name="dto"/>: its message, original type name and stack
	/// trace, with the nested exception rebuilt the same way.
	/// </summary>
	public RemoteException(ExceptionDto dto)
		: base(dto.Message, dto.Inner?.ToException())
	{
		m_originalTypeName = dto.TypeName;
		m_stackTrace = dto.StackTrace;
	}
	#endregion


	#region Methods
	
	/// <inheritdoc/>
	public override string ToString()
	{
		// Follows the built-in layout but begins with Message alone, with no type name.
		var message = Message;

		if (InnerException != null)
		{
			message += $" ---> {InnerException}" + Environment.NewLine +
			           "   --- End of inner exception stack trace ---";
		}

		if (StackTrace != null)
			message += Environment.NewLine + StackTrace;

		return message;
	}
	#endregion

}
