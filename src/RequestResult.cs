namespace NorveVia.Pure.RestoreTool.InteropLayer
{
  /// <summary>
  /// Outcome of a request sent for a decision.
  /// </summary>
  public enum RequestResult
  {
    /// <summary>
    /// The request has been handled.
    /// </summary>
    Decided,

    /// <summary>
    /// Cancelled before a decision was made.
    /// </summary>
    Cancelled,

    /// <summary>
    /// The request timed out.
    /// </summary>
    Timeout,

    Abandoned,

    /// <summary>
    /// No handler was available to decide the request.
    /// </summary>
    NoDeciders,
  }
}
