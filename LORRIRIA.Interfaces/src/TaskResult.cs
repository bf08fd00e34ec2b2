namespace LORRIRIA.Interfaces
{
  /// <summary>Outcome of a user-server request.</summary>
  public class TaskResult
  {
    public bool Status { get; set; }

    public string ErrorMessage { get; set; }
  }
}
