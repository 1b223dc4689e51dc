/**
 * 
 * エクストラストーリーのジャンル(タブ)
 * 
 */
public class VLExtraGenre : IVLExtraGenre
{
	/// <summary>
	/// Selects the rule that IsExtract and Compare apply; All uses their default branches.
	/// </summary>
	private enum KindType
	{
		All,
		Popular,
		Sub,
		Payment,
	}

	//すべて(並び順)
	public static readonly VLExtraGenre All = new VLExtraGenre(KindType.All, null);
	//人気(ランキング順)
	public static readonly VLExtraGenre Popular = new VLExtraGenre(KindType.Popular, null);
	//サブジャンル1～4(genre_id 1～4)
	public static readonly VLExtraGenre Sub1 = new VLExtraGenre(KindType.Sub, "1");
	public static readonly VLExtraGenre Sub2 = new VLExtraGenre(KindType.Sub, "2");
	public static readonly VLExtraGenre Sub3 = new VLExtraGenre(KindType.Sub, "3");
	public static readonly VLExtraGenre Sub4 = new VLExtraGenre(KindType.Sub, "4");
	//購入済み
	public static readonly VLExtraGenre Payment = new VLExtraGenre(KindType.Payment, null);

	private KindType _Kind;
	private string _GenreId;

	private VLExtraGenre(KindType kind, string genreId)
	{
		_Kind = kind;
		_GenreId = genreId;
	}

	//サブジャンルのgenre_id(他はnull)
	public string GenreId
	{
		get { return _GenreId; }
	}

	/// <summary>
	/// All takes every story, Popular only RankingFlag "1", a sub genre only a matching GenreId,
	/// and Payment only PaymentFlag "1"; the string comparisons are exact, so "true" or " 1" do not
	/// match.
	/// </summary>
	public bool IsExtract(VLExtraSelectStoryDto storyDto)
	{
		switch (_Kind) {
		case KindType.Popular:
			return storyDto.RankingFlag == "1";
		case KindType.Sub:
			return storyDto.GenreId == _GenreId;
		case KindType.Payment:
			return storyDto.PaymentFlag == "1";
		default:
			return true;
		}
	}

	/// <summary>
	/// Only Popular sorts by RankingSort; every other tab, Sub and Payment included, sorts by
	/// SortNumber ascending, so 1 comes before 2.
	/// </summary>
	public int Compare(VLExtraSelectStoryDto x, VLExtraSelectStoryDto y)
	{
		if (_Kind == KindType.Popular) {
			return x.RankingSort.CompareTo(y.RankingSort);
		}
		return x.SortNumber.CompareTo(y.SortNumber);
	}
}
