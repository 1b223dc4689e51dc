/**
 * 
 * Tipsタイプ
 * 
 */
public enum VLTipsType : int
{
    /// <summary>
    /// Numbering starts at 1, so BannerSkip is 2 and EndMovie 3.
    /// </summary>
    EndChapter = 1, //チャプター終了
    BannerSkip, //バナー再生スキップ
    EndMovie, //エンディングムービー視聴
}
