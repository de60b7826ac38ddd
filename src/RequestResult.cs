namespace NorveVia.Pure.RestoreTool.InteropLayer
{
  /// <summary>
  /// Outcome of a request sent for a decision.
  /// </summary>
  public enum RequestResult
  {
    /// <summary>
    /// 请求已经被处理
    /// </summary>
    Decided,

    /// <summary>
    /// Cancelled before a decision was made.
    /// </summary>
    Cancelled,

    /// <summary>
    /// 请求超时了
    /// </summary>
    Timeout,

    Abandoned,

    /// <summary>
    /// No handler was available to decide the request.
    /// </summary>
    NoDeciders,
  }
}
