namespace ZenteNix.IAP {
  /// <summary>
  /// Outcome of a store request. Error is null on success.
  /// </summary>
  public class GenericRequestEventArgs : System.EventArgs {
    public GenericRequestEventArgs(bool succeeded, string error) {
      Succeeded = succeeded;
      Error = error;
    }

    public bool Succeeded {get; private set;}
    public string Error {get; private set;}
  }
}
