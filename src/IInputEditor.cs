namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Interface representing a clever input hook into a window
	/// </summary>
	internal interface IInputEditor
	{
			/// <summary>
			/// Prepares the editor by giving it a starting point of text.
			/// </summary>
			/// <param name="value">Initial text</param>
			void Prepare(string value);
			
			/// <summary>
			/// Gets the result text.
			/// </summary>
			/// <returns>The text</returns>
			string GetText();
			
			/// <summary>
			/// Provides characters
			/// </summary>
			/// <param name="c">Character</param>
			void AddCharacter(char c);
			
			/// <summary>
			/// Deletes the last character
			/// </summary>
			void DeleteLastCharacter();
	}
}
