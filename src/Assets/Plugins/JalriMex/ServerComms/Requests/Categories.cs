/*
 * Hands a list of DBCategory rows to event handlers; the list is kept by reference, not copied.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class CategoriesArgs : EventArgs
  {
    public readonly List<DBCategory> CategoryList;
    public CategoriesArgs(List<DBCategory> categoryList)
    {
      CategoryList = categoryList;
    }
  }
}
