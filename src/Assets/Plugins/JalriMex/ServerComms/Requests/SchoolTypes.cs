/*
 * Delivers DBSchoolType rows to event handlers; the given list is stored by reference and not
 * copied.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class SchoolTypeArgs : EventArgs
  {
    public readonly List<DBSchoolType> SchoolTypeList;
    public SchoolTypeArgs(List<DBSchoolType> schoolTypeList)
    {
      SchoolTypeList = schoolTypeList;
    }
  }
}
