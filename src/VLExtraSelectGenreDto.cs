/*
 * Reads one genre entry of the reply; a missing genre_id or file_name becomes null instead of
 * throwing.
 */
using System.Collections.Generic;

/**
 * 
 * エクストラストーリーのジャンル1件
 * 
 */
public class VLExtraSelectGenreDto
{
	public VLExtraSelectGenreDto(Dictionary<string, object> dic)
	{
		VLJsonDictionary json = new VLJsonDictionary(dic);
		GenreId = json.getString(VLCgiParams.genre_id);
		GenreImageFileName = json.getString(VLCgiParams.file_name);
	}

	public string GenreId { get; private set; }
	//タブの画像(ジャンルのアセットバンドルの中)
	public string GenreImageFileName { get; private set; }
}
