/*
 * Holds an active flag, false by default, and an endpoint URI, null until set, behind get/set
 * pairs that store any value unchecked.
 */
using System;
using System.Diagnostics;

public sealed class ConnectionState
{
  /// <summary>
  /// Hidden from debugger variable windows, so inspect state through the getters.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool active;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private Uri endpoint;

  public bool GetActive()
  {
    return active;
  }

  public void SetActive(bool value)
  {
    active = value;
  }

  public Uri GetEndpoint()
  {
    return endpoint;
  }

  public void SetEndpoint(Uri value)
  {
    endpoint = value;
  }
}
