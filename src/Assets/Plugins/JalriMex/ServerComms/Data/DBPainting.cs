/*
 * Pairs a painting id with its file name, both set once by the constructor and read-only
 * elsewhere.
 */
using UnityEngine.UI;

namespace Gallanix.ServerComms
{
  public class DBPainting
  {

    /// <summary>
    /// Structure for db painting
    /// </summary>
    public DBPainting(int paintingId, string fileName)
    {
      PaintingId = paintingId;
      FileName = fileName;
    }

    public int PaintingId { get; private set; }
    public string FileName { get; private set; }
  }
}
