/*
 * Carries one user id to event handlers, set once by the constructor.
 */
using System;

namespace Gallanix.ServerComms
{
  public class RegisterUserArgs : EventArgs
  {
    public readonly int UserId;
    public RegisterUserArgs(int userId)
    {
      UserId = userId;
    }
  }
}
