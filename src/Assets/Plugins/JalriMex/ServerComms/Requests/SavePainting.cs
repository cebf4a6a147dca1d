/*
 * Carries a paint id and its name to event handlers; both fields are readonly once constructed.
 */
using System;

namespace Gallanix.ServerComms
{
  public class SavePaintingArgs : EventArgs
  {
    public readonly int PaintId;
    public readonly string PaintName;
    public SavePaintingArgs(int paintId, string paintName)
    {
      PaintId = paintId;
      PaintName = paintName;
    }
  }
}
