/**
 * 
 * 開発 or 本番
 * 
 */
public interface IVLEnvironment
{
    /// <summary>
    /// Development and production each supply their own domain and suffix.
    /// </summary>
    string Domain { get; }
    string Suffix { get; }
}
