namespace MiroLix.Net
{
	/// <summary>
	/// string の拡張メソッド
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// HTML エンコードされた文字列を元に戻す (HtmlDoc.Decode)
		/// </summary>
		public static string Decode(this string s) => HtmlDoc.Decode(s);
	}
}
