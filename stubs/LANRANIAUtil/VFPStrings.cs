// Stand-in for the small string-utility library LANRANIAUtil, written from its callers in
// 001_ObriNia and 002_ObriNia (FixDateTime(string)); it holds only the member they call.
namespace LANRANIAUtil
{
	/// <summary>
	/// String functions in the manner of Visual FoxPro.
	/// </summary>
	public static class VFPStrings
	{
		/// <summary>
		/// Returns the word at the 1-based position wordNumber in text, where words lie between
		/// delimiters; each delimiter ends a word, so two delimiters in a row hold an empty word.
		/// A position past the last word gives an empty string.
		/// </summary>
		public static string GetWordNum(string text, int wordNumber, char delimiter)
		{
			string[] words = text.Split(delimiter);
			if (wordNumber < 1 || wordNumber > words.Length)
			{
				return "";
			}
			return words[wordNumber - 1];
		}
	}
}
