/**
 * ページ遷移インターフェース
 */
public interface IVLScene {
	
	//画面の名前を取得
	string Name { get; }
	//Daoを取得
	AbstractVLCgiDao Dao { get; }
}
