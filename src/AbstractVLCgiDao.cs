/*
 * Calls a server CGI by POST with the subclass's parameters and turns the JSON reply into a DTO
 * through the subclass's ToDto.
 */
using System.Collections.Generic;

/**
 * 
 * CGIを呼んでDTOにする
 * 
 */
public abstract class AbstractVLCgiDao
{
	//呼び出すCGI
	protected abstract IVLCgi Cgi { get; }

	//応答のJSONからDTOを作る
	protected abstract object ToDto(Dictionary<string, object> json);

	//CGIをPOSTで呼ぶ、失敗したらnull
	public object Call()
	{
		Cyvanor.ApiClient client = Cyvanor.ApiClient.Factory();
		foreach (KeyValuePair<VLCgiParams, object> param in Cgi.Params) {
			client.Set(param.Key.ToString(), param.Value);
		}
		Dictionary<string, object> json = client.RequestByPost(Cgi.Url);
		// A failed request gives null without calling ToDto.
		if (json == null) {
			return null;
		}
		return ToDto(json);
	}
}
