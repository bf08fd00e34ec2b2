using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>Represents event arguments for expert workspaces events.</summary>
  public class ExpertWorkspacesEventArgs : EventArgs
  {
    #region private variables

    private ExpertWorkspace _expertWorkspace;

    #endregion

    /// <summary>Creates the instance of ExpertWorkspacesEventArgs class by expertWoskspace parameter. </summary>
    /// <param name="expertWorkspace">The ExpertWorkspace object.</param>
    public ExpertWorkspacesEventArgs(ExpertWorkspace expertWorkspace)
    {
      // Assigns the workspace reference as given; a later change made through it shows up in these
      // arguments too.
      ExpertWorkspace = expertWorkspace;
    }

    /// <summary> Gets or sets the expertWorkspace. </summary>
    public ExpertWorkspace ExpertWorkspace
    {
      get { return _expertWorkspace; }
      set { _expertWorkspace = value; }
    }
  }
}
