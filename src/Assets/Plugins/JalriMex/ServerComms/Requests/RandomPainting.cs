/*
 * Passes a list of DBPainting rows to event handlers; the list is stored without copying or
 * filtering.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class RandomPaintingArgs : EventArgs
  {
    public readonly List<DBPainting> PaintingList;
    public RandomPaintingArgs(List<DBPainting> paintingList)
    {
      PaintingList = paintingList;
    }
  }
}
