/*
 * Holds the extra-story reply as story and genre lists, and each tab reads its own view of them
 * through an IVLExtraGenre or VLExtraGenre.
 */
using System.Collections.Generic;
using System.Linq;

/**
 * 
 * エクストラ選択画面の情報(エクストラストーリー取得CGIの応答)
 * 
 */
public class VLExtraSelectDto
{
	private List<VLExtraSelectStoryDto> _StoryList = new List<VLExtraSelectStoryDto>();
	private List<VLExtraSelectGenreDto> _GenreList = new List<VLExtraSelectGenreDto>();

	// {"story":[...], "genre":[...]}
	public VLExtraSelectDto(Dictionary<string, object> json)
	{
		// Both keys must be present and hold arrays of objects; a missing "story" or "genre" key
		// throws KeyNotFoundException.
		foreach (object story in (List<object>)json[VLCgiParams.story.ToString()]) {
			_StoryList.Add(new VLExtraSelectStoryDto((Dictionary<string, object>)story));
		}
		foreach (object genre in (List<object>)json[VLCgiParams.genre.ToString()]) {
			_GenreList.Add(new VLExtraSelectGenreDto((Dictionary<string, object>)genre));
		}
	}

	//ジャンルに該当するストーリーをジャンルの順で
	public IList<VLExtraSelectStoryDto> GetStoryList(IVLExtraGenre genre)
	{
		// OrderBy is stable, so stories with equal sort keys keep their reply order.
		return _StoryList.Where(genre.IsExtract).OrderBy(story => story, genre).ToList();
	}

	//ジャンルの情報、無ければnull
	public VLExtraSelectGenreDto GetGenreDto(VLExtraGenre genre)
	{
		// For All, Popular and Payment GenreId is null, so this matches only a genre entry whose
		// genre_id is missing or null.
		return _GenreList.FirstOrDefault(dto => dto.GenreId == genre.GenreId);
	}
}
