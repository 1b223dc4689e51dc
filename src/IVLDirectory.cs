/**
 * 
 * ディレクトリに存在するファイルのURLを取得する
 * 
 */
public interface IVLDirectory
{
    /// <summary>
    /// Read-only; each implementation decides how the returned URL string is built.
    /// </summary>
    string Url { get; }
}
