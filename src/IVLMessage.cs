/**
 * 
 * メッセージ
 * 
 */
public interface IVLMessage
{
    /// <summary>
    /// Read-only message text, supplied by each implementation.
    /// </summary>
    string Message { get; }
}
