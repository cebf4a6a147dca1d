/*
 * Passes a list of DBProduct rows to event handlers, keeping the caller's list by reference.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class ProductsArgs : EventArgs
  {
    public readonly List<DBProduct> ProductList;
    public ProductsArgs(List<DBProduct> productList)
    {
      ProductList = productList;
    }
  }
}
