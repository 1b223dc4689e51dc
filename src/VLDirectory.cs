/**
 * 
 * サーバのディレクトリ
 * 
 */
public class VLDirectory : IVLDirectory
{
	//アプリ用(CGI、音声など)
	public static readonly VLDirectory OS = new VLDirectory(string.Empty);
	//シナリオ用
	public static readonly VLDirectory SrcVersion = new VLDirectory(string.Empty);

	// どちらもサーバのルート(シナリオJSONの"domain"と同じ)
	private string _Path;

	private VLDirectory(string path)
	{
		_Path = path;
	}

	public string Url
	{
		// _Path is appended with no separator, and Domain already ends in "/", so a non-empty path
		// must not start with "/".
		get { return VLSiteData.Site.Domain + _Path; }
	}
}
