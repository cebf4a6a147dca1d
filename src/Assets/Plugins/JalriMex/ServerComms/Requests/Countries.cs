/*
 * Passes a list of DBCountry rows, each with its states, to event handlers without copying the
 * list.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class CountryArgs : EventArgs
  {
    public readonly List<DBCountry> CountryList;
    public CountryArgs(List<DBCountry> countryList)
    {
      CountryList = countryList;
    }
  }
}
