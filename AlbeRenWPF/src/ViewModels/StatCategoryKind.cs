namespace AlbeRen.AlbeRenWPF.ViewModels;

/// <summary>
/// Which library stat a dashboard block shows.
/// </summary>
public enum StatCategoryKind
{
	/// <summary>
	/// Values run from zero in declaration order; inserting renumbers later members.
	/// </summary>
	Platform,
	MediaType,
	MediaFormat,
	Completeness,
	Genre,
	PlayStatus,
	LoanStatus,
	ReleaseDecade,
	/// <summary>
	/// The highest-rated games, ordered by rating.
	/// </summary>
	TopRated,
	Edition
}
