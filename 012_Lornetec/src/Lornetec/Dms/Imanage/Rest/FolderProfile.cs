/*
 * Holds a folder's name and an optional workspace name as an immutable value compared by content.
 * Equals, ==, != and GetHashCode agree: two profiles match only when their exact type and both
 * strings are ordinal-equal. That makes them usable as dictionary or set keys. ToString renders
 * both fields, and Clone and Deconstruct copy them out.
 */
using System;

namespace Lornetec.Dms.Imanage.Rest
{
	public sealed class FolderProfile : IEquatable<FolderProfile>
	{
		private readonly string name;
		private readonly string? workspaceName;


		public FolderProfile(string Name, string? WorkspaceName)
		{
			name = Name;
			workspaceName = WorkspaceName;
		}


		private System.Type EqualityContract => typeof(FolderProfile);

		public string Name
		{
			get => name;
			init => name = value;
		}

		public string? WorkspaceName
		{
			get => workspaceName;
			init => workspaceName = value;
		}

		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("FolderProfile");
			builder.Append(" { ");
			// PrintMembers always returns true, so a space always precedes the closing brace; a
			// null WorkspaceName appends nothing, giving "FolderProfile { Name = Docs,
			// WorkspaceName =  }".
			if (PrintMembers(builder))
			{
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		private bool PrintMembers(System.Text.StringBuilder builder)
		{
			// Throws InsufficientExecutionStackException instead of overflowing the stack when
			// printing runs too deep.
			System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("Name = ");
			builder.Append((object?)name);
			builder.Append(", WorkspaceName = ");
			builder.Append((object?)workspaceName);
			return true;
		}

		public static bool operator !=(FolderProfile? left, FolderProfile? right)
		{
			return !(left == right);
		}

		public static bool operator ==(FolderProfile? left, FolderProfile? right)
		{
			// The reference check makes two nulls equal; a null left with a non-null right is
			// unequal without calling Equals.
			return (object?)left == right || ((object?)left != null && left.Equals(right));
		}

		public override int GetHashCode()
		{
			// Null strings hash to zero, and equal profiles always produce equal hashes.
			return (System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(workspaceName);
		}

		public override bool Equals(object? obj)
		{
			return Equals(obj as FolderProfile);
		}

		public bool Equals(FolderProfile? other)
		{
			return (object)this == other || ((object?)other != null && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<string>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(workspaceName, other.workspaceName));
		}

		public FolderProfile Clone()
		{
			return new FolderProfile(this);
		}
		/// <summary>
		/// Shares the same string instances with the original.
		/// </summary>
		private FolderProfile(FolderProfile original)
		{
			name = original.name;
			workspaceName = original.workspaceName;
		}

		public void Deconstruct(out string Name, out string? WorkspaceName)
		{
			Name = this.Name;
			WorkspaceName = this.WorkspaceName;
		}
	}
}
