/*
 * Pairs the extra-story CGI with VLExtraSelectDto, into which ToDto turns that CGI's JSON reply.
 */
using System.Collections.Generic;

/**
 * 
 * エクストラストーリー取得
 * 
 */
public class VLAppliGetExtraStoryDao : AbstractVLCgiDao
{
	protected override IVLCgi Cgi
	{
		get { return VLCgi.GetExtraStory; }
	}

	protected override object ToDto(Dictionary<string, object> json)
	{
		return new VLExtraSelectDto(json);
	}
}
