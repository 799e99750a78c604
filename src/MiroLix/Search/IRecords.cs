namespace MiroLix.Search {
	/// <summary>
	/// 商品リスト（Records）の型
	/// </summary>
	public interface IRecords {
	}
}
