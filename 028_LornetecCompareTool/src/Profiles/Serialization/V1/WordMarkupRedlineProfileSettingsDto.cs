using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
	/// <summary>
	/// Different types of Strikethrough styles 
	/// </summary>
	[Serializable]
	public enum StrikethroughStyleDto
	{
		/// <summary>
		/// No strikethrough.
		/// </summary>
		None = 0,
		/// <summary>
		/// Single strike
		/// </summary>
		SingleLine = 1,
		/// <summary>
		/// Double strike
		/// </summary>
		DoubleLine = 2
	}

	/// <summary>
	/// Different types of Underline Styles 
	/// </summary>
	[Serializable]
	public enum UnderlineStyleDto
	{
		/// <summary>
		/// No underline.
		/// </summary>
		None = 0,
		/// <summary>
		/// Underline
		/// </summary>
		SingleLine = 1,
		/// <summary>
		/// Double underline
		/// </summary>
		DoubleLine = 2,
		/// <summary>
		/// Thick underline
		/// </summary>
		Thick = 3
	}


	/// <summary>
	/// Different types of Revised Line Mark Types
	/// </summary>
	[Serializable]
	public enum WordMarkupRevisedLineMarkDto
	{
		/// <summary>
		/// No revised line Mark
		/// </summary>
		None = 0,
		/// <summary>
		/// Left Revised Line Mark
		/// </summary>
		Left = 1,
		/// <summary>
		/// Right Revised Line Mark
		/// </summary>
		Right = 2
	}
}
