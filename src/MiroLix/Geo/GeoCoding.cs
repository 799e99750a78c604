namespace MiroLix.Geo {
	/// <summary>
	/// 商品の位置情報（Record が持つだけで、まだメンバーは使われていない）
	/// </summary>
	public class GeoCoding {
	}
}
