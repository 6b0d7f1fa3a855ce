namespace App.Text
{
	internal partial class StringTable
	{
		/// <summary>
		/// The text block itself is not part of the sources. Its placeholder is blank: a zero-filled
		/// array as long as the known entries need (the last one ends at 791579), and one cache slot
		/// for each id up to the highest one used (27181). Known entries therefore read as zero
		/// characters of their own length, and entries without bytes read as the empty string.
		/// </summary>
		static StringTable()
		{
			Utf8Data = new byte[791579];
			Cache = new string[27182];
		}
	}
}
