/*
 * Delivers DBPostalCode rows to event handlers; the list passed in is stored as is, without
 * copying.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class PostalCodeArgs : EventArgs
  {
    public readonly List<DBPostalCode> PostalCodeList;
    public PostalCodeArgs(List<DBPostalCode> postalCodeList)
    {
      PostalCodeList = postalCodeList;
    }
  }
}
