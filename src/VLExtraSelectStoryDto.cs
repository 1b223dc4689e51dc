/*
 * Turns one story object of the extra-story reply into typed properties. Most fields go through
 * VLJsonDictionary, so a missing key gives null. The two sort numbers are parsed to int for
 * VLExtraGenre.Compare, and the image names are read straight from the dictionary. Flags stay
 * strings and are compared with "1" by VLExtraGenre.
 */
using System.Collections.Generic;

/**
 * 
 * エクストラストーリー1件
 * 
 */
public class VLExtraSelectStoryDto
{
	public VLExtraSelectStoryDto(Dictionary<string, object> dic)
	{
		VLJsonDictionary json = new VLJsonDictionary(dic);
		GenreId = json.getString(VLCgiParams.genre_id);
		GStoryTypeId = json.getString(VLCgiParams.gstory_type_id);
		// A missing or non-numeric sort_number or ranking_sort makes int.Parse throw, so the whole
		// entry fails; "12" gives 12.
		SortNumber = int.Parse(json.getString(VLCgiParams.sort_number));
		RankingSort = int.Parse(json.getString(VLCgiParams.ranking_sort));
		RankingFlag = json.getString(VLCgiParams.ranking_flag);
		ProductNumber = json.getString(VLCgiParams.product_number);
		ItemId = json.getString(VLCgiParams.item_id);
		PaymentFlag = json.getString(VLCgiParams.payment_flag);
		BuyFlag = json.getString(VLCgiParams.buy_flag);
		FreeDisplayFlag = json.getString(VLCgiParams.free_display_flag);
		ProductEndNumber = json.getString(VLCgiParams.end_product_number);
		ItemEndId = json.getString(VLCgiParams.end_item_id);
		PaymentEndFlag = json.getString(VLCgiParams.end_payment_flag);
		BuyEndFlag = json.getString(VLCgiParams.end_buy_flag);
		EndDisplayFlag = json.getString(VLCgiParams.end_display_flag);
		ProductSecretNumber = json.getString(VLCgiParams.secret_product_number);
		ItemSecretId = json.getString(VLCgiParams.secret_item_id);
		RankingImageFileName = json.getString(VLCgiParams.display_mark_file_name);
		// 画像はアセットバンドルAtlasの中
		Atlas = (string)dic["atlas"];
		StoryImageFileName = (string)dic["story_image_file_name"];
		StoryIntroImageFileName = (string)dic["story_intro_image_file_name"];
		BuyButtonImageFileName = (string)dic["buy_button_image_file_name"];
		BuyButtonFreeImageFileName = (string)dic["buy_button_free_image_file_name"];
		BuyButtonEndImageFileName = (string)dic["buy_button_end_image_file_name"];
		BgExtraDiscripImageFileName = (string)dic["bg_extra_discrip_image_file_name"];
	}

	/// <summary>
	/// The sub tabs match this against their ids "1" to "4".
	/// </summary>
	public string GenreId { get; private set; }
	public string GStoryTypeId { get; private set; }
	//すべてタブの並び順
	public int SortNumber { get; private set; }
	//人気タブの並び順
	public int RankingSort { get; private set; }
	//人気タブに出すか("1"/"0")
	public string RankingFlag { get; private set; }
	//本編
	public string ProductNumber { get; private set; }
	public string ItemId { get; private set; }
	/// <summary>
	/// VLExtraGenre.Payment lists the story only when this is exactly "1".
	/// </summary>
	public string PaymentFlag { get; private set; }
	public string BuyFlag { get; private set; }
	public string FreeDisplayFlag { get; private set; }
	//エンディング
	public string ProductEndNumber { get; private set; }
	public string ItemEndId { get; private set; }
	public string PaymentEndFlag { get; private set; }
	public string BuyEndFlag { get; private set; }
	public string EndDisplayFlag { get; private set; }
	//シークレット
	public string ProductSecretNumber { get; private set; }
	public string ItemSecretId { get; private set; }
	//画像
	public string Atlas { get; private set; }
	public string RankingImageFileName { get; private set; }
	public string StoryImageFileName { get; private set; }
	public string StoryIntroImageFileName { get; private set; }
	public string BuyButtonImageFileName { get; private set; }
	public string BuyButtonFreeImageFileName { get; private set; }
	public string BuyButtonEndImageFileName { get; private set; }
	public string BgExtraDiscripImageFileName { get; private set; }
}
