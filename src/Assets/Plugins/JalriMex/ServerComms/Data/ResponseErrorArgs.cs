/*
 * Carries an error code and message to event handlers; both fields are readonly after
 * construction.
 */
using System;

namespace Gallanix.ServerComms
{
  public class ResponseErrorArgs : EventArgs
  {
    public readonly int ErrorCode;
    public readonly string ErrorMessage;
    public ResponseErrorArgs(int errorCode, string errorMessage)
    {
      ErrorCode = errorCode;
      ErrorMessage = errorMessage;
    }
  }
}
