namespace MiroLix.Search {
	/// <summary>
	/// 送料
	/// Cost が String.Empty の場合、取得できていないものとし、
	/// Cost に -1 が入っている場合は、取得できないものとする
	/// </summary>
	public class ShippingCost {
		/// <summary>
		/// 送料
		/// </summary>
		public string Cost { get; set; } = string.Empty;

		/// <summary>
		/// 配送にかかる日数
		/// </summary>
		public string HowLong { get; set; } = string.Empty;
	}
}
