/**
 * 
 * 画面
 * 
 */
public class VLScene : IVLScene
{
	public static readonly VLScene Home = new VLScene("Home", null);
	public static readonly VLScene StorySelect = new VLScene("StorySelect", null);
	/// <summary>
	/// Only ExtraSelect has a DAO, so only this scene calls the extra-story CGI before the switch;
	/// one DAO instance serves every use of the scene.
	/// </summary>
	public static readonly VLScene ExtraSelect = new VLScene("ExtraSelect", new VLAppliGetExtraStoryDao());
	public static readonly VLScene Movie = new VLScene("Movie", null);
	public static readonly VLScene Debug = new VLScene("Debug", null);
	public static readonly VLScene Attention = new VLScene("Attention", null);

	private string _Name;
	private AbstractVLCgiDao _Dao;

	private VLScene(string name, AbstractVLCgiDao dao)
	{
		_Name = name;
		_Dao = dao;
	}

	//シーン名
	public string Name
	{
		get { return _Name; }
	}

	//遷移前に呼ぶDao(無ければnull)
	public AbstractVLCgiDao Dao
	{
		get { return _Dao; }
	}
}
