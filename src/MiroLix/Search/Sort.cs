namespace MiroLix.Search {
	/// <summary>
	/// 検索結果の並び順
	/// </summary>
	public enum Sort {
		RelevanceRank,
		ReviewRank,
		Price,
		ReleaseDate,
		SalesRank
	}

	/// <summary>
	/// 出品の状態（新品 = 1、中古 = 2）
	/// </summary>
	public enum ConditionLevel {
		New = 1,
		Used = 2
	}

	/// <summary>
	/// 取得した商品を報告するエンジン
	/// </summary>
	public interface IReport {
		void AnalysitcsReport(Record record);
	}
}
